/*
 * Checks the command interceptors against the live "allevik" database and with hand-built
 * commands. Traced SQL must reach the log with parameter values inlined and a USE statement naming
 * the database; a failed connection must be logged only in salted-encrypted form; and the
 * timestamp interceptor must inline some DateTime parameters into the text for a Kdbndp connection
 * only. The constructor recreates the tables, so every test starts empty.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Encrypt;
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    [Collection("host")]
    public class InterceptorTests
    {
        public InterceptorTests(HostFixture fixture)
        {
            fixture.BeginRequest();
            DataDb.Exec(DataContext.Schema);
        }

        [Fact]
        public async Task Commands_are_traced_with_their_values()
        {
            using (var log = new LogCapture())
            using (var factory = DataContext.Factory())
            {
                var context = (DataContext)factory.GetDBContext();
                var no = "N-" + Guid.NewGuid().ToString("N");
                // A LINQ query, a raw update with positional values and an async query, so sync,
                // raw and async commands all reach the log.
                context.Orders.Where(o => o.No == no).ToList();
                context.Database.ExecuteSqlRaw("UPDATE data_orders SET Qty = {0} WHERE No = {1}", 42, no);
                await context.Orders.Where(o => o.Customer == no).ToListAsync();

                Assert.Contains("TRACKSQL:", log.Text);
                Assert.Contains("USE " + DataDb.Settings.Database + ";", log.Text);
                // String values appear quoted in the traced text, numbers bare.
                Assert.Contains("= '" + no + "'", log.Text);
                Assert.Contains("SET Qty = 42 WHERE No = '" + no + "'", log.Text);
                Assert.Contains("`Customer` = '" + no + "'", log.Text);
            }
        }

        [Fact]
        public void Failed_connection_is_logged_with_its_string_encrypted()
        {
            var s = DataDb.Settings;
            // Same server, database, user and port as the working connection, so only the password
            // makes it fail.
            var bad = ConnectionManager.CreateConection(s.Server, s.Database, s.UserID, "wrong-password", "mysql", (int)s.Port);
            using (var log = new LogCapture())
            using (var context = new DataContext { Connection = bad })
            {
                Assert.ThrowsAny<Exception>(() => context.Orders.Count());

                // First throws if no line has the fixed prefix; the rest of that line is the
                // encrypted string.
                var line = log.Text.Split('\n').First(l => l.StartsWith("连接异常,加密后的连接字符串为"));
                Assert.DoesNotContain("wrong-password", line);
                // Decrypting must give back exactly the connection string that failed.
                Assert.True(SaltEncrypt.TrySaltDecrypt(line.Substring("连接异常,加密后的连接字符串为".Length), out var plain));
                Assert.Equal(bad.ConnectionString, plain);
            }
        }

        /// <summary>
        /// A command with no provider behind it, so the interceptor can be handed one on any connection.
        /// </summary>
        private sealed class PlainCommand : DbCommand
        {
            /// <summary>
            /// A MySqlCommand's parameter collection accepts the MySqlParameter objects the tests
            /// add; every execute method throws, so a test that reaches execution fails.
            /// </summary>
            private readonly DbParameterCollection parameters = new MySqlCommand().Parameters;
            public override string CommandText { get; set; }
            public override int CommandTimeout { get; set; }
            public override CommandType CommandType { get; set; }
            public override UpdateRowSource UpdatedRowSource { get; set; }
            protected override DbConnection DbConnection { get; set; }
            protected override DbParameterCollection DbParameterCollection => parameters;
            protected override DbTransaction DbTransaction { get; set; }
            public override bool DesignTimeVisible { get; set; }
            public override void Cancel() { }
            protected override DbParameter CreateDbParameter() => new MySqlParameter();
            protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw new NotSupportedException();
            public override int ExecuteNonQuery() => throw new NotSupportedException();
            public override object ExecuteScalar() => throw new NotSupportedException();
            public override void Prepare() { }
        }

        private static DbCommand TimestampCommand(DbConnection connection)
        {
            // @p10 starts with @p1, so replacement must match whole names: in the Kdbndp case @p10
            // is inlined while @p1 stays.
            var command = new PlainCommand { Connection = connection, CommandText = "UPDATE \"T\" SET \"TS\" = @p0, \"AT\" = @p1 WHERE \"ID\" = @p2 AND \"TS\" = @p10" };
            command.Parameters.Add(new MySqlParameter("@p0", new DateTime(2024, 5, 1, 10, 20, 30, 123)));
            command.Parameters.Add(new MySqlParameter("@p1", new DateTime(2024, 5, 2)));
            command.Parameters.Add(new MySqlParameter("@p2", 7));
            command.Parameters.Add(new MySqlParameter("@p10", new DateTime(2024, 5, 3)));
            return command;
        }

        [Fact]
        public void Kingbase_timestamp_parameters_are_inlined()
        {
            // The connection is never opened, so the server named in its string need not exist.
            var command = TimestampCommand(new Kdbndp.KdbndpConnection("Server=kb01;Database=a"));
            // The interceptor is called directly, outside EF Core, with null event data and a
            // default result.
            new KingbaseTimestampSimpleInterceptor().NonQueryExecuting(command, null, default);

            // Only @p0 and @p10 are inlined, as quoted text with six fractional digits; @p1 holds
            // a DateTime too but stays a parameter, and the inlined parameters leave the
            // collection.
            Assert.Equal("UPDATE \"T\" SET \"TS\" = '2024-05-01 10:20:30.123000', \"AT\" = @p1 WHERE \"ID\" = @p2 AND \"TS\" = '2024-05-03 00:00:00.000000'", command.CommandText);
            Assert.Equal(new[] { "@p1", "@p2" }, command.Parameters.Cast<DbParameter>().Select(p => p.ParameterName));
        }

        [Fact]
        public void Other_connections_keep_their_timestamp_parameters()
        {
            var command = TimestampCommand(new MySqlConnection());
            var text = command.CommandText;
            // ReaderExecuting is used here; for a MySqlConnection neither the text nor the four
            // parameters change.
            new KingbaseTimestampSimpleInterceptor().ReaderExecuting(command, null, default);

            Assert.Equal(text, command.CommandText);
            Assert.Equal(4, command.Parameters.Count);
        }
    }
}
