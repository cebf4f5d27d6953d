using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.ActionPermissonCheck
{
    /// <summary>
    /// 权限校验接口
    /// </summary>
    public interface IActionPermissonCheck
    {
        /// <summary>
        /// 获取权限映射
        /// </summary>
        /// <param name="param">请求参数</param>
        /// <returns>List{PermissionMap}</returns>
        List<PermissionMapDTO> GetPermissionMap(PermissionCheckRequest param);
    }
}
