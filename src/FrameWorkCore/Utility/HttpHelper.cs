/*
 * HttpItem describes one request, and HttpHelper sends it through a single static HttpClient,
 * decoding the body with the item's Encoding or UTF-8. The per-item Timeout is applied by a
 * CancellationTokenSource that spans both the send and the body read; GetHtml blocks the calling
 * thread on the async path.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 一次 HTTP 请求的参数
    /// </summary>
    public class HttpItem
    {
        public string URL { get; set; }

        public string Method { get; set; } = "GET";

        /// <summary>
        /// 超时（毫秒）
        /// </summary>
        public int Timeout { get; set; } = 100000;

        public ResultType ResultType { get; set; }

        public PostDataType PostDataType { get; set; }

        public string Postdata { get; set; }

        public Encoding Encoding { get; set; }
    }

    /// <summary>
    /// HTTP 请求的结果
    /// </summary>
    public class HttpResult
    {
        public string Html { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Http请求帮助类
    /// </summary>
    public class HttpHelper : IHttpHelper
    {
        /// <summary>
        /// Infinite so that only the per-item timeout applies; the client is shared by all
        /// requests.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        public HttpResult GetHtml(HttpItem objhttpitem) => GetHtmlAsync(objhttpitem).GetAwaiter().GetResult();

        public async Task<HttpResult> GetHtmlAsync(HttpItem objhttpitem)
        {
            using (var cts = new CancellationTokenSource(objhttpitem.Timeout))
            using (var request = new HttpRequestMessage(new HttpMethod(objhttpitem.Method ?? "GET"), objhttpitem.URL))
            {
                if (objhttpitem.Postdata != null)
                {
                    // A null Postdata sends no body, whatever the Method.
                    request.Content = new StringContent(objhttpitem.Postdata, objhttpitem.Encoding ?? Encoding.UTF8);
                }
                using (var response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                {
                    // Error status codes do not throw; the body is returned with its status. A
                    // timeout surfaces as a cancellation exception.
                    byte[] body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                    return new HttpResult { StatusCode = response.StatusCode, Html = (objhttpitem.Encoding ?? Encoding.UTF8).GetString(body) };
                }
            }
        }
    }
}
