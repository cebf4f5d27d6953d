/*
 * Static logging front end. The level methods and LogInfoByTransactionId go through Write, which
 * fills a LogEntity with the flow's transaction id, the current user, the entry assembly name and
 * the machine name. It then passes the entry to the log4net logger that AllevikLogManager returns
 * for the type. LogBusiness and LogRequest build their own entries the same way. The local-file
 * and console methods write directly, so they keep working when the logging pipeline fails.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using Allevik.Framework;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 日志入口：普通日志经 AllevikLogManager 写入 log4net；本地文件与控制台日志直接写，不经过管理器
    /// </summary>
    public static class LogEx
    {
        /// <summary>
        /// A value set in a flow is seen by the async calls it starts, but a value set inside such
        /// a call does not flow back to the caller.
        /// </summary>
        private static readonly AsyncLocal<string> transactionId = new AsyncLocal<string>();
        private static readonly object localFileLock = new object();

        /// <summary>
        /// 当前流程（请求或异步流）的事务号，首次读取时生成
        /// </summary>
        public static string GetTransactionId()
        {
            // The first read in a flow stores a new GUID written as 32 hex digits without hyphens.
            return transactionId.Value ??= Guid.NewGuid().ToString("N");
        }

        public static void SetTransactionId(string id)
        {
            transactionId.Value = id;
        }

        /// <summary>
        /// Read once; GetEntryAssembly can return null, and then the app domain's friendly name is
        /// used.
        /// </summary>
        private static readonly string appNamespace = Assembly.GetEntryAssembly()?.GetName().Name ?? AppDomain.CurrentDomain.FriendlyName;

        public static string GetAppNamespace() => appNamespace;

        /// <summary>
        /// A null exception gives a null message.
        /// </summary>
        public static void LogError(Exception ex) => LogError(ex?.Message, ex);

        public static void LogError(string msg) => Write(AllevikLogType.log_info, "ERROR", msg, null);

        public static void LogError(string msg, Exception ex) => Write(AllevikLogType.log_info, "ERROR", msg, null, ex);

        public static void LogInfo(string msg) => Write(AllevikLogType.log_info, "INFO", msg, null);

        public static void LogDebug(string msg) => Write(AllevikLogType.log_info, "DEBUG", msg, null);

        /// <summary>
        /// 以指定事务号写一条信息日志；warning 为真时以 WARN 级别写
        /// </summary>
        public static void LogInfoByTransactionId(string msg, string transactionId, bool warning = false, bool isPerformanceLog = false)
        {
            // isPerformanceLog only tags the entry with EventId PERF.
            Write(AllevikLogType.log_info, warning ? "WARN" : "INFO", msg, transactionId, null, isPerformanceLog ? "PERF" : null);
        }

        /// <summary>
        /// 写一条业务日志（log_business）
        /// </summary>
        public static void LogBusiness(string groupTitle, string content)
        {
            var user = CurrentUser();
            var entry = new global::LogBusiness
            {
                TransactionId = GetTransactionId(),
                Content = content,
                GroupTitle = groupTitle,
                UserId = user?.UserID,
                Ttid = user?.TTID,
                AppNamespace = GetAppNamespace(),
                CreatedDate = DateTime.Now
            };
            // Written at Info level through the log_business logger.
            AllevikLogManager.GetManager().GetLogger(AllevikLogType.log_business).Info(entry);
        }

        /// <summary>
        /// 写一条请求日志（log_request）
        /// </summary>
        public static void LogRequest(string url, string request, string response)
        {
            var user = CurrentUser();
            var entry = new LogRequest
            {
                TransactionId = GetTransactionId(),
                Url = url,
                Content = new RequestContent { Request = request, Response = response },
                UserId = user?.UserID,
                Ttid = user?.TTID,
                AppNamespace = GetAppNamespace(),
                CreatedDate = DateTime.Now
            };
            AllevikLogManager.GetManager().GetLogger(AllevikLogType.log_request).Info(entry);
        }

        /// <summary>
        /// A null txId falls back to the flow's id. The exception's full text, stack trace
        /// included, is appended to Content on a new line.
        /// </summary>
        private static void Write(AllevikLogType type, string level, string msg, string txId, Exception ex = null, string eventId = null)
        {
            try
            {
                var user = CurrentUser();
                var entry = new LogEntity
                {
                    TransactionId = txId ?? GetTransactionId(),
                    Level = level,
                    Logger = type.ToString(),
                    Content = ex == null ? msg : msg + Environment.NewLine + ex,
                    UserId = user?.UserID,
                    Ttid = user?.TTID,
                    AppNamespace = GetAppNamespace(),
                    ServerName = Environment.MachineName,
                    EventId = eventId,
                    CreatedDate = DateTime.Now
                };
                ILog logger = AllevikLogManager.GetManager().GetLogger(type);
                switch (level)
                {
                    // The exception is already in Content; handed to log4net too, appenders would write it again.
                    case "ERROR": logger.Error(entry); break;
                    case "WARN": logger.Warn(entry); break;
                    case "DEBUG": logger.Debug(entry); break;
                    // Levels other than ERROR, WARN and DEBUG are written as Info.
                    default: logger.Info(entry); break;
                }
            }
            catch (Exception logEx)
            {
                // Logging failures go to the local file and never reach the caller.
                LogErrorLocalFile("LogEx.Write", logEx);
            }
        }

        /// <summary>
        /// Per-thread, so a re-entrant call on the same thread gets null while a user read on
        /// another thread is unaffected.
        /// </summary>
        [ThreadStatic]
        private static bool readingUser;

        /// <summary>
        /// 当前登录用户；读取用户本身出错而写日志时不再重入
        /// </summary>
        private static DTO_LOGIN_USER_INFO CurrentUser()
        {
            if (readingUser)
            {
                return null;
            }
            readingUser = true;
            try
            {
                return UserContext.GetLoginUser();
            }
            catch
            {
                // Any failure to read the user just leaves the user fields null.
                return null;
            }
            finally
            {
                readingUser = false;
            }
        }

        /// <summary>
        /// 直接写本地错误文件（logs/local_yyyyMMdd.log），不经过日志管理器
        /// </summary>
        public static void LogErrorLocalFile(string where, Exception ex) => WriteLocalFile("ERROR", where, ex);

        public static void LogLocalFile(string msg, Exception ex) => WriteLocalFile("INFO", msg, ex);

        private static void WriteLocalFile(string level, string msg, Exception ex)
        {
            try
            {
                string dir = Path.Combine(AppContext.BaseDirectory, "logs");
                Directory.CreateDirectory(dir);
                // Reads the raw AsyncLocal value, so no transaction id is generated here and the
                // field is blank when none is set. The file always goes under BaseDirectory/logs,
                // not LogConfig.FilePath.
                string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {transactionId.Value} {msg}{Environment.NewLine}{ex}{Environment.NewLine}";
                // Serializes appends between threads of this process only.
                lock (localFileLock)
                {
                    File.AppendAllText(Path.Combine(dir, $"local_{DateTime.Now:yyyyMMdd}.log"), line);
                }
            }
            catch
            {
                // Last resort when the file cannot be written.
                Console.Error.WriteLine(msg + " " + ex);
            }
        }

        public static void LogConsoleInfo(string msg) => Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [INFO] {msg}");

        public static void LogConsoleError(string msg) => Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [ERROR] {msg}");
    }
}
