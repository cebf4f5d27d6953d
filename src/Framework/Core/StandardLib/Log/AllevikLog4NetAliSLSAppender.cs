/*
 * Sends each batch of log4net events to an SLS logstore, choosing the logstore and the entity type
 * from the first event's logger name. InsertDatabase parses the connection option once per
 * appender instance from the base ConnectionString. WriteLogByType then keeps only the events
 * whose MessageObject is the chosen entity type and hands them to an AliLogClient. Clients live in
 * a static dictionary shared by all appender instances. InsertDatabase blocks on the client's task
 * and turns a false result into an exception.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.Framework.Core.StandardLib.Log.Ali;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace Allevik.Framework.Core.StandardLib.Log
{
    public class AllevikLog4NetAliSLSAppender : Allevik.FrameWorkCore.Log.AllevikLog4NetAppender
    {
        /// <summary>
        /// Keyed by "endPoint;accessKey;accessSecret;projectName", so appenders with identical
        /// settings reuse one client.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Allevik.Framework.Core.StandardLib.Log.Ali.AliLogClient> _LogClients = new ConcurrentDictionary<string, Allevik.Framework.Core.StandardLib.Log.Ali.AliLogClient>();

        /// <summary>
        /// Null until the first non-empty batch reaches InsertDatabase, which fills it once and
        /// keeps it for the life of the instance.
        /// </summary>
        private Allevik.Framework.Core.StandardLib.Log.Ali.AliSLSConnectionOption _ConnectionOption;


        /// <summary>
        /// Returns the cached client for this exact combination of settings or creates one; an
        /// empty project name throws before any lookup, e.g. ("e","k","s","p") looks up key
        /// "e;k;s;p".
        /// </summary>
        private static Allevik.Framework.Core.StandardLib.Log.Ali.AliLogClient GetAliLogClient(string endPoint, string accessKey, string accessSecret, string projectName)
        {
            if (string.IsNullOrEmpty(projectName))
            {
                throw new ArgumentException("没有指定阿里云SLS的ProjectName", "ConnectionString");
            }

            var key = endPoint + ";" + accessKey + ";" + accessSecret + ";" + projectName;
            Allevik.Framework.Core.StandardLib.Log.Ali.AliLogClient sClient;
            if (!_LogClients.TryGetValue(key, out sClient))
            {
                _LogClients.TryAdd(key, sClient = new Framework.Core.StandardLib.Log.Ali.AliLogClient(endPoint, accessKey, accessSecret, projectName));
            }
            return sClient;
        }

        private Task<bool> WriteLogByType<T>(string localStoreName, log4net.Core.LoggingEvent[] events)
            where T : class
        {
            var config = _ConnectionOption;

            var projectName = config.ProjectName;
            if (string.IsNullOrEmpty(projectName))
            {
                // With no configured project, the store name picks the project, e.g. "logrequest"
                // gives "scmlog" + "logrequest" = "scmloglogrequest".
                projectName = "scmlog" + localStoreName;
            }
            var client = GetAliLogClient(config.EndPoint, config.AccessKey, config.AccessSecret, projectName);

            // Events whose MessageObject is null or not a T are dropped; if none remain, a
            // completed true task is returned and no client call is made.
            var logEntities = events.Select(item => item.MessageObject as T).Where(item => item != null).ToArray();
            if (logEntities.Length == 0)
            {
                return Task.FromResult(true);
            }

            // The same name serves as the logstore inside the project.
            return client.WriteLogs(localStoreName, logEntities);
        }

        protected override void InsertDatabase(log4net.Core.LoggingEvent[] events)
        {
            if (events?.Length > 0)
            {
                // The whole batch is routed by the first event's logger name, which must parse as
                // a AllevikLogType or Enum.Parse throws.
                var eventType = events[0].LoggerName;
                // Later changes to ConnectionString are not read again once this is set.
                if (_ConnectionOption == null)
                {
                    _ConnectionOption = Allevik.Framework.Core.StandardLib.Log.Ali.AliSLSConnectionOption.GetOption(base.ConnectionString);
                }
                Task<bool> task;
                switch ((AllevikLogType)Enum.Parse(typeof(AllevikLogType), eventType))
                {
                    case AllevikLogType.log_business:  //业务日志
                        task = WriteLogByType<LogBusiness>("logbusiness", events);
                        break;
                    case AllevikLogType.log_request:  //请求日志
                        task = WriteLogByType<LogRequest>("logrequest", events);
                        break;
                    default:
                        task = WriteLogByType<LogEntity>("loginfo", events);  //普通日志
                        break;
                }
                // Waits synchronously, so InsertDatabase returns only after the write finishes,
                // and a false result reaches log4net as an exception.
                if (!task.GetAwaiter().GetResult())
                {
                    throw new Exception("向阿里云写入日志失败！！");
                }
            }
        }
    }
}
