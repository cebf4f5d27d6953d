/*
 * Tests JSON-lines output on standard output, switched on in two ways: an environment variable for
 * JsonStdout mode, and a Dual mode set in logConfiguration. CaptureLines swaps Console.Out for a
 * writer while an entry is logged and keeps only lines holding a marker, so other output is
 * ignored. The output mode is resolved once and kept, so each change takes effect through
 * LogConfigSwitch.Reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Allevik.FrameWorkCore.Log;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogJsonStdoutTests
    {
        public LogJsonStdoutTests(HostFixture fixture)
        {
        }

        /// <summary>
        /// Runs write with standard output captured and returns the captured lines that hold marker.
        /// </summary>
        private static string[] CaptureLines(string marker, Action write)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try
            {
                write();
            }
            finally
            {
                Console.SetOut(old);
            }
            // Splits on '\n' only, so a line may keep a trailing '\r'; the Dual test trims it.
            return output.ToString().Split('\n').Where(l => l.Contains(marker)).ToArray();
        }

        [Fact]
        public void EnvironmentSwitch_WritesOneRedactedJsonLinePerEntry()
        {
            string id = Guid.NewGuid().ToString("N");
            string[] lines;
            Environment.SetEnvironmentVariable(JsonStdoutConfiguration.EnvironmentVariable, "JsonStdout");
            try
            {
                LogConfigSwitch.Reload();
                LogEx.SetTransactionId(id);
                lines = CaptureLines(id, () => LogEx.LogInfo("login " + id + " password=hunter2"));
                // JsonStdout replaces the file output: the info log file holds no line with this
                // id.
                Assert.DoesNotContain(id, LogConfigSwitch.ReadLog("log_info.log"));
            }
            finally
            {
                // Cleared and reloaded in finally, so later tests get file logging back even when
                // an assertion fails.
                Environment.SetEnvironmentVariable(JsonStdoutConfiguration.EnvironmentVariable, null);
                LogConfigSwitch.Reload();
            }

            var json = JObject.Parse(Assert.Single(lines));
            Assert.Equal(id, (string)json["TransactionId"]);
            Assert.Equal("INFO", (string)json["severity"]);
            Assert.Equal("log_info", (string)json["LogType"]);
            // The value after "password=" is replaced by "[REDACTED]" in the message.
            Assert.Equal("login " + id + " password=[REDACTED]", (string)json["message"]);
        }

        [Fact]
        public void DualModeFromConfig_KeepsFileAndCapsLineBytes()
        {
            string id = Guid.NewGuid().ToString("N");
            string[] lines;
            using (new LogConfigSwitch("<logConfiguration Level=\"INFO\" WriteDatabase=\"false\" JsonOutputMode=\"Dual\" JsonMaxBytes=\"2048\" />"))
            {
                LogEx.SetTransactionId(id);
                // A message of more than 10,000 characters is far over JsonMaxBytes 2048.
                lines = CaptureLines(id, () => LogEx.LogInfo("big " + new string('x', 10000)));
                Assert.Contains("[INFO] " + id + " big xxx", LogConfigSwitch.ReadLog("log_info.log"));
            }

            string line = Assert.Single(lines).TrimEnd('\r');
            // The capped line must still parse as JSON and must be marked truncated.
            Assert.True(Encoding.UTF8.GetByteCount(line) <= 2048);
            var json = JObject.Parse(line);
            Assert.True((bool)json["truncated"]);
            Assert.Equal(id, (string)json["TransactionId"]);
        }
    }
}
