using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// Base of the business contexts: runs on the Connection handed in (DbContextFactory sets it),
    /// choosing the EF provider by the connection's type, with the framework's interceptors.
    /// A save moves a connection that a SlaveDbScope put on a replica back to the master first.
    /// </summary>
    public class AllevikDbContext : DbContext
    {
        private static readonly ConcurrentDictionary<string, ServerVersion> MySqlVersions = new ConcurrentDictionary<string, ServerVersion>();

        public DbConnection Connection { get; set; }

        public AllevikDbContext()
        {
        }

        public AllevikDbContext(DbContextOptions options) : base(options)
        {
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            if (optionsBuilder.IsConfigured || Connection == null)
            {
                return;
            }
            switch (Connection.GetDbType())
            {
                case DataBaseType.MySQL:
                    optionsBuilder.UseMySql(Connection, MySqlVersion(Connection));
                    break;
                case DataBaseType.SqlServer:
                    // EF's SQL Server provider runs on Microsoft.Data.SqlClient, so a
                    // System.Data.SqlClient connection is handed over by its connection string.
                    if (Connection is Microsoft.Data.SqlClient.SqlConnection)
                        optionsBuilder.UseSqlServer(Connection);
                    else
                        optionsBuilder.UseSqlServer(Connection.ConnectionString);
                    break;
                case DataBaseType.Oracle:
                    optionsBuilder.UseOracle(Connection);
                    break;
            }
            optionsBuilder.AddInterceptors(new CommandInterceptor(), new QtDbConnectionInterceptor(), new KingbaseTimestampSimpleInterceptor());
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            MasterSlaveDBManager.ForceSetMaster(this);
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            MasterSlaveDBManager.ForceSetMaster(this);
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// The server's version, read once per server; a server that can't be reached gets the
        /// latest version for now, so the failure surfaces (and is logged) when EF opens it.
        /// </summary>
        private static ServerVersion MySqlVersion(DbConnection connection)
        {
            if (MySqlVersions.TryGetValue(connection.DataSource, out var version))
            {
                return version;
            }
            var opened = connection.State != ConnectionState.Open;
            try
            {
                if (opened) connection.Open();
                return MySqlVersions[connection.DataSource] = ServerVersion.Parse(connection.ServerVersion);
            }
            catch (DbException)
            {
                return MySqlServerVersion.LatestSupportedServerVersion;
            }
            finally
            {
                if (opened) connection.Close();
            }
        }
    }
}
