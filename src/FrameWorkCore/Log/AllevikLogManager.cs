/*
 * Builds one log4net XML configuration, applies it to the static repository named
 * "GrantRepository", and caches ILog instances keyed by AllevikLogType name. The XML comes from
 * one of two places: a `log4net` section in the framework config, with its short logger names
 * rewritten, or otherwise text generated from `logConfiguration` attributes through four LogConfig
 * objects. Unless the resolved output mode is "Legacy", the XML is parsed and handed to
 * JsonStdoutConfiguration.Apply before XmlConfigurator reads it. GetManager creates the singleton
 * lazily under `locker`, and HotReload drops it so that the next GetManager builds a new one.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;
using log4net.Config;
using log4net.Repository;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// Lookup is by enum name, so `Loggers` and `LoggerConfigs` keys are strings such as "log_info"
    /// that come from Enum.GetName.
    /// </summary>
    internal class AllevikLogManager
    {
        /// <summary>
        /// Stays null until the first GetManager call, and again after each HotReload.
        /// </summary>
        private static AllevikLogManager _instance;
        /// <summary>
        /// Filled with four loggers at the end of the constructor. GetLogger adds any other enum
        /// name on first request.
        /// </summary>
        protected readonly ConcurrentDictionary<string, ILog> Loggers;
        /// <summary>
        /// A plain Dictionary written only inside the constructor. It stays empty when a `log4net`
        /// section was supplied, and GetLoggerConfig then returns null.
        /// </summary>
        protected readonly Dictionary<string, LogConfig> LoggerConfigs;

        /// <summary>
        /// log过滤规则
        /// </summary>
        public string FilterPattern { get; }

        /// <summary>
        /// Double-checked locking. The field is read into a local so that one value is returned
        /// even if HotReload sets it to null between the checks.
        /// </summary>
        public static AllevikLogManager GetManager()
        {
            var instance = _instance;
            if (instance == null)
            {
                lock (locker)
                {
                    // Checked again under the lock because another thread may have created the
                    // instance while this one waited.
                    if (_instance == null)
                    {
                        _instance = new AllevikLogManager();
                    }
                    // Reassigned inside the lock so the caller gets the instance that exists at
                    // that moment, whether it was created here or by another thread.
                    instance = _instance;
                }
            }
            return instance;
        }

        #region 私有变量

        /// <summary>
        /// log 构建类
        /// </summary>
        private static readonly StringBuilder Builder = new StringBuilder();

        /// <summary>
        /// Guards both lazy creation and HotReload. The private constructor is only called under
        /// it, so the shared static `Builder` is used by one constructor at a time.
        /// </summary>
        private static readonly object locker = new object();

        //默认Log仓库名        
        private static ILoggerRepository grantRepository = LogManager.CreateRepository("GrantRepository");

        //logger模板
        private static string LogAppenderTemplate = "<logger name=\"{0}\">\n                <level value=\"{1}\"/>\n                {2}\n                </logger>";
        #endregion

        #region 私有方法

        /// <summary>
        /// 获取 AppenderRef 日志信息
        /// </summary>
        /// <param name="appenderName">AppenderName</param>
        /// <returns>AppenderRef 日志</returns>
        private static string getAppenderRef(string appenderName)
        {
            // Example: an appender name of "X" yields `<appender-ref ref="X" />`. The name is
            // inserted as-is, without XML escaping.
            return string.Format(@"<appender-ref ref=""{0}"" />", appenderName);
        }

        /// <summary>
        /// 获取 Logger 日志配置
        /// </summary>
        /// <param name="logname"></param>
        /// <param name="level"></param>
        /// <param name="appenderNames"></param>
        /// <returns></returns>
        private static string getRefLogger(string logname, string level, string appenderNames)
        {
            // Fills the logger template in order with name, level and the concatenated
            // appender-ref elements. Example: "log_info", "INFO" and one ref give a `<logger
            // name="log_info">` block with `<level value="INFO"/>`.
            return string.Format(LogAppenderTemplate, logname, level, appenderNames);
        }
        #endregion

        /// <summary>
        /// Only clears the cached reference. Callers that already hold the old instance keep using
        /// it, and the next GetManager runs the constructor again and reconfigures the same
        /// repository.
        /// </summary>
        public static void HotReload()
        {
            lock (locker)
            {
                _instance = null;
            }
        }

        private AllevikLogManager()
        {
            Loggers = new ConcurrentDictionary<string, ILog>();
            LoggerConfigs = new Dictionary<string, LogConfig>();
            // `Builder` is static and still holds the previous instance's XML after a HotReload.
            // It must be emptied here because its length later decides whether a supplied section
            // was used.
            Builder.Clear();

            //默认批量提交大小 100                    
            string defaultBufferSize = "100";
            //默认日志级别
            string defaultLevel = "INFO";
            //默认最大缓存数
            string defaultMaxBufferSize = "5000";
            //默认最大并行数
            string defaultMaxThread = "10";
            //默认Appender类型
            string defaultAppenderType = "AdoNetAppender";
            //获取数据库类型
            var dbType = string.Empty;
            //获取数据库连接
            var connStr = string.Empty;
            var match = string.Empty;
            //是否保存日志到数据库
            bool isDataBaseLog = false;
            //日志文件路径
            string filePath = @"";
            // Declared outside the try so the config element can still be passed to
            // LogDestinationResolver after the try, even when reading failed.
            XElement xElement = null;
            // A failure in here is logged and construction continues. Values assigned before the
            // exception stay in effect; for example, a missing DBType attribute leaves
            // WriteDatabase on with the appender type already changed.
            try
            {
                xElement = AllevikFrameWorkCoreConfig.GetConfigXElement();
                //如果存在log4net节点则使用该配置文件配置LOG
                if (xElement != null && xElement.Element("log4net") != null)
                {
                    // Serializes the whole section, including nested elements, so it can be edited
                    // as text.
                    string log4NetStr = xElement.Element("log4net").ToString();

                    // Renames the short logger names in a supplied log4net section to the
                    // AllevikLogType names, because GetLogger looks loggers up by enum name. Only
                    // double-quoted names are matched.
                    Regex regexDefaultLogger = new Regex(@"<logger\s+name=""Default""");
                    // Example: `<logger   name="Default"` becomes `<logger name="log_info"`. Any
                    // run of whitespace is matched and one space is written back.
                    log4NetStr = regexDefaultLogger.Replace(log4NetStr, @"<logger name=""log_info""");

                    Regex regexBusinessLogger = new Regex(@"<logger\s+name=""Business""");
                    log4NetStr = regexBusinessLogger.Replace(log4NetStr, @"<logger name=""log_business""");

                    Regex regexRequestLogger = new Regex(@"<logger\s+name=""Request""");
                    log4NetStr = regexRequestLogger.Replace(log4NetStr, @"<logger name=""log_request""");

                    Regex regexLocalLogger = new Regex(@"<logger\s+name=""loglocalfile""");
                    log4NetStr = regexLocalLogger.Replace(log4NetStr, @"<logger name=""log_local_file""");

                    // A non-empty `Builder` makes the generation step below be skipped entirely.
                    Builder.Append(log4NetStr);
                }
                else if (xElement != null && xElement.Element("logConfiguration") != null)
                {
                    var logConfiguration = xElement.Element("logConfiguration");
                    if (logConfiguration?.Attribute("Level") != null)
                    {
                        // Uppercased, so "debug" becomes "DEBUG". This value only sets the level
                        // of the log_info logger.
                        defaultLevel = logConfiguration.Attribute("Level")?.Value.ToUpper();
                    }

                    //日志文件路径
                    if (logConfiguration.Attribute("FilePath") != null && !string.IsNullOrEmpty(logConfiguration.Attribute("FilePath").Value))
                    {
                        // An empty FilePath attribute keeps the default empty path.
                        filePath = logConfiguration.Attribute("FilePath").Value;
                    }

                    // The comparison ignores case, so "True" and "TRUE" also enable database
                    // logging. Any other value leaves the file defaults in place.
                    if (logConfiguration.Attribute("WriteDatabase") != null && logConfiguration.Attribute("WriteDatabase").Value.ToLower() == "true")
                    {
                        defaultAppenderType = "AllevikLog4NetAppender";
                        isDataBaseLog = true;
                        // When WriteDatabase is true, DBType and ConnStr are read without a null
                        // check, so both must be present.
                        dbType = logConfiguration.Attribute("DBType").Value.ToLower();
                        connStr = logConfiguration.Attribute("ConnStr").Value;

                        if (logConfiguration.Attribute("MaxBufferSize") != null)
                        {
                            // These settings are kept as strings and passed to LogConfig
                            // unvalidated.
                            defaultMaxBufferSize = logConfiguration.Attribute("MaxBufferSize").Value;
                        }

                        if (logConfiguration.Attribute("MaxThread") != null)
                        {
                            defaultMaxThread = logConfiguration.Attribute("MaxThread").Value;
                        }

                        // An explicit AppenderType overrides the AllevikLog4NetAppender default
                        // set just above.
                        if (logConfiguration.Attribute("AppenderType") != null)
                        {
                            defaultAppenderType = logConfiguration.Attribute("AppenderType").Value;
                        }

                        if (logConfiguration.Attribute("FilterPattern") != null)
                        {
                            // A get-only property, so it can only be set in the constructor. It
                            // stays null unless database logging is on and the attribute exists.
                            FilterPattern = logConfiguration.Attribute("FilterPattern").Value;
                        }

                        if(logConfiguration.Attribute("Match") != null)
                        {
                            match = logConfiguration.Attribute("Match").Value;
                        }

                        if (logConfiguration.Attribute("BufferSize") != null)
                        {
                            defaultBufferSize = logConfiguration.Attribute("BufferSize").Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Construction continues with whatever values were set before the error.
                LogEx.LogErrorLocalFile("AllevikLogManager.AllevikLogManager()", ex);
            }

            // Runs when no `log4net` section was appended, which includes the case where reading
            // the config failed.
            if (Builder.Length == 0)
            {

                Builder.Append("<log4net>");

                // Reused for all four loggers and cleared after each one, so the refs of one
                // logger do not leak into the next.
                StringBuilder multiAppend = new StringBuilder();
                // Only this logger takes the configured Level. The business and request loggers
                // below are fixed at INFO.
                LogConfig infoLogConfig = new LogConfig
                {
                    BufferSize = defaultBufferSize,
                    ConnectionString = connStr,
                    DbType = dbType,
                    Level = defaultLevel,
                    LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_info),
                    TableName = "log_info",
                    WriteDatabase = isDataBaseLog,
                    Match = match,
                    FilterPattern = FilterPattern,
                    AppenderType = defaultAppenderType,
                    MaxBufferSize = defaultMaxBufferSize,
                    MaxThread = defaultMaxThread,
                    FilePath = filePath
                };
                // `LoggerConfigs` was created empty in this constructor, so each of the four keys
                // is added exactly once and Add does not throw.
                LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_info), infoLogConfig);
                Builder.Append(infoLogConfig.ToString());
                // Builds one appender-ref for each entry in AppenderFullNames, in list order.
                infoLogConfig.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
                Builder.Append(getRefLogger(infoLogConfig.LogName, infoLogConfig.Level, multiAppend.ToString()));
                multiAppend.Clear();

                // Shares every database and buffer setting with the info logger and writes to the
                // "log_business" table.
                LogConfig businessLogConfig = new LogConfig
                {
                    BufferSize = defaultBufferSize,
                    ConnectionString = connStr,
                    DbType = dbType,
                    Level = "INFO",
                    LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_business),
                    TableName = "log_business",
                    WriteDatabase = isDataBaseLog,
                    Match = match,
                    FilterPattern = FilterPattern,
                    AppenderType = defaultAppenderType,
                    MaxBufferSize = defaultMaxBufferSize,
                    MaxThread = defaultMaxThread,
                    FilePath = filePath
                };
                LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_business), businessLogConfig);
                Builder.Append(businessLogConfig.ToString());
                businessLogConfig.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
                Builder.Append(getRefLogger(businessLogConfig.LogName, businessLogConfig.Level, multiAppend.ToString()));
                multiAppend.Clear();

                // Identical to the business logger except for its name and the "log_request"
                // table.
                LogConfig reqLogConfig = new LogConfig
                {
                    BufferSize = defaultBufferSize,
                    ConnectionString = connStr,
                    DbType = dbType,
                    Level = "INFO",
                    LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_request),
                    TableName = "log_request",
                    WriteDatabase = isDataBaseLog,
                    Match = match,
                    FilterPattern = FilterPattern,
                    AppenderType = defaultAppenderType,
                    MaxBufferSize = defaultMaxBufferSize,
                    MaxThread = defaultMaxThread,
                    FilePath = filePath
                };
                LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_request), reqLogConfig);
                Builder.Append(reqLogConfig.ToString());
                reqLogConfig.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
                Builder.Append(getRefLogger(reqLogConfig.LogName, reqLogConfig.Level, multiAppend.ToString()));
                multiAppend.Clear();

                // Always writes to a file, with WriteDatabase false, a buffer of 10 and no Match
                // or FilterPattern, whatever logConfiguration says. Only FilePath is shared with
                // the others.
                LogConfig localLogFileConfig = new LogConfig
                {
                    BufferSize = "10",
                    ConnectionString = "",
                    DbType = "",
                    Level = "INFO",
                    LogName = Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_local_file),
                    TableName = "logfile",
                    WriteDatabase = false,
                    AppenderType = "log4net.Appender.FileAppender",
                    MaxBufferSize = "5000",
                    MaxThread = "10",
                    FilePath = filePath
                };
                LoggerConfigs.Add(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_local_file), localLogFileConfig);
                Builder.Append(localLogFileConfig.ToString());
                localLogFileConfig.AppenderFullNames.ForEach(x => { multiAppend.Append(getAppenderRef(x)); });
                Builder.Append(getRefLogger(localLogFileConfig.LogName, localLogFileConfig.Level, multiAppend.ToString()));
                multiAppend.Clear();

                // Closes the root element so the generated text parses as a single `log4net`
                // element.
                Builder.Append("</log4net>");
            }

            string result = Builder.ToString();
            // JSON 标准输出（ALLEVIK_LOG_OUTPUT / JsonOutputMode）：改写 log4net 配置
            string mode = LogDestinationResolver.GetCurrent(xElement).OutputMode;
            // Any mode other than exactly "Legacy" (case-sensitive) sends the XML through the JSON
            // rewrite.
            if (mode != "Legacy")
            {
                // Parse needs well-formed XML. A supplied section is the serialized form of an
                // element, and the generated text has one root.
                XElement log4NetElement = XElement.Parse(result);
                // Null when there is no config or no `logConfiguration` element. The
                // null-conditional below then copies nothing.
                XElement section = xElement?.Element("logConfiguration");
                foreach (string name in new[] { "JsonFilterPattern", "JsonMaxBytes" })
                {
                    // Copies only attributes that exist onto the root `log4net` element, so they
                    // reach JsonStdoutConfiguration.Apply along with the rest of the
                    // configuration.
                    if (section?.Attribute(name) != null) log4NetElement.SetAttributeValue(name, section.Attribute(name).Value);
                }
                JsonStdoutConfiguration.Apply(log4NetElement, mode);
                result = log4NetElement.ToString();
            }
            // Encodes as UTF-8 for XmlConfigurator. The stream is disposed once configuration
            // returns.
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(result)))
            {
                // Every construction configures the same static repository, including after
                // HotReload.
                XmlConfigurator.Configure(grantRepository, stream);
            }

            // The overload that takes a factory argument passes the repository name into the
            // lambda. Each of the four configured loggers is created once here.
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_info), (logName, grantRepositoryName) =>
            {
                return LogManager.GetLogger(grantRepositoryName, logName);
            }, grantRepository.Name);
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_business), (logName, grantRepositoryName) =>
            {
                return LogManager.GetLogger(grantRepositoryName, logName);
            }, grantRepository.Name);
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_request), (logName, grantRepositoryName) =>
            {
                return LogManager.GetLogger(grantRepositoryName, logName);
            }, grantRepository.Name);
            Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), AllevikLogType.log_local_file), (logName, grantRepositoryName) =>
            {
                return LogManager.GetLogger(grantRepositoryName, logName);
            }, grantRepository.Name);
        }

        /// <summary>
        /// Works for any enum value, not only the four preloaded ones. A name that has no
        /// `&lt;logger&gt;` element still gets a logger from the repository.
        /// </summary>
        public ILog GetLogger(AllevikLogType logType)
        {
            return Loggers.GetOrAdd(Enum.GetName(typeof(AllevikLogType), logType), (logName, grantRepositoryName) =>
                {
                    return LogManager.GetLogger(grantRepositoryName, logName);
                }, grantRepository.Name);
        }

        /// <summary>
        /// Returns null for a type with no generated config, and always returns null when a
        /// `log4net` section was supplied.
        /// </summary>
        public LogConfig GetLoggerConfig(AllevikLogType logType)
        {
            LogConfig config = null;

            // On a miss, TryGetValue sets `config` to null, and that null is returned.
            LoggerConfigs.TryGetValue(Enum.GetName(typeof(AllevikLogType), logType), out config);

            return config;
        }

        /// <summary>
        /// Only empties the logger cache. The repository stays configured, and a later GetLogger
        /// call fills the cache again.
        /// </summary>
        public virtual void Dispose()
        {
            Loggers.Clear();
        }
    }
}
