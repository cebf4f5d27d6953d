/*
 * Runs CommonSQLHelper and the account managers against the MySQL database described by DataDb.
 * Each test opens a request scope first. The SQL helpers are expected to report failures as
 * BusinessException. The procedure and the account are created by the tests themselves.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.SqlClientEx;
using Allevik.FrameWorkCore.SqlClientEx.AccountManager;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    [Collection("host")]
    public class SqlHelperTests
    {
        public SqlHelperTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        [Fact]
        public void Script_with_variables_gives_one_table_per_result()
        {
            // SET returns no result set, so only the two SELECTs become tables, named Table1 and
            // Table2 in order. @n is 21, so v reads 21 * 2 = 42.
            var ds = CommonSQLHelper.GetDataSetBySQL(DataDb.ConnectionString, "MySql.Data.MySqlClient",
                "SET @n := 21; SELECT @n * 2 AS v; SELECT 'x' AS s UNION ALL SELECT 'y';");

            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal("Table1", ds.Tables[0].TableName);
            Assert.Equal("Table2", ds.Tables[1].TableName);
            Assert.Equal(42L, Convert.ToInt64(ds.Tables[0].Rows[0]["v"]));
            Assert.Equal(2, ds.Tables[1].Rows.Count);
        }

        [Fact]
        public void Stored_procedure_by_server_parts_returns_its_result_sets()
        {
            // The procedure is recreated on each run, so its body is known. It returns two result
            // sets from one IN parameter.
            DataDb.Exec("DROP PROCEDURE IF EXISTS data_sp_pair; CREATE PROCEDURE data_sp_pair(IN p_n INT) BEGIN SELECT p_n AS n; SELECT p_n * 2 AS twice; END");
            var s = DataDb.Settings;

            // This overload takes the server parts, the engine as the text MYSQL and the port as
            // an int. The value "5" is passed as text and is expected to give twice = 10.
            var ds = CommonSQLHelper.GetDataSetByProduce(s.Server, s.Database, s.UserID, s.Password, "MYSQL", (int)s.Port,
                "data_sp_pair", new List<ProcessParameter> { new ProcessParameter { PName = "p_n", PValue = "5" } });

            Assert.Equal(new[] { "Table1", "Table2" }, new[] { ds.Tables[0].TableName, ds.Tables[1].TableName });
            Assert.Equal(10L, Convert.ToInt64(ds.Tables[1].Rows[0]["twice"]));
        }

        [Fact]
        public void Failing_script_and_procedure_raise_a_business_error()
        {
            Assert.Throws<BusinessException>(() => CommonSQLHelper.GetDataSetBySQL(DataDb.ConnectionString, "MySql.Data.MySqlClient", "SELECT * FROM data_no_such_table"));
            // The overload that takes a connection string and provider name is expected to wrap a
            // missing procedure the same way.
            Assert.Throws<BusinessException>(() => CommonSQLHelper.GetDataSetByProduce(DataDb.ConnectionString, "MySql.Data.MySqlClient", "data_no_such_proc", new List<ProcessParameter>()));
        }

        [Fact]
        public void MySql_account_is_created_granted_and_dropped()
        {
            var s = DataDb.Settings;
            var manager = new AccountManagerFactory().GetAccountManager(s.Server, s.UserID, s.Password, DataBaseType.MySQL);
            // The random suffix makes the name new on every run, so the first existence check has
            // to be false.
            var name = "data_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The single quote and backslash make the later logins check that the manager passes
            // such characters through intact.
            var pwd = "p'w\\d";
            Assert.False(manager.IsExsitDbAccount(name));

            manager.CreateDbAccount(name, pwd);
            // A second create with another password is expected not to throw. The logins below
            // still use pwd.
            manager.CreateDbAccount(name, "other");
            Assert.True(manager.IsExsitDbAccount(name));

            var user = new MySqlConnectionStringBuilder { Server = s.Server, Port = s.Port, Database = s.Database, UserID = name, Password = pwd }.ConnectionString;
            // With false the account can query, but CREATE TABLE is expected to fail. The later
            // call with true is expected to allow it.
            manager.GivenRole(name, new List<string> { s.Database }, false);
            using (var conn = new MySqlConnection(user))
            {
                conn.Open();
                Assert.Equal(1L, Convert.ToInt64(new MySqlCommand("SELECT 1", conn).ExecuteScalar()));
                Assert.Throws<MySqlException>(() => new MySqlCommand("CREATE TABLE data_acct_t (id INT)", conn).ExecuteNonQuery());
            }
            manager.GivenRole(name, new List<string> { s.Database }, true);
            using (var conn = new MySqlConnection(user))
            {
                conn.Open();
                new MySqlCommand("CREATE TABLE IF NOT EXISTS data_acct_t (id INT); DROP TABLE data_acct_t;", conn).ExecuteNonQuery();
            }

            manager.DeleteDbAccount(name);
            // Deleting twice checks that removing a missing account does not throw.
            manager.DeleteDbAccount(name);
            Assert.False(manager.IsExsitDbAccount(name));
        }

        [Fact]
        public void Account_manager_exists_only_for_known_engines()
        {
            Assert.Throws<BusinessException>(() => new AccountManagerFactory().GetAccountManager("h", "u", "p", DataBaseType.None));
            // With placeholder host and credentials, the SqlServer manager is expected to report
            // any name as existing.
            Assert.True(new AccountManagerFactory().GetAccountManager("h", "u", "p", DataBaseType.SqlServer).IsExsitDbAccount("any"));
        }
    }
}
