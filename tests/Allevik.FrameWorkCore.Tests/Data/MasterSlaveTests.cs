/*
 * Tests read/write splitting against the allevik entry of the master/slave config, which is static
 * state that every test shares. Reads move to the replica only inside a SlaveDbScope;
 * data-changing commands, saves and ForceSetMaster keep or bring the connection back to MasterIP.
 * A replica that cannot be reached, or that the periodic check rejects, is marked down, and later
 * switches then stay on the master. Dispose also marks the slave up and clears the stored
 * connection string so the next test starts clean.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// The shipped DBSlave entry names this MariaDB as its own replica; a test points the replica at
    /// another name (or a bad one) and puts the entry back afterwards.
    /// </summary>
    [Collection("host")]
    public class MasterSlaveTests : IDisposable
    {
        private readonly DbSlaveConfig config;
        private readonly string slaveIP;

        public MasterSlaveTests(HostFixture fixture)
        {
            fixture.BeginRequest();
            DataDb.Exec(DataContext.Schema);
            // Single throws unless exactly one entry is named allevik.
            config = MasterSlaveDBManager.GetDbSlaveConfig().Single(c => c.DbName == "allevik");
            // Only the first slave is saved because only it is changed.
            slaveIP = config.Slaves[0].SlaveIP;
        }

        public void Dispose()
        {
            config.Slaves[0].SlaveIP = slaveIP;
            config.Slaves[0].IsUP = true;
            // A switch stores a connection string here, as the lag test shows, so it is cleared.
            config.ConnectionString = null;
        }

        private static MySqlConnection OpenMaster()
        {
            var conn = (MySqlConnection)ConnectionManager.CreateConection("allevik");
            conn.Open();
            return conn;
        }

        [Fact]
        public void Reads_the_replica_entry_of_the_config()
        {
            Assert.Equal("mysql", config.DbType);
            Assert.Equal(DataDb.Settings.Server, config.MasterIP);
            Assert.True(config.Slaves.Single().IsUP);
        }

        [Fact]
        public void Switches_to_the_replica_inside_a_scope_and_back_to_the_master()
        {
            // A name other than MasterIP, so IsMaster treats it as a replica.
            config.Slaves[0].SlaveIP = "localhost";
            using (var factory = DataContext.Factory())
            {
                var context = (DataContext)factory.GetDBContext();
                var conn = (MySqlConnection)context.Database.GetDbConnection();
                context.Database.OpenConnection();
                // Outside a SlaveDbScope the switch leaves the connection on the master.
                MasterSlaveDBManager.SwitchToSlaveConn(conn);
                Assert.Equal(config.MasterIP, conn.DataSource);

                using (new SlaveDbScope())
                {
                    // An UPDATE passed with true stays on the master even inside the scope.
                    MasterSlaveDBManager.SwitchToSlaveConn(new MySqlCommand("UPDATE data_orders SET Qty = 1", conn), true);
                    Assert.Equal(config.MasterIP, conn.DataSource);

                    MasterSlaveDBManager.SwitchToSlaveConn(new MySqlCommand("SELECT 1", conn));
                    Assert.Equal("localhost", conn.DataSource);
                    // The read now runs on the replica name; the table was just recreated, so the
                    // count is 0.
                    Assert.Equal(0, context.Orders.Count());
                    Assert.False(MasterSlaveDBManager.IsMaster("localhost"));
                }
                // Once the scope is disposed, switching to the replica is refused.
                Assert.False(MasterSlaveDBManager.IsAllowToSlave(config.MasterIP));

                // Moves the context's open connection back to MasterIP, where the next count runs.
                MasterSlaveDBManager.ForceSetMaster(context);
                Assert.Equal(config.MasterIP, conn.DataSource);
                Assert.Equal(0, context.Orders.Count());
            }
        }

        [Fact]
        public async Task Repository_reads_on_the_replica_inside_a_scope_and_saves_on_the_master()
        {
            config.Slaves[0].SlaveIP = "localhost";
            using (var factory = DataContext.Factory())
            {
                var repo = new CrudRepository<DataOrder>(factory);
                var conn = repo.DbContext.Database.GetDbConnection();
                // No row exists after the schema reset; outside a scope the read ran on the
                // master.
                Assert.Null(await repo.GetByIDAsync(1));
                Assert.Equal(config.MasterIP, conn.DataSource);

                using (new SlaveDbScope())
                {
                    Assert.Null(await repo.GetByIDAsync(1));
                    Assert.Equal("localhost", conn.DataSource);

                    // Inserted and saved inside the scope, yet the save moves the connection back
                    // to the master.
                    await repo.InsertAsync(new DataOrder { No = "MS1", Customer = "c", Qty = 1, Amount = 1m, CreatedAt = DateTime.Today });
                    await repo.DbContext.SaveChangesAsync();
                    Assert.Equal(config.MasterIP, conn.DataSource);
                }
            }
        }

        [Fact]
        public void Bad_replica_is_marked_down_and_the_master_kept()
        {
            // A name that cannot be resolved, so opening the replica fails.
            config.Slaves[0].SlaveIP = "data-no-such-replica.invalid";
            using (var conn = OpenMaster())
            using (new SlaveDbScope())
            {
                // The failed switch marks the slave down and leaves the connection open on the
                // master.
                MasterSlaveDBManager.SwitchToSlaveConn(conn);
                Assert.False(config.Slaves[0].IsUP);
                Assert.Equal(config.MasterIP, conn.DataSource);
                Assert.Equal(System.Data.ConnectionState.Open, conn.State);

                // With the slave down, a second switch stays on the master.
                MasterSlaveDBManager.SwitchToSlaveConn(conn);
                Assert.Equal(config.MasterIP, conn.DataSource);
            }
        }

        [Fact]
        public void Lag_check_marks_a_server_that_is_not_replicating_down()
        {
            config.Slaves[0].SlaveIP = "localhost";
            using (var conn = OpenMaster())
            using (new SlaveDbScope())
            {
                MasterSlaveDBManager.SwitchToSlaveConn(conn);
            }
            // The switch left the config holding a connection string whose server is the master's.
            Assert.Equal(DataDb.Settings.Server, new MySqlConnectionStringBuilder(config.ConnectionString).Server);

            // Runs the private static handler once by reflection, with null for both arguments.
            typeof(MasterSlaveDBManager).GetMethod("sysTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });

            // After the check the slave is down, and even inside a scope switching is refused.
            Assert.False(config.Slaves[0].IsUP);
            using (new SlaveDbScope())
            {
                Assert.False(MasterSlaveDBManager.IsAllowToSlave(config.MasterIP));
            }
        }
    }
}
