/*
 * Plain record of one general log entry, built by LogEx.Write and copied field by field into a
 * log_info row by LogBatchHelper.
 */
using System;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 一条普通日志（log_info）
    /// </summary>
    public class LogEntity
    {
        public string TransactionId { get; set; }

        public string Level { get; set; }

        public string Logger { get; set; }

        public string Content { get; set; }

        public string UserId { get; set; }

        public string Ttid { get; set; }

        public string AppNamespace { get; set; }

        public string ServerName { get; set; }

        public string EventId { get; set; }

        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Pipe-separated log line, as LogBusiness writes it: time|level|ttid|tx|user|ns|logger|content.
        /// </summary>
        public override string ToString()
        {
            // Null fields leave empty slots between the pipes, so the line always has eight
            // fields.
            return CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.ffff") + "|" + Level + "|" + Ttid + "|" + TransactionId + "|" + UserId + "|" + AppNamespace + "|" + Logger + "|" + Content;
        }
    }
}
