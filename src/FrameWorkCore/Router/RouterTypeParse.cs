/*
 * Maps a router type name to its RouterType value; null, unknown or wrongly cased text (the parse
 * is case-sensitive) falls back to Hash.
 */
using System;

namespace Allevik.FrameWorkCore.Router
{
    /// <summary>
    /// 路由类型解析器
    /// </summary>
    public class RouterTypeParse
    {
        /// <summary>
        /// 解析路由类型
        /// </summary>
        /// <param name="routerType"></param>
        /// <returns></returns>
        public static RouterType Parse(string routerType)
        {
            RouterType rt = RouterType.Hash;
            if (!Enum.TryParse(routerType, out rt))
            {
                rt = RouterType.Hash;
            }
            return rt;
        }
    }
}
