/*
 * Maps the three log entry types field by field to the row models that AllevikLog4NetAppender
 * inserts. Anything else, including null, is returned as it is, and the appender treats that as a
 * plain message.
 */
using Allevik.Framework.Log.ElasticSearch.Models;

namespace Allevik.FrameWorkCore.Log.LogBatchs
{
    /// <summary>
    /// 把日志对象转换为存储形式（log_info / log_request / log_business）
    /// </summary>
    public static class LogBatchHelper
    {
        /// <summary>
        /// LogEntity、LogRequest、LogBusiness 转为对应的存储模型，其他对象原样返回
        /// </summary>
        public static object ConvertToDynamic(object item)
        {
            switch (item)
            {
                case LogEntity e:
                    return new log_info { TRANSACTION_ID = e.TransactionId, LEVEL = e.Level, LOGGER = e.Logger, CONTENT = e.Content, USER_ID = e.UserId, TTID = e.Ttid, APP_NAMESPACE = e.AppNamespace, SERVER_NAME = e.ServerName, EVENT_ID = e.EventId, CREATED_DATE = e.CreatedDate };
                case LogRequest r:
                    // A null Content leaves REQUEST and RESPONSE null instead of throwing.
                    return new log_request { TRANSACTION_ID = r.TransactionId, URL = r.Url, REQUEST = r.Content?.Request, RESPONSE = r.Content?.Response, USER_ID = r.UserId, TTID = r.Ttid, APP_NAMESPACE = r.AppNamespace, EVENT_ID = r.EventId, CREATED_DATE = r.CreatedDate };
                // The matched type is the global-namespace LogBusiness that LogEx.LogBusiness
                // creates.
                case global::LogBusiness b:
                    return new log_business { TRANSACTION_ID = b.TransactionId, CONTENT = b.Content, GROUP_TITLE = b.GroupTitle, USER_ID = b.UserId, TTID = b.Ttid, CREATED_DATE = b.CreatedDate, APP_NAMESPACE = b.AppNamespace };
                default:
                    return item;
            }
        }
    }
}
