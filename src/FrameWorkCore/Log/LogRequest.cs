using System;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 一条请求日志（log_request）：请求的入参与返回值
    /// </summary>
    public class LogRequest
    {
        public string TransactionId { get; set; }

        public string Url { get; set; }

        public RequestContent Content { get; set; }

        public string UserId { get; set; }

        public string Ttid { get; set; }

        public string AppNamespace { get; set; }

        public string EventId { get; set; }

        public DateTime CreatedDate { get; set; }
    }
}
