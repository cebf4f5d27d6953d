/*
 * Tests the log layouts. MyLayout renders %property{...} from properties of the LogEntity message
 * object and renders unknown names as empty text. LogEntityLayoutPattern's
 * ReplaceNewLine2BlankConverter keeps each entry, exception included, on one line of a file.
 */
using System;
using System.IO;
using Allevik.Framework.Core.StandardLib.Log.Layout;
using Allevik.FrameWorkCore.Log;
using log4net.Core;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogLayoutTests
    {
        public LogLayoutTests(HostFixture fixture)
        {
        }

        [Fact]
        public void MyLayout_RendersMessageProperties()
        {
            var layout = new MyLayout { ConversionPattern = "%property{TransactionId}|%property{Content}|%property{NoSuchProperty}" };
            layout.ActivateOptions();
            var entry = new LogEntity { TransactionId = "tx1", Content = "hello" };

            // The event's message object is the LogEntity the properties are read from.
            // NoSuchProperty renders empty, which leaves the trailing '|'.
            Assert.Equal("tx1|hello|", layout.Format(new LoggingEvent(typeof(LogLayoutTests), null, "log_info", Level.Info, entry, null)));
        }

        [Fact]
        public void LogEntityLayoutPattern_WritesEachEntryOnOneLine()
        {
            string id = Guid.NewGuid().ToString("N");
            string path = Path.Combine(AppContext.BaseDirectory, "logs", "layout_" + id + ".log");
            // A log4net section goes in place of logConfiguration: the switch removes that element
            // and puts this one first, sending the Default logger to a file appender at a unique
            // path.
            using (new LogConfigSwitch($@"<log4net>
                <appender name=""layout_file"" type=""log4net.Appender.FileAppender"">
                  <file value=""{path}"" />
                  <layout type=""{typeof(LogEntityLayoutPattern).AssemblyQualifiedName}"">
                    <conversionPattern value=""%ReplaceNewLine2BlankConverter%newline"" />
                  </layout>
                </appender>
                <logger name=""Default""><level value=""INFO"" /><appender-ref ref=""layout_file"" /></logger>
              </log4net>"))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("info " + id);
                // The newline inside the exception message must come out as a space.
                LogEx.LogError("error " + id, new InvalidOperationException("line one\nline two"));
            }

            var lines = File.ReadAllLines(path);
            Assert.Equal(2, lines.Length);
            // Fields are separated by '|': timestamp, level, an empty field, the transaction id,
            // one or more further fields, the log type log_info and the message.
            Assert.Matches(@"^\d{4}-\d\d-\d\d [\d:.]+\|INFO\|\|" + id + @"\|.*\|log_info\|info " + id + "$", lines[0]);
            Assert.Contains("|ERROR|", lines[1]);
            Assert.Contains("|log_info|error " + id + " System.InvalidOperationException: line one line two", lines[1]);
        }
    }
}
