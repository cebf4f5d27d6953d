using System;

namespace Allevik.Framework.Core.StandardLib.InternalIOC
{
    /// <summary>
    /// Cookie 选项
    /// </summary>
    public class AllevikCookieOptions
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public AllevikCookieOptions()
        {
            // Defaults to "/" so the cookie applies to the whole site unless changed.
            Path = "/";
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 域名
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// 仅HTP有效
        /// </summary>
        public bool HttpOnly { get; set; }

        /// <summary>
        /// 是否安全的
        /// </summary>
        public bool Secure { get; set; }

        /// <summary>
        /// 过期时间
        /// </summary>
        public TimeSpan? TimeOut { get; set; }
    }
}
