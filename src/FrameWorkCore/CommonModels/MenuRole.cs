using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 用户权限菜单
    /// </summary>
    [Serializable]
    [DataContract]
    public class MenuRole
    {
        /// <summary>
        /// 角色ID
        /// </summary>
        [DataMember]
        public String RoleID { get; set; }

        /// <summary>
        /// 系統ID
        /// </summary>
        [DataMember]
        public String SysID { get; set; }

        /// <summary>
        /// 菜单ID
        /// </summary>
        [DataMember]
        public String MenuID { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        [DataMember]
        public String MenuName { get; set; }

        /// <summary>
        /// 父菜单ID
        /// </summary>
        [DataMember]
        public String ParentID { get; set; }

        /// <summary>
        /// 排列序号
        /// </summary>
        [DataMember]
        public int SortNo { get; set; }

        /// <summary>
        /// 菜单连接的默认URL
        /// </summary>
        [DataMember]
        public String DefaultUrl { get; set; }
        
        /// <summary>
        /// 页面打开方式：当前窗口、在主Frame中打开、打开新窗口
        /// </summary>
        [DataMember]
        public String OPEN_TARGET { get; set; }

        /// <summary>
        /// 语言版本编号
        /// </summary>
        [DataMember]
        public String VERSION { get; set; }
    }
}
