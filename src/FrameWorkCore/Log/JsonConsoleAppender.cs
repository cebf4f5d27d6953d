/*
 * Sends log4net events to the console as JSON. Each event is formatted by StructuredLogFormatter
 * with the appender's byte limit and filter, then written under a process-wide lock so that lines
 * from several appender instances don't interleave. When AllowTextMessages is set, plain-text
 * events are first wrapped in a LogEntity; otherwise the formatter rejects them. ActivateOptions
 * checks the settings up front. The written and failed counters are static, so all instances share
 * them.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// log4net appender that writes each log entry as one JSON line to standard output or standard error.
    /// It never flushes the shared output stream itself.
    /// </summary>
    public sealed class JsonConsoleAppender : AppenderSkeleton
    {
        private static readonly object OutputLock = new object();
        private static long _written;
        private static long _failed;

        public int MaxBytes { get; set; } = 131_072;
        public string FilterPattern { get; set; }
        public bool UseStandardError { get; set; }
        public bool AllowTextMessages { get; set; }
        public static long WrittenCount => Interlocked.Read(ref _written);
        public static long FailedCount => Interlocked.Read(ref _failed);

        public override void ActivateOptions()
        {
            // This is the same 1024..131072 range that StructuredLogFormatter.Format enforces, so
            // a bad value fails at activation instead of on every Append.
            if (MaxBytes < 1024 || MaxBytes > 131072) throw new ArgumentOutOfRangeException(nameof(MaxBytes));
            // The regex is discarded. Building it only proves the pattern parses, using the same
            // options and 100 ms timeout as the formatter.
            if (!string.IsNullOrWhiteSpace(FilterPattern)) _ = new Regex(FilterPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
            base.ActivateOptions();
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            try
            {
                // The wrapped event keeps the logger name, level and timestamp. Exception text is
                // appended to Content because the new event carries no exception.
                if (AllowTextMessages && loggingEvent.MessageObject is not LogEntity && loggingEvent.MessageObject is not LogRequest && loggingEvent.MessageObject is not LogBusiness)
                {
                    var content = loggingEvent.RenderedMessage;
                    if (loggingEvent.ExceptionObject != null) content += Environment.NewLine + loggingEvent.ExceptionObject;
                    loggingEvent = new LoggingEvent(typeof(JsonConsoleAppender), loggingEvent.Repository, loggingEvent.LoggerName, loggingEvent.Level, new LogEntity { Content = content, Logger = loggingEvent.LoggerName, CreatedDate = loggingEvent.TimeStamp }, null);
                }
                var json = StructuredLogFormatter.Format(loggingEvent, MaxBytes, FilterPattern);
                lock (OutputLock) (UseStandardError ? Console.Error : Console.Out).WriteLine(json);
                Interlocked.Increment(ref _written);
            }
            catch (Exception)
            {
                // A message goes to stderr only on the 1st, 1000th, 2000th… failure. The inner
                // catch ignores a failing stderr.
                var failures = Interlocked.Increment(ref _failed);
                if (failures == 1 || failures % 1000 == 0) try { Console.Error.WriteLine("Allevik JsonStdout: log output failed; inspect FailedCount."); } catch { }
            }
        }
    }
}
