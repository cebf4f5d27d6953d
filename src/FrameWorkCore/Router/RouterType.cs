using System;

namespace Allevik.FrameWorkCore.Router
{
    /// <summary>
    /// 路由类型
    /// </summary>
    public enum RouterType
    {
        /// <summary>
        /// Hash一致性
        /// </summary>
        Hash = 1,
        /// <summary>
        /// 随机
        /// </summary>
        Random = 2,
    }
}
