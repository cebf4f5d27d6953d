using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 请求配置
    /// </summary>
    public class RequestConfig
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 请求方法
        /// </summary>
        public string Method { get; set; }
        /// <summary>
        /// 请求体类型
        /// </summary>
        public string ContentType { get; set; }
        /// <summary>
        /// 请求模板
        /// </summary>
        public string RequestTemplate { get; set; }
        /// <summary>
        /// 报文加密转换
        /// </summary>
        public string Encoding { get; set; }
        /// <summary>
        /// Extra HTTP headers, keyed by header name.
        /// </summary>
        public Dictionary<string, string> HttpHeaders { get; set; }
    }
}
