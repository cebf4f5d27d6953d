namespace Allevik.Framework.Core.StandardLib.CommonModels
{
    /// <summary>
    /// 系统配置-账号配置
    /// </summary>
    public class DTOUserSetting
    {
        /// <summary>
        /// 30 location
        /// </summary>
        public string TTID { get; set; }
        /// <summary>
        /// 31 location
        /// </summary>
        public string BASEDATA_OWNER_DOMAIN { get; set; }
        /// <summary>
        /// 32 location
        /// </summary>
        public int SESSION_EXPIRE_TIME { get; set; }
        /// <summary>
        /// 33 location
        /// </summary>
        public int SESSION_EXPIRE_TIME_UNIT { get; set; }
        /// <summary>
        /// 34 location
        /// </summary>
        public string IS_CHECK_MOBILE_EMAIL { get; set; }
        /// <summary>
        /// 35 location
        /// </summary>
        public string CUSTOMER_AUTHORIZATION { get; set; }
        /// <summary>
        /// 36 location
        /// </summary>
        public string SERVICEPROVIDER_AUTHORIZATION { get; set; }
        /// <summary>
        /// 37 location
        /// </summary>
        public string PASSWORD_LEVEL { get; set; }
        /// <summary>
        /// 38 location
        /// </summary>
        public decimal PASSWORD_VALIDITY_PERIOD { get; set; }
        /// <summary>
        /// 39 location
        /// </summary>
        public string PASSWORD_VALIDITY_PERIOD_UOM { get; set; }
        /// <summary>
        /// 40 location
        /// </summary>
        public string CREATE_RANDOM_PASSWORD { get; set; }
        /// <summary>
        /// 41 location
        /// </summary>
        public string FORCE_CHANGE_PASSWORD { get; set; }
        /// <summary>
        /// 42 location
        /// </summary>
        public string FORBID_AUTO_DISABLE_ACCOUNT { get; set; }
        /// <summary>
        /// 43 location
        /// </summary>
        public string FORBID_AUTO_DISABLE_ACCOUNT_UOM { get; set; }
        /// <summary>
        /// 44 location
        /// </summary>
        public int N_REPEAT_PASSWORD { get; set; }
        /// <summary>
        /// 45 location
        /// </summary>
        public string APIKEY { get; set; }
        /// <summary>
        /// 46 location
        /// </summary>
        public string URLAPIKEY { get; set; }
        /// <summary>
        /// 47 location
        /// </summary>
        public string IS_DISABLED_IP { get; set; }
        /// <summary>
        /// 48 location
        /// </summary>
        public string IPS { get; set; }
        /// <summary>
        /// 49 location
        /// </summary>
        public decimal API_COUNT { get; set; }
        /// <summary>
        /// 50 location
        /// </summary>
        public string PARTNER_CODE { get; set; }
        /// <summary>
        /// 51 location
        /// </summary>
        public string CP_CODE { get; set; }
        /// <summary>
        /// 52 location
        /// </summary>
        public string CP_DOMAIN { get; set; }
        /// <summary>
        /// 53 location
        /// </summary>
        public string BAIDU_APIKEY { get; set; }
        /// <summary>
        /// 54 location
        /// </summary>
        public string GOOGLE_APIKEY { get; set; }
        /// <summary>
        /// 55 location
        /// </summary>
        public string AMAP_APIKEY { get; set; }
        /// <summary>
        /// 56 location
        /// </summary>
        public string QIMEN_TOKEN { get; set; }
        /// <summary>
        /// 57 location
        /// </summary>
        public string QIMEN_OWNER { get; set; }
        /// <summary>
        /// 58 location
        /// </summary>
        public string QIMEN_INTERFACE { get; set; }
        /// <summary>
        /// 59 location
        /// </summary>
        public string QIMEN_SYS_ID { get; set; }
        /// <summary>
        /// 60 location
        /// </summary>
        public string IS_DISABLED_NTOCC { get; set; }
        /// <summary>
        /// 61 location
        /// </summary>
        public string NTOCC_SETTING { get; set; }
        /// <summary>
        /// 63 location
        /// </summary>
        public Allevik.FrameWorkCore.CommonModels.QtFormatSetting FormatSetting { get; set; }
        /// <summary>
        /// 免登录手机号
        /// </summary>
        public string WECHAT_PHONE_RANGE { get; set; }
        /// <summary>
        /// 是否微信显示客服
        /// </summary>
        public string WECHAT_CUSTOMER_SHOW { get; set; }

        /// <summary>
        /// 64
        /// </summary>
        public string CHARACTER_SECRET { get; set; }

        /// <summary>
        /// 66
        /// </summary>
        public string IS_UDF_HOME_PAGE { get; set; }

        /// <summary>
        /// 67
        /// </summary>
        public string HOME_PAGE_URL { get; set; }

        /// <summary>
        /// 68
        /// </summary>
        public string HOME_PAGE_SYSID { get; set; }

        /// <summary>
        /// 69
        /// </summary>
        public string WELCOME_PAGE_URL { get; set; }

        /// <summary>
        /// 70
        /// </summary>
        public string CLOSE_VERSION_TIP { get; set; }

        /// <summary>
        /// 71
        /// </summary>
        public string SYSTEM_INTRODUCTION { get; set; }

        /// <summary>
        /// 72
        /// </summary>
        public string APIKEY_ENABLED_HEADER { get; set; }

        /// <summary>
        /// 73
        /// </summary>
        public string C_CUSTOMER_SERVICE { get; set; }

        /// <summary>
        /// 74
        /// </summary>
        public string C_CUSTOMER_SERVICE_SETTING { get; set; }

        /// <summary>
        /// 75
        /// </summary>
        public string RF_UPGRADE_MANANGEMENT { get; set; }

        /// <summary>
        /// 76
        /// </summary>
        public string RF_UPGRADE_MANANGEMENT_REMARK { get; set; }

        /// <summary>
        /// 界面搜索时的默认搜索时间范围
        /// </summary>
        public int DEFAULT_QUERY_DAYS { get; set; }

        /// <summary>
        /// 界面搜索时的默认搜索时间范围的单位
        /// </summary>
        public string DEFAULT_QUERY_DAYS_UOM { get; set; }
    }

    /// <summary>
    /// Holds an HTTP proxy address with its user name and password. The credentials are ordinary
    /// string properties, so they are written out whenever this object is serialized.
    /// </summary>
    public class AllevikHttpProxy
    {
        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }
}
