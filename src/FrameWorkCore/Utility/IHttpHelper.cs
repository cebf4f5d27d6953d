using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// Http请求帮助接口
    /// </summary>
    public interface IHttpHelper
    {
        /// <summary>
        /// 根据请求参数获取返回结果
        /// </summary>
        /// <param name="objhttpitem">请求参数</param>
        /// <returns></returns>
        HttpResult GetHtml(HttpItem objhttpitem);

        /// <summary>
        /// 根据请求参数异步获取返回结果
        /// </summary>
        /// <param name="objhttpitem">请求参数</param>
        /// <returns></returns>
        Task<HttpResult> GetHtmlAsync(HttpItem objhttpitem);
    }
}
