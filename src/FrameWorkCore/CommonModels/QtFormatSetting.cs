/*
 * Holds a user's column display formats (decimal places, date format, default units, Excel format,
 * thousands separators) and stores them in the default cache under a key built from the user's
 * TTID. SetQtFormatSettingInCache writes a setting, and GetQtFormatSettingByCache reads the
 * logged-in user's entry, falling back to a freshly built instance so callers never get null.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 列格式设置
    /// </summary>
    [Serializable]
    [DataContract]
    public class QtFormatSetting
    {
        /// <summary>
        /// These defaults are what a user gets when not logged in or when nothing is cached; the
        /// counts are stored as strings such as "2", not as numbers.
        /// </summary>
        public QtFormatSetting()
        {
            Quantity = "2";
            WeightVolume = "2";
            UnitPrice = "2";
            Money = "2";
            Aging = "2";
            DateFormatString = "yyyy-MM-dd HH:mm";
            DefaultLengthUom = "1";
            DefaultWeightUom = "1";
            Temperature = "1";
            ExcelFormat = "2007";
            IsShowDecimalByCommaStyle = false;
        }

        /// <summary>
        /// 数量小数点保留格式
        /// </summary>
        [DataMember]
        public String Quantity { get; set; }

        /// <summary>
        /// 重量体积小数点保留格式
        /// </summary>
        [DataMember]
        public String WeightVolume { get; set; }

        /// <summary>
        /// 单价小数点保留格式
        /// </summary>
        [DataMember]
        public String UnitPrice { get; set; }

        /// <summary>
        /// 金额小数点保留格式
        /// </summary>
        [DataMember]
        public String Money { get; set; }

        /// <summary>
        /// 加工时间保留格式
        /// </summary>
        [DataMember]
        public String Aging { get; set; }

        /// <summary>
        /// 温度显示格式
        /// </summary>
        [DataMember]
        public String Temperature { get; set; }

        /// <summary>
        /// 日期格式
        /// </summary>
        [DataMember]
        public String DateFormatString { get; set; }

        /// <summary>
        /// 默认重量单位
        /// </summary>
        [DataMember]
        public String DefaultWeightUom { get; set; }

        /// <summary>
        /// 默认长度单位
        /// </summary>
        [DataMember]
        public String DefaultLengthUom { get; set; }

        [DataMember]
        public String ExcelFormat { get; set; }

        /// <summary>
        /// 按千位分隔符格式显示
        /// </summary>
        [DataMember]
        public bool IsShowDecimalByCommaStyle { get; set; }

        /// <summary>
        /// 设置用户布局缓存
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="setting"></param>
        public static void SetQtFormatSettingInCache(String ttid, QtFormatSetting setting)
        {
            // The expiry passed is DateTime.Now plus CacheManager.LongTimeSpan, i.e. 3650 days
            // ahead.
            CacheManager.GetCache().Set(GetCacheKey(ttid), setting, DateTime.Now.Add(CacheManager.LongTimeSpan));// 设置格式设置
        }

        public static QtFormatSetting GetQtFormatSettingByCache()
        {
            QtFormatSetting result = new QtFormatSetting();
            // Without a login there is no TTID to build the key, so the defaults are returned
            // without touching the cache.
            if (UserContext.IsLogin())
            {
                result = CacheManager.GetCache().Get<QtFormatSetting>(GetCacheKey(UserContext.GetLoginUser().TTID));
                if (result == null)
                {
                    result = new QtFormatSetting();
                }

                return result;
            }
            return result;
        }

        /// <summary>
        /// Example: TTID "T01" gives the key "T01_FormatSetting"; Set and Get both build keys here,
        /// so they always agree.
        /// </summary>
        private static String GetCacheKey(String ttid)
        {
            return ttid + "_FormatSetting";
        }
    }
}
