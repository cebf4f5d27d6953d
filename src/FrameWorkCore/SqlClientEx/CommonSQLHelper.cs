/*
 * Runs SQL text or stored procedures against SQL Server, MySQL or Oracle and returns the results
 * as a DataSet. Each public entry point gets a connection from ConnectionManager, by connection
 * string and provider name or by server settings, and disposes it afterwards. The private helpers
 * branch on the connection's runtime type and treat anything that is neither Oracle nor MySQL as
 * SQL Server. Stored procedure calls open a new connection of that provider from the connection
 * string. Tables in every returned DataSet are renamed Table1 to TableN, and failures inside a
 * fill are logged and replaced by a BusinessException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Data.SqlClient;
using System.Data.Common;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.SqlClientEx
{
    /// <summary>
    /// 通用数据库帮助类
    /// </summary>
    public class CommonSQLHelper
    {
        /// <summary>
        /// 根据数据库连接字符串连获取数据集(返回)
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <param name="prividerName">类型</param>
        /// <param name="sql">执行脚本</param>
        /// <returns>获取出来的DataSet</returns>
        public static DataSet GetDataSetBySQL(string connStr, string prividerName, string sql)
        {
            // The DataSet is filled completely before the using block disposes the connection, so
            // the caller gets data that no longer needs it.
            using (DbConnection conn = ConnectionManager.CreateConection(connStr, prividerName))
            {
                return GetDataSetByConn(sql, conn);
            }
        }
        /// <summary>
        /// 根据服务器配置获取数据集(返回)
        /// </summary>
        /// <param name="server">数据库服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">数据库用户名</param>
        /// <param name="pwd">数据库密码</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="port">端口</param>
        /// <param name="procName">脚本</param>
        /// <param name="parameters"></param>
        /// <returns>获取出来的DataSet</returns>
        public static DataSet GetDataSetByProduce(string server, string database, string uid, string pwd, string dbType, int? port,
           string procName, List<ProcessParameter> parameters)
        {
            using (DbConnection conn = ConnectionManager.CreateConection(server, database, uid, pwd, dbType, port))
            {
                return GetDataSetByConn(procName, parameters, conn);
            }
        }
        /// <summary>
        /// 根据数据库连接字符串连接获取数据集(返回)
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <param name="prividerName">类型</param>
        /// <param name="procName">脚本</param>
        /// <param name="parameters"></param>
        /// <returns>获取出来的DataSet</returns>
        public static DataSet GetDataSetByProduce(string connStr, string prividerName,
           string procName, List<ProcessParameter> parameters)
        {
            using (DbConnection conn = ConnectionManager.CreateConection(connStr, prividerName))
            {
                return GetDataSetByConn(procName, parameters, conn);
            }
        }

        /// <summary>
        /// 根据服务器配置获取数据集(返回)
        /// </summary>
        /// <param name="server">数据库服务器地址</param>
        /// <param name="database">数据库名</param>
        /// <param name="uid">数据库用户名</param>
        /// <param name="pwd">数据库密码</param>
        /// <param name="dbType">数据库类型</param>
        /// <param name="port">端口</param>
        /// <param name="sql">脚本</param>
        /// <returns>获取出来的DataSet</returns>
        public static DataSet GetDataSetBySQL(string server, string database, string uid, string pwd, string dbType, int? port, string sql)
        {
            using (DbConnection conn = ConnectionManager.CreateConection(server, database, uid, pwd, dbType, port))
            {
                return GetDataSetByConn(sql, conn);
            }
        }

        /// <summary>
        /// 根据传入连接对象获取查询数据集
        /// </summary>
        /// <param name="processName">执行sql</param>
        /// <param name="parameters"></param>
        /// <param name="wmsconn">数据库连接对象</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet GetDataSetByConn(string processName, List<ProcessParameter> parameters, DbConnection wmsconn)
        {
            DataSet returnDs = new DataSet();
            // The passed connection is not opened here; its type picks the provider and its
            // connection string is handed on.
            if (wmsconn is Oracle.ManagedDataAccess.Client.OracleConnection)
            {
                returnDs = OracleStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }
            else if (wmsconn is MySql.Data.MySqlClient.MySqlConnection)
            {
                returnDs = MySqlStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }
            else
            {
                returnDs = SqlStoredProcedure(parameters, processName, wmsconn.ConnectionString);
            }
            // Stored procedure fills name the first table Table and later ones Table1, Table2 and
            // so on; this turns them into Table1, Table2, Table3.
            ResetTableName(returnDs);
            return returnDs;
        }
        /// <summary>
        /// 根据传入数据库连接串重置数据集中表名以TableN
        /// </summary>
        /// <param name="returnDs">返回的数据集</param>
        private static void ResetTableName(DataSet returnDs)
        {
            // Runs from the last table back so no new name collides with an existing one: with
            // Table, Table1, Table2, the last becomes Table3 first, then Table1 becomes Table2 and
            // Table becomes Table1. Going forward, renaming Table to Table1 would clash with the
            // second table. A null or empty DataSet is left alone.
            if (returnDs != null && returnDs.Tables.Count > 0)
                for (int i = returnDs.Tables.Count - 1; i >= 0; i--)
                    returnDs.Tables[i].TableName = "Table" + (i + 1).ToString();
        }

        /// <summary>
        /// 根据传入数据库连接对象获取数据集
        /// </summary>
        /// <param name="sql">执行sql</param>
        /// <param name="conn">数据库连接串</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet GetDataSetByConn(string sql, DbConnection conn)
        {
            DataSet returnDs = new DataSet();

            // The check is case-sensitive, so a string holding AllowUserVariables in other casing
            // gets the option appended again. Setting ConnectionString works only while the
            // connection is closed, so this runs before Open. The option lets MySQL scripts use
            // @variables instead of the driver treating them as parameters.
            if (conn is MySql.Data.MySqlClient.MySqlConnection&&!(conn.ConnectionString.Contains("allowuservariables")))
            {
                conn.ConnectionString = conn.ConnectionString + ";allowuservariables=True";
            }
            // The connection stays open after this method returns; closing it is left to the
            // caller's using block.
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            using (DbCommand command = conn.CreateCommand())
            {
                string t_sql = sql;

                if (conn is Oracle.ManagedDataAccess.Client.OracleConnection)
                {
                    // Oracle text goes to GetDataSetByDataAdapterForOracle, which splits it into
                    // statements and reads each with its own reader, one table per statement.
                    using (Oracle.ManagedDataAccess.Client.OracleDataAdapter da = new Oracle.ManagedDataAccess.Client.OracleDataAdapter((Oracle.ManagedDataAccess.Client.OracleCommand)command))
                    {
                        returnDs = GetDataSetByDataAdapterForOracle(t_sql, conn, command, da);
                    }
                }
                else if (conn is MySql.Data.MySqlClient.MySqlConnection)
                {
                    using (MySql.Data.MySqlClient.MySqlDataAdapter da = new MySql.Data.MySqlClient.MySqlDataAdapter((MySql.Data.MySqlClient.MySqlCommand)command))
                    {
                        returnDs = GetDataSetByDataAdapter(t_sql, conn, command, da);
                    }
                }
                else
                {
                    // Any connection that is neither Oracle nor MySQL has its command cast to
                    // SqlCommand; a different provider would throw InvalidCastException here.
                    using (SqlDataAdapter da = new SqlDataAdapter((SqlCommand)command))
                    {
                        returnDs = GetDataSetByDataAdapter(t_sql, conn, command, da);
                    }
                }
            }
            // Oracle tables come back named by statement index and the others by the adapter, so
            // both are renamed to Table1 onward.
            ResetTableName(returnDs);
            return returnDs;
        }
        /// <summary>
        /// 根据传入数据库适配器获取数据集
        /// </summary>
        /// <param name="sql">执行sql</param>
        /// <param name="conn">数据库连接串</param>
        /// <param name="cmd">数据库命令对象</param>
        /// <param name="adapter">数据库适配器</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet GetDataSetByDataAdapter(string sql, IDbConnection conn, DbCommand cmd, IDbDataAdapter adapter)
        {
            try
            {
                // Fill runs the command on the open connection, and the whole text goes as one
                // batch, so several SELECTs give several tables.
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sql;
                DataSet returnDs = new DataSet();
                adapter.Fill(returnDs);
                return returnDs;
            }
            catch (Exception ex)
            {
                // The provider exception is logged and a BusinessException goes up instead, so
                // callers see one message and not the provider's error.
                FrameWorkCore.Log.LogEx.LogError(ex);
                throw new BusinessException(C.R("脚本运行报错"));
            }
        }

        /// <summary>
        /// 根据传入数据库适配器获取数据集（ORACLE）
        /// </summary>
        /// <param name="sql">执行sql</param>
        /// <param name="conn">数据库连接串</param>
        /// <param name="cmd">数据库命令对象</param>
        /// <param name="adapter">数据库适配器</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet GetDataSetByDataAdapterForOracle(string sql, IDbConnection conn, DbCommand cmd, IDbDataAdapter adapter)
        {
            try
            {
                DataSet returnDs = new DataSet();
                // Splits on each ';' that has an even number of quotes after it, so one inside a
                // string literal stays. A PL/SQL block is still cut at its inner ';'.
                var sqls = System.Text.RegularExpressions.Regex.Split(sql, ";(?=(?:[^']*'[^']*')*[^']*$)");
                // Table names use the piece index, so empty pieces leave gaps: 'a;;b' gives Table0
                // and Table2, which ResetTableName then turns into Table1 and Table2. A trailing
                // ';' only adds an empty last piece, which is skipped.
                for (int i = 0; i < sqls.Length; i++)
                {
                    if (!string.IsNullOrEmpty(sqls[i]))
                    {
                        // Sent as written, so braces in a statement are kept.
                        cmd.CommandText = sqls[i];
                        using (var r = cmd.ExecuteReader())
                        {
                            var dt = new DataTable("Table" + i.ToString());
                            // OverwriteChanges loads the rows as unchanged, with the reader's
                            // values as both current and original values.
                            dt.Load(r, LoadOption.OverwriteChanges);
                            returnDs.Tables.Add(dt);
                        }
                    }
                }
                return returnDs;
            }
            catch (Exception ex)
            {
                // A failure in any statement ends the loop; statements already run are not undone
                // here.
                FrameWorkCore.Log.LogEx.LogError(ex);
                throw new BusinessException("脚本运行报错");
            }
        }
        /// <summary>
        /// MySql执行存储过程
        /// </summary>
        /// <param name="paramStr">存储过程参数对象和值</param>
        /// <param name="procName">存储过程名称</param>
        /// <param name="connectionString">数据库连接串</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet MySqlStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            string querySql = procName;
            using (var connection = new MySql.Data.MySqlClient.MySqlConnection(connectionString))
            {
                // A new connection is opened from the passed string, separate from the caller's;
                // the using closes it even when Fill fails.
                connection.Open();
                var cmd = new MySql.Data.MySqlClient.MySqlCommand(querySql, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                // Each entry becomes a string-valued input parameter; a null list throws before
                // the procedure runs.
                foreach (var item in paramStr)
                {
                    cmd.Parameters.Add(new MySql.Data.MySqlClient.MySqlParameter(item.PName, item.PValue));
                }
                using (var sda = new MySql.Data.MySqlClient.MySqlDataAdapter(cmd))
                {
                    DataSet dt = new DataSet();
                    try
                    {
                        // The first result set is named Table, later ones Table1, Table2;
                        // GetDataSetByConn renames them afterwards. Only errors from Fill are
                        // logged and wrapped, and an Open failure above passes up unchanged.
                        sda.Fill(dt, "Table");
                        cmd.Parameters.Clear();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        FrameWorkCore.Log.LogEx.LogError(ex);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }

        /// <summary>
        /// SQL执行存储过程
        /// </summary>
        /// <param name="paramStr">存储过程参数对象和值</param>
        /// <param name="procName">存储过程名称</param>
        /// <param name="connectionString">数据库连接串</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet SqlStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            string querySql = procName;
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                var cmd = new SqlCommand(querySql, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                // Same steps as the MySQL version with SqlClient types; the names are passed as
                // given, so they must match the procedure's parameter names.
                foreach (var item in paramStr)
                {
                    cmd.Parameters.Add(new SqlParameter(item.PName, item.PValue));
                }
                using (var sda = new SqlDataAdapter(cmd))
                {
                    DataSet dt = new DataSet();
                    try
                    {
                        sda.Fill(dt, "Table");
                        cmd.Parameters.Clear();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        FrameWorkCore.Log.LogEx.LogError(ex);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }

        /// <summary>
        /// ORACLE执行存储过程
        /// </summary>
        /// <param name="paramStr">存储过程参数对象和值</param>
        /// <param name="procName">存储过程名称</param>
        /// <param name="connectionString">数据库连接串</param>
        /// <returns>获取出来的DataSet</returns>
        private static DataSet OracleStoredProcedure(List<ProcessParameter> paramStr, string procName, string connectionString)
        {
            string querySql = procName;
            using (var connection = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString))
            {
                connection.Open();
                var cmd = new Oracle.ManagedDataAccess.Client.OracleCommand(querySql, connection);
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (var item in paramStr)
                {
                    // ODP.NET binds OracleCommand parameters by position unless BindByName is set,
                    // so the list order must match the procedure's parameter order.
                    cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter(item.PName, item.PValue));
                }
                using (var sda = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(cmd))
                {
                    DataSet dt = new DataSet();
                    try
                    {
                        sda.Fill(dt, "Table");
                        cmd.Parameters.Clear();
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        FrameWorkCore.Log.LogEx.LogError(ex);
                        throw new BusinessException("脚本运行报错");
                    }
                }
            }
        }
    }

    /// <summary>
    /// 脚本参数类
    /// </summary>
    public class ProcessParameter
    {
        /// <summary>
        /// 参数的名
        /// </summary>
        public string PName { get; set; }
        /// <summary>
        /// 参数的值
        /// </summary>
        public string PValue { get; set; }
    }
}
