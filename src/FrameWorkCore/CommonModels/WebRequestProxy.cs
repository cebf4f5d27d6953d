using System;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 代理类
    /// </summary>
    public class WebRequestProxy
    {
        /// <summary>
        /// 资源地址
        /// </summary>
        public String IPAddress { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public String UserName { get; set; }

        /// <summary>
        /// 非明文密码
        /// </summary>
        public String Password { get; set; }
    }
}
