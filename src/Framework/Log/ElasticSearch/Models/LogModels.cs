/*
 * Data-only classes, one per log kind, with no logic. Property names are kept upper case to match
 * the stored names given in each summary.
 */
using System;

namespace Allevik.Framework.Log.ElasticSearch.Models
{
    /// <summary>
    /// 普通日志的存储形式（ES 文档与数据库表 log_info 的列）
    /// </summary>
    public class log_info
    {
        public string TRANSACTION_ID { get; set; }
        public string LEVEL { get; set; }
        public string LOGGER { get; set; }
        public string CONTENT { get; set; }
        public string USER_ID { get; set; }
        public string TTID { get; set; }
        public string APP_NAMESPACE { get; set; }
        public string SERVER_NAME { get; set; }
        public string EVENT_ID { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }

    /// <summary>
    /// 请求日志的存储形式（log_request）
    /// </summary>
    public class log_request
    {
        /// <summary>
        /// Request and response bodies are held as text.
        /// </summary>
        public string TRANSACTION_ID { get; set; }
        public string URL { get; set; }
        public string REQUEST { get; set; }
        public string RESPONSE { get; set; }
        public string USER_ID { get; set; }
        public string TTID { get; set; }
        public string APP_NAMESPACE { get; set; }
        public string EVENT_ID { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }

    /// <summary>
    /// 业务日志的存储形式（log_business），列序同 LogBusiness.ToSqlValues
    /// </summary>
    public class log_business
    {
        public string TRANSACTION_ID { get; set; }
        public string CONTENT { get; set; }
        public string GROUP_TITLE { get; set; }
        public string USER_ID { get; set; }
        public string TTID { get; set; }
        public DateTime CREATED_DATE { get; set; }
        public string APP_NAMESPACE { get; set; }
    }

    /// <summary>
    /// 远程服务调用日志的存储形式
    /// </summary>
    public class log_wcf
    {
        /// <summary>
        /// Unlike the other three kinds, this one carries no user, tenant or namespace fields.
        /// </summary>
        public string TRANSACTION_ID { get; set; }
        public string URL { get; set; }
        public string CONTENT { get; set; }
        public DateTime CREATED_DATE { get; set; }
    }
}
