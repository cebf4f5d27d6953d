/*
 * Plain record of one request and response log entry, built by LogEx.LogRequest and mapped to a
 * log_request row by LogBatchHelper.
 */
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

        /// <summary>
        /// Pipe-separated log line, as LogBusiness writes it: time|ttid|tx|user|ns|url|content (JSON).
        /// </summary>
        public override string ToString()
        {
            // Unlike LogEntity this line has no level slot. Content is appended through its own
            // ToString, and a null Content leaves the last slot empty.
            return CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "|" + Ttid + "|" + TransactionId + "|" + UserId + "|" + AppNamespace + "|" + Url + "|" + Content;
        }
    }
}
