namespace Allevik.Framework.Core.StandardLib.ActionPermissonCheck
{
    /// <summary>
    /// 获取权限菜单的请求
    /// </summary>
    public class PermissionCheckRequest
    {
        /// <summary>
        /// 系统ID
        /// </summary>
        public string SysId { get; set; }
    }

    /// <summary>
    /// 权限菜单
    /// </summary>
    public class PermissionMapDTO
    {
        /// <summary>
        /// 系统名
        /// </summary>
        public string SYSID { get; set; }
        /// <summary>
        /// 控制器名字
        /// </summary>
        public string CONTROLLERNAME { get; set; }
        /// <summary>
        /// Action名字
        /// </summary>
        public string ACTIONNAME { get; set; }
        /// <summary>
        /// Http方法
        /// </summary>
        public string HTTPMETHOD { get; set; }
        /// <summary>
        /// 功能参数
        /// </summary>
        public string MENUID { get; set; }
        /// <summary>
        /// 功能参数
        /// </summary>
        public string FUNCTIONID { get; set; }
    }
}
