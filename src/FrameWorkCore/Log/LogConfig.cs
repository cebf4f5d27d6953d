/*
 * Turns one logger's settings into log4net appender XML. ToString always yields a daily rolling
 * file appender and, when WriteDatabase is set, adds a database appender whose element names match
 * the appender's properties. As a side effect ToString refills AppenderFullNames, so that list is
 * current only after ToString has run. Numeric settings are kept as strings and written into the
 * XML unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 一个 logger 的配置；ToString 给出它的 log4net appender XML
    /// </summary>
    public class LogConfig
    {
        public string BufferSize { get; set; }

        public string ConnectionString { get; set; }

        public string DbType { get; set; }

        public string Level { get; set; }

        public string LogName { get; set; }

        public string TableName { get; set; }

        public bool WriteDatabase { get; set; }

        public string Match { get; set; }

        public string AppenderType { get; set; }

        public string MaxBufferSize { get; set; }

        public string MaxThread { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// 写数据库前遮盖的字段名（正则）
        /// </summary>
        public string FilterPattern { get; set; }

        /// <summary>
        /// 本 logger 的 appender 名称
        /// </summary>
        public List<string> AppenderFullNames { get; } = new List<string>();

        /// <summary>
        /// 日志文件目录：FilePath，未配置时为程序目录下的 logs
        /// </summary>
        public string GetLogDirectory() => string.IsNullOrEmpty(FilePath) ? Path.Combine(AppContext.BaseDirectory, "logs") : FilePath;

        public override string ToString()
        {
            // Cleared first so repeated calls do not add the names twice.
            AppenderFullNames.Clear();
            string fileAppender = LogName + "_file";
            AppenderFullNames.Add(fileAppender);
            // Example: LogName app with no FilePath writes BaseDirectory/logs/app.log, rolled by
            // yyyyMMdd, and MinimalLock holds the file only during each write. The doubled braces
            // come out as %property{TransactionId} in the XML.
            string xml = $@"<appender name=""{fileAppender}"" type=""log4net.Appender.RollingFileAppender"">
                <file value=""{SecurityElement.Escape(Path.Combine(GetLogDirectory(), LogName + ".log"))}"" />
                <appendToFile value=""true"" />
                <rollingStyle value=""Date"" />
                <datePattern value=""yyyyMMdd"" />
                <lockingModel type=""log4net.Appender.FileAppender+MinimalLock"" />
                <layout type=""{typeof(MyLayout).AssemblyQualifiedName}"">
                    <conversionPattern value=""%date [%level] %property{{TransactionId}} %property{{Content}}%newline"" />
                </layout>
                </appender>";
            if (WriteDatabase)
            {
                string dbAppender = LogName + "_db";
                AppenderFullNames.Add(dbAppender);
                // Free-text values are XML-escaped; DbType, TableName and the numeric settings are
                // inserted as they are.
                xml += $@"<appender name=""{dbAppender}"" type=""{ResolveAppenderType(AppenderType)}"">
                <ConnectionString value=""{SecurityElement.Escape(ConnectionString)}"" />
                <DbType value=""{DbType}"" />
                <TableName value=""{TableName}"" />
                <bufferSize value=""{BufferSize}"" />
                <MaxBufferSize value=""{MaxBufferSize}"" />
                <MaxThread value=""{MaxThread}"" />
                <Match value=""{SecurityElement.Escape(Match ?? "")}"" />
                <FilterPattern value=""{SecurityElement.Escape(FilterPattern ?? "")}"" />
                </appender>";
            }
            return xml;
        }

        /// <summary>
        /// 短名（如 AllevikLog4NetAppender、AllevikLog4NetESAppender、AdoNetAppender）找日志命名空间中的同名类型，其余按原样交给 log4net
        /// </summary>
        private static string ResolveAppenderType(string appenderType)
        {
            // Tries Allevik.FrameWorkCore.Log first, then the StandardLib.Log namespace in the
            // same assembly, then log4net.Appender, so AdoNetAppender resolves to log4net's type.
            // An unmatched name is returned unchanged for log4net to resolve.
            Type type = typeof(LogConfig).Assembly.GetType("Allevik.FrameWorkCore.Log." + appenderType)
                ?? typeof(LogConfig).Assembly.GetType("Allevik.Framework.Core.StandardLib.Log." + appenderType)
                ?? typeof(log4net.Appender.AppenderSkeleton).Assembly.GetType("log4net.Appender." + appenderType);
            return type != null ? type.AssemblyQualifiedName : appenderType;
        }
    }
}
