using System.Collections.Generic;

namespace Allevik.Framework.Core.StandardLib.BaseClass.OpenApiV2
{
    /// <summary>
    /// 中心服务器与服务器之间传递Value实体如果继承本类，复制EntLib.WebApi.Model中的BaseEntLibModeType
    /// 如果此实体的属性作为调用微服务的入参，通常需要指定必要的字段
    /// </summary>
    public class BaseUserInfoModel
    {
        /// <summary>
        /// 账户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 租户ID
        /// </summary>
        public string TTID { get; set; }

        /// <summary>
        /// 身份列表
        /// </summary>
        public List<string> RoleIds { get; set; }
        /// <summary>
        /// 默认角色
        /// </summary>
        public string DefaultRoleId { get; set; }

    }
}
