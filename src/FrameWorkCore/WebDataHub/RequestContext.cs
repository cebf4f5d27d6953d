using System.Net.Http;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 请求实体
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// 请求执行顺序编号
        /// </summary>
        public int Seq { get; set; }

        /// <summary>
        /// 请求配置信息
        /// </summary>
        public RequestConfig Request { get; set; }

        /// <summary>
        /// Condition deciding whether this request runs, in the form read by ConditionParser, e.g.
        /// "a.data == 123".
        /// </summary>
        public string Condition { get; set; }

        /// <summary>
        /// 请求实体
        /// </summary>
        public Request MyRequest { get; set; }

        /// <summary>
        /// 响应实体
        /// </summary>
        public Response MyResponse { get; set; }
    }
}
