/*
 * Holds the logged-in user's identity, tenant, domains, display settings and right lists as plain
 * settable properties. The Get methods are thin accessors over those properties. The current
 * warehouse is null when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.Framework.Core.StandardLib.CommonModels;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 登录用户（在会话存储中以 JSON 保存）
    /// </summary>
    [Serializable]
    public class DTO_LOGIN_USER_INFO
    {
        public string UserInfoId { get; set; }

        public string UserID { get; set; }

        public string UserName { get; set; }

        public string TTID { get; set; }

        public string TTName { get; set; }

        public string Default_RoleID { get; set; }

        /// <summary>
        /// 用户身份：10 客户，20 服务商
        /// </summary>
        public string UserIdentity { get; set; }

        public string ServiceProviderGID { get; set; }

        public string CustomerGID { get; set; }

        public string DomainName { get; set; }

        /// <summary>
        /// Starts as an empty list, so enumeration works without a null check until something
        /// assigns null.
        /// </summary>
        public IEnumerable<string> AllDomain { get; set; } = new List<string>();

        /// <summary>
        /// 显示时区 ID
        /// </summary>
        public string SHOW_TIME_ZONE { get; set; }

        /// <summary>
        /// 数据权限，逗号分隔的 10,20,30,40
        /// </summary>
        public string USER_AUTHORITY_ALL { get; set; }

        /// <summary>
        /// 图片压缩：notcompress 或 宽*高
        /// </summary>
        public string COMPRESSION_RATIO { get; set; }

        /// <summary>
        /// Every right and app list starts empty, unlike UserSetting.
        /// </summary>
        public List<DTO_EX_SYS_INFO> ListApps { get; set; } = new List<DTO_EX_SYS_INFO>();

        public List<DTO_WMS_WAREHOUSE_INFO> ListWmsWareHouses { get; set; } = new List<DTO_WMS_WAREHOUSE_INFO>();

        public List<OWNER_RIGHT> ListOwnerRight { get; set; } = new List<OWNER_RIGHT>();

        public List<CUSTOMER_RIGHT> ListCustomerRight { get; set; } = new List<CUSTOMER_RIGHT>();

        public List<VENDOR_RIGHT> ListVendorRight { get; set; } = new List<VENDOR_RIGHT>();

        public List<SERVICE_PROVIDER_RIGHT> ListServiceProviderRight { get; set; } = new List<SERVICE_PROVIDER_RIGHT>();

        /// <summary>
        /// Not initialised, so it is null until set.
        /// </summary>
        public DTOUserSetting UserSetting { get; set; }

        /// <summary>
        /// Returns the stored list instance itself, so changes made through it change this object;
        /// the other list getters below behave the same way.
        /// </summary>
        public List<DTO_WMS_WAREHOUSE_INFO> GetListWmsWareHouses() => ListWmsWareHouses;

        /// <summary>
        /// 当前仓库：默认仓库，没有时为第一个
        /// </summary>
        public DTO_WMS_WAREHOUSE_INFO GetCurrentWmsWareHouse() => ListWmsWareHouses?.Find(w => w.IS_DEFAULT == "Y") ?? ListWmsWareHouses?.FirstOrDefault();

        public List<OWNER_RIGHT> GetListOwnerRight() => ListOwnerRight;

        public List<CUSTOMER_RIGHT> GetListCustomerRight() => ListCustomerRight;

        public List<VENDOR_RIGHT> GetListVendorRight() => ListVendorRight;

        public List<SERVICE_PROVIDER_RIGHT> GetListServiceProviderRight() => ListServiceProviderRight;

        public DTOUserSetting GetUserSetting() => UserSetting;
    }
}
