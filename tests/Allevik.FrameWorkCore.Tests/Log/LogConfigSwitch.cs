using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using log4net;
using log4net.Appender;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.Tests.Log
{
    /// <summary>
    /// Puts another &lt;logConfiguration&gt; into the output's Allevik.FrameWorkCore.config and rebuilds the
    /// log manager; Dispose flushes the appenders and puts the shipped configuration back.
    /// </summary>
    internal sealed class LogConfigSwitch : IDisposable
    {
        private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "Allevik.FrameWorkCore.config");
        private readonly string original;

        public LogConfigSwitch(string logConfiguration)
        {
            original = File.ReadAllText(ConfigPath);
            var doc = XDocument.Parse(original);
            doc.Root.Element("logConfiguration")?.Remove();
            doc.Root.AddFirst(XElement.Parse(logConfiguration));
            File.WriteAllText(ConfigPath, doc.ToString());
            Reload();
        }

        /// <summary>
        /// Rebuilds the manager as a restart would: the once-per-process output mode is resolved again.
        /// </summary>
        public static void Reload()
        {
            typeof(LogDestinationResolver).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            AllevikFrameWorkCoreConfig.HotReloadConfig();
            AllevikLogManager.HotReload();
            AllevikLogManager.GetManager();
        }

        public static T Appender<T>(string name) where T : IAppender
            => LogManager.GetRepository("GrantRepository").GetAppenders().OfType<T>().First(a => a.Name == name);

        public static void Flush()
        {
            foreach (var appender in LogManager.GetRepository("GrantRepository").GetAppenders().OfType<IFlushable>())
            {
                appender.Flush(20000);
            }
        }

        /// <summary>
        /// Text of a log file of the current configuration, read while log4net may be writing it.
        /// </summary>
        public static string ReadLog(string fileName)
        {
            string path = Path.Combine(AllevikLogManager.GetManager().GetLoggerConfig(AllevikLogType.log_info).GetLogDirectory(), fileName);
            if (!File.Exists(path))
            {
                return "";
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Text of today's local file (LogEx.LogErrorLocalFile), which is always under the output's logs folder.
        /// </summary>
        public static string LocalFile() => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "logs", $"local_{DateTime.Now:yyyyMMdd}.log"));

        public void Dispose()
        {
            Flush();
            File.WriteAllText(ConfigPath, original);
            Reload();
        }
    }
}
