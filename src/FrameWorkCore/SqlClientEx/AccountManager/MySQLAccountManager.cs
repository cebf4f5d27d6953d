/*
 * Manages MySQL login accounts: checking, creating and dropping users, and granting per-database
 * privileges. Each public method opens its own connection with the stored admin address, user and
 * password. Create and drop run the existence check on that same connection through the private
 * overload. Account and database names are put into the statement text after escaping, while the
 * lookup query binds the name as a parameter. Because create and drop first check whether the
 * account exists, a repeated call of either does nothing.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.EFEx;
using System.Data;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// MySql数据库账户管理
    /// </summary>
    public class MySQLAccountManager : DbAccountManager, IAccountOperation
    {
        public MySQLAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip)
        {

        }

        /// <summary>
        /// 此账户是否存在
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <returns></returns>
        public bool IsExsitDbAccount(string newAccountName)
        {
            using (var conn = ConnectionManager.CreateConection(this._ip, "mysql", this._sysUser, _sysUserPwd, "MYSQL"))
            {
                return this.IsExsitDbAccount(newAccountName, conn);
            }
        }

        /// <summary>
        /// 此账户是否存在
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <param name="conn">数据库连接</param>
        /// <returns></returns>
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {
            if (conn.State != ConnectionState.Open) conn.Open();
            using (var cmd = conn.CreateCommand())
            {
                // Matches on the User column alone, so an account with that name on any host
                // counts: if 'app'@'localhost' exists, 'app' is reported present. The unqualified
                // user table is resolved in the connection's default database.
                cmd.CommandText = "SELECT * FROM user WHERE USER=@accountName;";
                var param = cmd.CreateParameter();
                param.ParameterName = "@accountName";
                // A null name becomes DBNull; comparing with NULL matches no row, so the result is
                // false.
                param.Value = (object)newAccountName ?? DBNull.Value;
                cmd.Parameters.Add(param);
                using (var rs = cmd.ExecuteReader())
                {
                    // Only whether any row came back matters; no column is read.
                    if (rs.HasRows)
                    {
                        return true;
                    }
                    return false;
                }
            }
        }


        /// <summary>
        /// 创建数据库账户
        /// </summary>
        /// <param name="newAccountName">账户名</param>
        /// <param name="newAccountPwd">密码</param>
        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {
            using (var conn = ConnectionManager.CreateConection(this._ip, "mysql", this._sysUser, this._sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The reader inside the check is disposed before ExecuteNonQuery runs on the
                    // same connection, which matters because a MySQL connection allows one open
                    // reader at a time.
                    if (!this.IsExsitDbAccount(newAccountName, conn))
                    {
                        // CREATE USER without a host part creates the account for host '%', the
                        // same host that GivenRole grants to. The statement and FLUSH PRIVILEGES
                        // go as two statements in one command.
                        cmd.CommandText = "CREATE USER '" + EscapeLiteral(newAccountName) + "' IDENTIFIED BY '" + EscapeLiteral(newAccountPwd) + "';FLUSH PRIVILEGES;";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 删除数据库账户
        /// </summary>
        /// <param name="accountName">账户名</param>
        public void DeleteDbAccount(string accountName)
        {
            using (var conn = ConnectionManager.CreateConection(this._ip, "mysql", this._sysUser, this._sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Dropping only when the account is present keeps a repeated delete from
                    // raising an error.
                    if (this.IsExsitDbAccount(accountName, conn))
                    {
                        cmd.CommandText = "DROP USER '" + EscapeLiteral(accountName) + "';FLUSH PRIVILEGES;";
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 授权账号对数据的操作
        /// </summary>
        /// <param name="accountName">账号名</param>
        /// <param name="databaseName">账户访问的数据库名</param>
        /// <param name="isWrite">是否有写权限</param>
        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {
            using (var conn = ConnectionManager.CreateConection(this._ip, "mysql", this._sysUser, this._sysUserPwd, "MYSQL"))
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Sends one GRANT per database, reusing one command by overwriting its text;
                    // an empty list sends nothing. GRANT adds to existing privileges, so a
                    // read-only call after a write grant leaves the write privileges in place.
                    foreach (var dbname in databaseName)
                    {
                        if (isWrite)
                        {
                            cmd.CommandText = "GRANT  SELECT, INSERT, UPDATE, DELETE, CREATE, DROP,  EXECUTE,  CREATE VIEW, SHOW VIEW " +
                            " ON `" + EscapeIdentifier(dbname) + "`.* TO '" + EscapeLiteral(accountName) + "'@'%';FLUSH PRIVILEGES;";
                        }
                        else
                        {
                            cmd.CommandText = "GRANT SELECT  ON `" + EscapeIdentifier(dbname) + "`.* TO '" + EscapeLiteral(accountName) + "'@'%';FLUSH PRIVILEGES;";
                        }


                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 转义单引号字符串中的值
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string EscapeLiteral(string value)
        {
            // Backslashes and single quotes are each doubled, so O'Brien becomes O''Brien and a\b
            // becomes a\\b inside the quoted literal; null passes through unchanged.
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 转义反引号标识符中的值
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns></returns>
        private static string EscapeIdentifier(string value)
        {
            // Backticks are doubled for use inside a backtick-quoted name, so my`db becomes
            // my``db; null passes through unchanged.
            return value == null ? value : value.Replace("`", "``");
        }
    }
}
