/*
 * Tests LogEx with the shipped configuration. An info line in the local file carries the
 * transaction id. Transaction ids follow the async flow: an id set before Task.Run is seen inside
 * it, and with none set each flow creates its own on first read and keeps it. The local-file and
 * console methods also work while no log manager exists.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Log;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogExTests
    {
        public LogExTests(HostFixture fixture)
        {
        }

        [Fact]
        public void LogInfo_WritesLocalFileWithTransactionId()
        {
            string id = Guid.NewGuid().ToString("N");
            LogEx.SetTransactionId(id);
            LogEx.LogInfo("file entry " + id);

            // A line reads "[INFO]", then the id, then the message.
            Assert.Contains("[INFO] " + id + " file entry " + id, LogConfigSwitch.ReadLog("log_info.log"));
        }

        [Fact]
        public async Task GetTransactionId_OneIdPerFlow()
        {
            // Clearing the id makes each Task.Run flow create its own on the first get.
            LogEx.SetTransactionId(null);
            var first = await Task.Run(() => (LogEx.GetTransactionId(), LogEx.GetTransactionId()));
            var second = await Task.Run(() => LogEx.GetTransactionId());

            Assert.Equal(first.Item1, first.Item2);
            Assert.NotEqual(first.Item1, second);
        }

        [Fact]
        public async Task SetTransactionId_CarriedToWorker()
        {
            string id = "worker-" + Guid.NewGuid().ToString("N");
            LogEx.SetTransactionId(id);

            Assert.Equal(id, await Task.Run(() => LogEx.GetTransactionId()));
        }

        [Fact]
        public void LocalFileAndConsole_WriteWithoutManager()
        {
            string id = Guid.NewGuid().ToString("N");
            var output = new StringWriter();
            var error = new StringWriter();
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            // Clears the manager. The reflection check below confirms it is still unbuilt after
            // the three writes.
            AllevikLogManager.HotReload();
            try
            {
                Console.SetOut(output);
                Console.SetError(error);
                LogEx.LogErrorLocalFile("where-" + id, new InvalidOperationException("boom-" + id));
                LogEx.LogConsoleInfo("info-" + id);
                LogEx.LogConsoleError("error-" + id);
                Assert.Null(typeof(AllevikLogManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            }
            finally
            {
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                // Rebuilds the manager so later tests in the collection have one.
                AllevikLogManager.GetManager();
            }

            string localFile = LogConfigSwitch.LocalFile();
            Assert.Contains("where-" + id, localFile);
            Assert.Contains("boom-" + id, localFile);
            // Info goes to standard output and errors to standard error, each tagged with its
            // level.
            Assert.Contains("[INFO] info-" + id, output.ToString());
            Assert.Contains("[ERROR] error-" + id, error.ToString());
        }
    }
}
