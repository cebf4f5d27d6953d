/*
 * Tests the MySQL path of the log appender. Before each test the constructor runs the schema
 * script from the output's Log/Schema folder. Config builds a logConfiguration from a buffer size,
 * a max buffer size and a connection string. Column reads one column of a table for a transaction
 * id, in insert order. Each test writes under a fresh GUID transaction id inside a
 * LogConfigSwitch, so it only sees its own rows. The tests cover password masking and table
 * routing, holding entries until the buffer size is passed, dropping a batch over MaxBufferSize,
 * and writing insert failures to the local file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Allevik.FrameWorkCore.Log;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Log
{
    [Collection("host")]
    public class LogDatabaseTests
    {
        private const string ConnStr = "Server=127.0.0.1;Port=3306;Database=allevik;Uid=allevik;Pwd=allevik;SslMode=Disabled";

        public LogDatabaseTests(HostFixture fixture)
        {
            using (var conn = new MySqlConnection(ConnStr))
            {
                conn.Open();
                // The whole script runs as one command each time a test instance is built, so it
                // has to work when the tables already exist.
                new MySqlCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log", "Schema", "mysql.sql")), conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// FilterPattern "password" tells the appender which field values to mask before writing.
        /// </summary>
        private static string Config(int bufferSize, string maxBufferSize = "5000", string connStr = ConnStr) =>
            $"<logConfiguration Level=\"INFO\" WriteDatabase=\"true\" DBType=\"mysql\" ConnStr=\"{connStr}\" BufferSize=\"{bufferSize}\" MaxBufferSize=\"{maxBufferSize}\" MaxThread=\"2\" FilterPattern=\"password\" />";

        private static List<string> Column(string table, string column, string transactionId)
        {
            var values = new List<string>();
            using (var conn = new MySqlConnection(ConnStr))
            {
                conn.Open();
                // ORDER BY ID returns rows in insert order, which the buffer test compares
                // against.
                var cmd = new MySqlCommand($"SELECT {column} FROM {table} WHERE TRANSACTION_ID = @id ORDER BY ID", conn);
                cmd.Parameters.AddWithValue("@id", transactionId);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        values.Add(reader.GetString(0));
                    }
                }
            }
            return values;
        }

        [Fact]
        public void Entries_LandInTheirTables_Masked()
        {
            string id = Guid.NewGuid().ToString("N");
            string text;
            using (new LogConfigSwitch(Config(100)))
            {
                LogEx.SetTransactionId(id);
                // Masking keeps the first and last characters and stars the rest: "secret12" (8
                // characters) becomes "s******2" and "abcdef" becomes "a****f". "Password" in the
                // request is masked too.
                LogEx.LogInfo("{\"user\":\"u1\",\"password\":\"secret12\"}");
                LogEx.LogBusiness("order", "{\"password\":\"abcdef\"}");
                LogEx.LogRequest("/api/orders", "{\"Password\":\"qwerty\"}", "ok");
                // A request with no response yet is filtered and written all the same.
                LogEx.SetTransactionId(id + "n");
                LogEx.LogRequest("/api/pending", "{\"Password\":\"qwerty\"}", null);
                // Flushes before reading back, so readTextLog finds the stored row for the id.
                LogConfigSwitch.Flush();
                text = LogConfigSwitch.Appender<AllevikLog4NetAppender>("log_info_db").readTextLog(id);
            }

            string info = Assert.Single(Column("log_info", "CONTENT", id));
            Assert.Contains("\"s******2\"", info);
            Assert.Contains("\"u1\"", info);
            // The appender's own reader returns the same masked text that is stored in the table.
            Assert.Equal(info, text);
            Assert.Contains("\"a****f\"", Assert.Single(Column("log_business", "CONTENT", id)));
            Assert.Equal("order", Assert.Single(Column("log_business", "GROUP_TITLE", id)));
            Assert.Contains("\"q****y\"", Assert.Single(Column("log_request", "REQUEST", id)));
            Assert.Equal("/api/orders", Assert.Single(Column("log_request", "URL", id)));
            // The pending request, with no response, is still stored under its own id.
            Assert.Equal("/api/pending", Assert.Single(Column("log_request", "URL", id + "n")));
        }

        [Fact]
        public void Entries_HeldUntilBufferSizeIsPassed()
        {
            string id = Guid.NewGuid().ToString("N");
            // BufferSize 3: three entries stay buffered, and the fourth passes the size and sends
            // all four.
            using (new LogConfigSwitch(Config(3)))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("one");
                LogEx.LogInfo("two");
                LogEx.LogInfo("three");
                // Gives any early write half a second to show up before asserting that none
                // arrived.
                Thread.Sleep(500);
                Assert.Empty(Column("log_info", "CONTENT", id));

                LogEx.LogInfo("four");
                var watch = Stopwatch.StartNew();
                // The write happens in the background, so this polls for up to ten seconds.
                while (Column("log_info", "CONTENT", id).Count < 4 && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(new[] { "one", "two", "three", "four" }, Column("log_info", "CONTENT", id));
            }
        }

        [Fact]
        public void BatchOverMaxBufferSize_DroppedAndNoted()
        {
            string id = Guid.NewGuid().ToString("N");
            // With BufferSize 2 and MaxBufferSize 2, the three entries exceed the maximum. The
            // whole batch is dropped and a note with both counts goes to today's local file.
            using (new LogConfigSwitch(Config(2, "2")))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("dropped one");
                LogEx.LogInfo("dropped two");
                LogEx.LogInfo("dropped three");
            }

            Assert.Empty(Column("log_info", "CONTENT", id));
            Assert.Contains("AllevikLog4NetAppender: MaxBufferSize 2 reached, 3 entries dropped", LogConfigSwitch.LocalFile());
        }

        [Fact]
        public void UnreachableDatabase_ErrorGoesToLocalFile()
        {
            string id = Guid.NewGuid().ToString("N");
            // The local file is shared for the day, so earlier occurrences are counted first.
            // Split gives the occurrence count plus one.
            int before = LogConfigSwitch.LocalFile().Split("AllevikLog4NetAppender.InsertDatabase").Length;
            // Port 1 with a two-second connection timeout makes each insert fail quickly.
            using (new LogConfigSwitch(Config(1, connStr: "Server=127.0.0.1;Port=1;Database=allevik;Uid=allevik;Pwd=allevik;SslMode=Disabled;Connection Timeout=2")))
            {
                LogEx.SetTransactionId(id);
                LogEx.LogInfo("lost one");
                LogEx.LogInfo("lost two");
            }

            // At least one new InsertDatabase error was appended while the switch was active.
            Assert.True(LogConfigSwitch.LocalFile().Split("AllevikLog4NetAppender.InsertDatabase").Length > before);
        }
    }
}
