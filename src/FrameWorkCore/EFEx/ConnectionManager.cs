/*
 * Builds ADO.NET connections for SQL Server, MySQL and Oracle in four ways: from a named
 * configuration entry, from a connection string plus provider name, by copying an existing
 * connection's string into a new connection of the same engine, or from server, database and
 * credential parts. The part-based overloads chain down, filling in defaults (no port, utf8, no
 * search path), to one method. That method picks the engine from dbType, falling back to the
 * DBType app setting, and composes the connection string. Every returned connection is unopened.
 * An instance only carries a generated Id and a settable DbConnection.
 */
using static Allevik.FrameWorkCore.Log.LogEx;
using Allevik.FrameWorkCore.Utility;
using QCore = Allevik.Framework.AllevikContexts.Context;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.Framework.Core.StandardLib.CommonModels;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库操作基类
    /// </summary>
    public class ConnectionManager : IDbConnectionManager
    {
        /// <summary>
        /// Starts as null until a caller assigns the connection this manager holds.
        /// </summary>
        public DbConnection DbConnection { get; set; }
        public string Id { get; }



        public ConnectionManager()
        {
            // Format "N" yields 32 hex digits without hyphens, so each instance gets its own Id.
            Id = Guid.NewGuid().ToString("N");
            DbConnection = null;
        }

        /// <summary>
        /// 创建新连接
        /// </summary>
        /// <param name="conectionName"></param>
        /// <returns></returns>
        public static DbConnection CreateConection(string conectionName)
        {
            // Resolves the named entry to a connection string and provider name, then defers to
            // the string-based overload.
            var dbInfo = StandardToolFactory.ToolInstanst.GetDbInfoByName(conectionName, true);
            return CreateConection(dbInfo.ConnectionString, dbInfo.ProviderName);
        }

        /// <summary>
        /// 创建新连接
        /// </summary>
        /// <param name="conectionString"></param>
        /// <param name="providerName"></param>
        /// <returns></returns>
        public static DbConnection CreateConection(string conectionString, string providerName)
        {
            try
            {
                DbConnection dbCon = null;
                // Matching ignores case through ToUpper, so "MySql" becomes "MYSQL" and yields a
                // MySqlConnection. A null providerName throws here and is caught below.
                switch (providerName.ToUpper())
                {
                    case "MYSQL.DATA.MYSQLCLIENT":
                    case "MYSQL":
                    case "MYSQLCONNECTOR":
                        dbCon = new MySqlConnection();
                        dbCon.ConnectionString = conectionString;
                        break;
                    case "MSSQL":
                    case "SYSTEM.DATA.SQLCLIENT":
                        dbCon = new SqlConnection(conectionString);
                        break;
                    case "ORACLE.MANAGEDDATAACCESS.CLIENT":
                    case "SYSTEM.DATA.ORACLECLIENT":
                    case "ORACLE":
                        dbCon = new OracleConnection(conectionString);
                        break;
                    default:
                        // An unknown provider throws, but the catch below turns this into a logged
                        // error and a null return.
                        throw new Exception(string.Format("数据库连接{0}，ProviderName设置不正确.", providerName));
                }
                return dbCon;
            }
            catch (Exception ex)
            {
                // The log masks the connection string as *** and writes only the provider name.
                // The caller receives null rather than an exception.
                LogErrorLocalFile("ConnectionManagerBase.CreateConection(\"***\",\"" + providerName + "\") failed", ex);
            }

            return null;
        }

        /// <summary>
        /// 克隆连接
        /// </summary>
        /// <param name="conection"></param>
        /// <returns></returns>
        public static DbConnection Clone(DbConnection conection)
        {
            DbConnection cloneConnection = null;
            // A null connection, or one with an empty connection string, yields null.
            if (conection != null && !string.IsNullOrEmpty(conection.ConnectionString))
            {
                // Only the connection string is carried over, into a fresh unopened connection. If
                // none of the three engine checks matches, null is returned.
                if (DatabaseTool.IsSqlServerDb(conection))
                {
                    cloneConnection = new SqlConnection();
                    cloneConnection.ConnectionString = conection.ConnectionString;
                }
                if (DatabaseTool.IsMySqlDb(conection))
                {
                    cloneConnection = new MySqlConnection();
                    cloneConnection.ConnectionString = conection.ConnectionString;
                }
                if (DatabaseTool.IsOracleDb(conection))
                {
                    cloneConnection = new OracleConnection();
                    cloneConnection.ConnectionString = conection.ConnectionString;
                }
            }
            return cloneConnection;
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="server">服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">连接用户名</param>
        /// <param name="pwd">秘密</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns></returns>
        public static DbConnection CreateConection(string server, string database, string uid, string pwd, string dbType)
        {
            // Delegates with no port, so the engine's default port applies further down.
            return CreateConection(server, database, uid, pwd, dbType, null);
        }
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="server">服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">连接用户名</param>
        /// <param name="pwd">秘密</param>
        /// <param name="port">端口号</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns></returns>
        public static DbConnection CreateConection(string server, string database, string uid, string pwd, string dbType, int? port)
        {
            // Defaults the character set to utf8, which only the MySQL branch uses.
            return CreateConection(server, database, uid, pwd, dbType, port, "utf8");
        }
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="server">服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">连接用户名</param>
        /// <param name="pwd">秘密</param>
        /// <param name="port">端口号</param>
        /// <param name="characterSet">数据库字符集</param>
        /// <param name="dbType">数据库类型</param>
        /// <returns></returns>
        public static DbConnection CreateConection(string server, string database, string uid, string pwd, string dbType, int? port, string characterSet)
        {
            return CreateConection(server, database, uid, pwd, dbType, port, characterSet, null);
        }
        /// <summary>
        /// 创建数据库连接
        /// </summary>
        /// <param name="server">服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">连接用户名</param>
        /// <param name="pwd">秘密</param>
        /// <param name="port">端口号</param>
        /// <param name="characterSet">数据库字符集</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="searchPath">模式</param>
        /// <returns></returns>
        public static DbConnection CreateConection(string server, string database, string uid, string pwd, string dbType, int? port, string characterSet, string searchPath)
        {
            if (string.IsNullOrEmpty(dbType))
            {
                // An empty dbType falls back to the DBType app setting.
                dbType = StandardToolFactory.ToolInstanst.GetAppSetting("DBType");
            }
            if (!string.IsNullOrEmpty(dbType))
            {
                dbType = dbType.ToUpper();
            }

            // Anything other than MSSQL or ORACLE, including a null or empty dbType, falls through
            // to the MySQL branch at the end.
            if (dbType == "MSSQL")
            {
                int realPort = port.GetValueOrDefault(0);
                // A null or zero port becomes 1433.
                if (realPort == 0)
                {
                    realPort = 1433;
                }
                // A port embedded as "host,port" overrides the parameter. For example, "db1,1500"
                // gives server db1 and port 1500, parsed by DataConver.GetInt.
                if (server.Contains(","))
                {
                    string[] arrServerStr = server.Split(',');
                    server = arrServerStr[0];
                    realPort = DataConver.GetInt(arrServerStr[1]);
                }

                DbConnection conn = new SqlConnection();

                // MultipleActiveResultSets lets several readers stay open on one connection.
                conn.ConnectionString = $"Data Source={server},{realPort};Initial Catalog={database};Persist Security Info=True;User ID={uid};Password={pwd};MultipleActiveResultSets=True;";
                return conn;
            }
            if (dbType == "ORACLE")
            {
                // A null or non-positive port becomes 1521.
                if (!port.HasValue || port.Value <= 0)
                {
                    port = 1521;
                }

                // A "host:port" form overrides the port. For example, "ora1:1522" gives host ora1
                // and port 1522.
                if (server.Contains(":"))
                {
                    string[] arrServerStr = server.Split(':');
                    server = arrServerStr[0];
                    port = DataConver.GetInt(arrServerStr[1]);
                }


                DbConnection conn = new OracleConnection();
                // The service name comes from AllevikFrameWorkCoreConfig.GetOracleInstance().
                // Pooled connections are capped at 300 and recycled after a 180-second lifetime.
                conn.ConnectionString = "Data Source= (DESCRIPTION =(ADDRESS = (PROTOCOL = TCP)(HOST = " + server + ")(PORT = " + port + "))" +
                     "(CONNECT_DATA = " +
                      "(SERVER = DEDICATED)" +
                      "(SERVICE_NAME = " + AllevikFrameWorkCoreConfig.GetOracleInstance() + ")));" +
                     "User ID=" + uid + ";Password=" + pwd + ";Persist Security Info=True;Connection Lifetime=180;Pooling=true;Max Pool Size=300;";

                return conn;
            }


            DbConnection conn2 = new MySqlConnection();
            // The builder assembles the MySQL string from named properties rather than by
            // concatenation.
            MySqlConnectionStringBuilder sb = new MySqlConnectionStringBuilder
            {
                Server = server,
                UserID = uid,
                Password = pwd,
                Database = database
            };
            sb.CharacterSet = characterSet;
            // The port is set only when positive; otherwise the builder's default port stays.
            if (port.HasValue && port.Value > 0)
            {
                sb.Port = (uint)port.Value;
            }
            // Turning ConnectionReset off means connections taken from the pool are not reset
            // first.
            sb.ConnectionReset = false;
            sb.AllowZeroDateTime = true;
            // Together these let MySQL zero dates be read, converting them to DateTime.MinValue
            // instead of throwing.
            sb.ConvertZeroDateTime = true;

            sb.Pooling = true;
            // Allows up to 1000 pooled connections, well above the Oracle branch's 300.
            sb.MaximumPoolSize = 1000;
            sb.PersistSecurityInfo = true;

            conn2.ConnectionString = sb.ConnectionString;

            return conn2;
        }
    }
}
