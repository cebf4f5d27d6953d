/*
 * Holds the CORS settings: the CorsMode to apply and a whitelist of allowed domain names.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore
{
    public class CorsConfig
    {
        /// <summary>
        /// Cors配置模式
        /// </summary>
        public CorsMode Mode { get; set; }
        /// <summary>
        /// 域名白名单
        /// </summary>
        public List<string> WhiteList { get; set; }
    }
}
