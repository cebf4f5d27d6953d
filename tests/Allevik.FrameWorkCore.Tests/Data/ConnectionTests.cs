/*
 * Checks connection creation against the database described by DataDb.Settings. Connections for
 * other engines are built here only to inspect their type or connection string. The warehouse and
 * subsystem tests log a user in with DataDb.Login and then call fixture.BeginRequest. The
 * connection chosen afterwards comes from that session's user data, so each change to the user
 * needs a new login and request. Warehouse builds warehouse rows that point at the test server
 * with a chosen database name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    [Collection("host")]
    public class ConnectionTests
    {
        private readonly HostFixture fixture;

        public ConnectionTests(HostFixture fixture)
        {
            this.fixture = fixture;
            fixture.BeginRequest();
        }

        [Fact]
        public void Named_connection_opens_the_configured_database()
        {
            // A configured name gives a MySqlConnection whose database, once opened, matches the
            // settings.
            using (var conn = ConnectionManager.CreateConection("allevik"))
            {
                Assert.IsType<MySqlConnection>(conn);
                conn.Open();
                Assert.Equal(DataDb.Settings.Database, conn.Database);
            }
        }

        [Fact]
        public void Connection_by_string_follows_the_provider_name()
        {
            // Each known provider name gives its own connection type. An unknown or null provider
            // gives null rather than throwing.
            Assert.IsType<MySqlConnection>(ConnectionManager.CreateConection(DataDb.ConnectionString, "mysql"));
            Assert.IsType<System.Data.SqlClient.SqlConnection>(ConnectionManager.CreateConection("Data Source=db01;Initial Catalog=a", "System.Data.SqlClient"));
            Assert.IsType<OracleConnection>(ConnectionManager.CreateConection("Data Source=db01", "ORACLE"));
            Assert.Null(ConnectionManager.CreateConection("x", "sqlite"));
            Assert.Null(ConnectionManager.CreateConection("x", null));
        }

        [Fact]
        public void Connection_by_parts_per_engine()
        {
            var s = DataDb.Settings;
            // An empty engine name falls through to MySQL. The last argument sets the client
            // character set, which is then read back from the server.
            using (var conn = ConnectionManager.CreateConection(s.Server, s.Database, s.UserID, s.Password, "", (int)s.Port, "utf8mb4"))
            {
                conn.Open();
                Assert.Equal("utf8mb4", new MySqlCommand("SELECT @@character_set_client", (MySqlConnection)conn).ExecuteScalar());
            }
            // For SQL Server, a port already in the host wins over the port argument; without one,
            // 1433 is added. For Oracle, host:port is split into HOST and PORT, and the port
            // argument is again ignored.
            var mssql = ConnectionManager.CreateConection("db01,1444", "a", "u", "p", "mssql", 1500);
            Assert.Contains("Data Source=db01,1444;", mssql.ConnectionString);
            Assert.Contains("Data Source=db02,1433;", ConnectionManager.CreateConection("db02", "a", "u", "p", "MSSQL").ConnectionString);
            var oracle = ConnectionManager.CreateConection("db01:1522", "a", "u", "p", "oracle", 1600);
            Assert.IsType<OracleConnection>(oracle);
            Assert.Contains("(HOST = db01)(PORT = 1522)", oracle.ConnectionString);
        }

        [Fact]
        public void Clone_copies_the_string_of_a_known_engine()
        {
            using (var conn = ConnectionManager.CreateConection("allevik"))
            {
                conn.Open();
                // The clone is a new, still-closed connection made from the source's string, and
                // it opens even though the source was already opened.
                var clone = ConnectionManager.Clone(conn);
                Assert.IsType<MySqlConnection>(clone);
                Assert.Equal(ConnectionState.Closed, clone.State);
                clone.Open();
                clone.Close();
            }
            var sql = new Microsoft.Data.SqlClient.SqlConnection("Data Source=db01;Initial Catalog=a;User ID=u;Password=p");
            // Microsoft.Data.SqlClient connections are also recognized as SQL Server. Cloning null
            // gives null.
            Assert.Equal(DataBaseType.SqlServer, sql.GetDbType());
            Assert.Equal(sql.ConnectionString, ConnectionManager.Clone(sql).ConnectionString);
            Assert.Null(ConnectionManager.Clone(null));
        }

        [Fact]
        public void DatabaseTool_names_the_engine_and_summarises_without_password()
        {
            var s = DataDb.Settings;
            var conn = ConnectionManager.CreateConection("allevik");
            Assert.Equal(DataBaseType.MySQL, conn.GetDbType());
            // The parameter prefix is @ for MySQL and : for Oracle. An unrecognized connection
            // class gives DataBaseType.None.
            Assert.Equal("@", DatabaseTool.GetDbPrefix(conn));
            Assert.Equal(":", DatabaseTool.GetDbPrefix(new OracleConnection()));
            Assert.Equal(DataBaseType.None, new Kdbndp.KdbndpConnection().GetDbType());

            // The summary names the database, data source and user ID, but not the password. A
            // null connection gives null.
            var summary = DatabaseTool.GetErrorConnectionMessage(conn);
            Assert.Equal($"[Database]:{s.Database},[DataSource]:{s.Server},[UserID]:{s.UserID}", summary);
            Assert.Equal("[Database]:a,[DataSource]:db01,[UserID]:u", DatabaseTool.GetErrorConnectionMessage(new System.Data.SqlClient.SqlConnection("Data Source=db01;Initial Catalog=a;User ID=u;Password=secret")));
            Assert.Null(DatabaseTool.GetErrorConnectionMessage(null));
        }

        private DTO_WMS_WAREHOUSE_INFO Warehouse(string id, string isDefault, string database)
        {
            var s = DataDb.Settings;
            return new DTO_WMS_WAREHOUSE_INFO { WH_ID = id, IS_DEFAULT = isDefault, WH_SERVER = s.Server, WH_DATABASE = database, WH_DB_LOGIN_ID = s.UserID, WH_DB_LOGIN_PWD = s.Password, WH_DATABASE_TYPE = "MYSQL", WH_DB_PORT = (int)s.Port };
        }

        [Fact]
        public void Warehouse_connection_of_the_logged_in_user()
        {
            fixture.BeginRequest();
            // With no logged-in user the warehouse lookup throws.
            Assert.ThrowsAny<Exception>(() => ConnectionManagerEx.GetWmsDbConnection("allevik"));

            var user = new DTO_LOGIN_USER_INFO { UserInfoId = "1", UserID = "wh", TTID = "T1" };
            user.ListWmsWareHouses = new List<DTO_WMS_WAREHOUSE_INFO> { Warehouse("W1", "N", "wh_first"), Warehouse("W2", "Y", "wh_default") };
            // After login, the warehouse with IS_DEFAULT "Y" wins over the first one, and the full
            // list is kept in the session.
            fixture.BeginRequest(DataDb.Login(user));
            Assert.Equal("wh_default", ConnectionManagerEx.GetWmsDbConnection("allevik").Database);
            Assert.Equal(2, SessionEx.NewInstanceEachCall.GetSession<List<DTO_WMS_WAREHOUSE_INFO>>("ListWmsWareHouses").Count);

            // A warehouse stored in the session under WmsWareHouses takes precedence over the
            // default.
            SessionEx.NewInstanceEachCall.SetSession("WmsWareHouses", Warehouse("W3", "N", "wh_current"));
            Assert.Equal("wh_current", ConnectionManagerEx.GetWmsDbConnection("allevik").Database);

            user.ListWmsWareHouses = new List<DTO_WMS_WAREHOUSE_INFO> { new DTO_WMS_WAREHOUSE_INFO { WH_ID = "W4", IS_DEFAULT = "Y" } };
            fixture.BeginRequest(DataDb.Login(user));
            // A default warehouse with no server details falls back to the named connection's own
            // database.
            Assert.Equal(DataDb.Settings.Database, ConnectionManagerEx.GetWmsDbConnection("allevik").Database);
        }

        [Fact]
        public void Subsystem_connection_of_the_logged_in_user()
        {
            var s = DataDb.Settings;
            var user = new DTO_LOGIN_USER_INFO { UserInfoId = "1", UserID = "pool", TTID = "T1" };
            // The entry whose SysID matches the requested name supplies the pool connection's
            // server details.
            user.ListApps.Add(new DTO_EX_SYS_INFO { SysID = "allevik", DBIP = s.Server, DBName = s.Database, DBUser = s.UserID, DBPwd = s.Password, DBType = "MYSQL", Port = (int)s.Port });
            fixture.BeginRequest(DataDb.Login(user));
            using (var conn = ConnectionManagerEx.GetPoolDbConnection("allevik"))
            {
                conn.Open();
                Assert.Equal(s.Database, conn.Database);
            }

            user.ListApps[0].SysID = "OTHER";
            fixture.BeginRequest(DataDb.Login(user));
            // Once no entry matches, the lookup throws BusinessException.
            Assert.Throws<BusinessException>(() => ConnectionManagerEx.GetPoolDbConnection("allevik"));
        }
    }
}
