/*
 * Static helpers that run SQL Server commands through SqlClient, returning a DataSet, a reader, a
 * scalar or an affected-row count. Overloads that take a connection string open their own
 * connection and dispose it before returning. ExecuteReader differs: its reader owns the
 * connection. Overloads that take a SqlConnection or SqlTransaction use the caller's connection,
 * open it if needed and leave it open, so the caller closes it and commits or rolls back. The list
 * overloads run several statements in order and add up their counts.
 */
using System.Data;
using System.Data.SqlClient;

using System.Data.Common;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.SqlClientEx
{
    /// <summary>
    /// Sql数据库帮助类
    /// </summary>
    public abstract class SQLHelper
    {
        #region 返回一张表
        /// <summary>
        /// 执行一个查询语句，返回一个包含查询结果的DataSet
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回一个包含查询结果的DataSet</returns>
        public static DataSet ExecuteDataSet(string sql, string connectionString)
        {
            // No Open call is needed: Fill opens a closed connection and closes it again, and the
            // using disposes it afterwards.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                DataSet da = new DataSet();
                // Each result set of the batch becomes one table, named Table, Table1, Table2 and
                // so on.
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(da);
                return da;
            }
        }

        /// <summary>
        /// 用指定的参数执行一个查询语句，返回一个包含查询结果的DataSet
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="param">Sql参数</param>
        /// <param name="connectionString">连接</param>
        /// <returns>返回一个包含查询结果的DataSet</returns>
        public static DataSet ExecuteDataSet(string sql, SqlParameter[] param, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                // param must be non-null here; an empty array runs the text with no parameters.
                foreach (SqlParameter p in param)
                {
                    cmd.Parameters.Add(p);
                }
                DataSet da = new DataSet();
                SqlDataAdapter sda = new SqlDataAdapter(cmd);
                sda.Fill(da);
                return da;
            }
        }
        /// <summary>
        /// 用指定的数据库连接执行一个命令并返回一个数据集,
        /// 用知道的参数数组给Sql语句提供参数
        /// </summary>
        /// <param name="conn">现有的数据库连接</param>
        /// <param name="cmdType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="cmdText">SQL命令文本(存储过程名，在语句中出现类似"@参数变量名"的参数)</param>
        /// <param name="commandParameters">以数组形式提供SqlCommand命令中用到的参数列表</param>
        /// <returns>返回一个包含查询结果的DataSet</returns>
        public static DataSet ExecuteDataSet(SqlConnection conn, CommandType cmdType,
            string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // PrepareCommand opens the caller's connection if it is closed and leaves it open
            // after the fill.
            PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
            DataSet da = new DataSet();
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(da);
            // Clearing frees the SqlParameter objects, since SqlClient lets each one belong to one
            // collection at a time; the same array can then be passed to another command.
            cmd.Parameters.Clear();
            return da;
        }

        /// <summary>
        /// 执行一个命令并返回一个数据集,用知道的参数数组给Sql语句提供参数
        /// </summary>
        /// <param name="conn">一个现有的数据库连接</param>
        /// <param name="tran">事务</param>
        /// <param name="cmdType">命令类型(存储过程, 文本, 等等)</param>
        /// <param name="cmdText">SQL命令文本(存储过程名，在语句中出现类似"@参数变量名"的参数)</param>
        /// <param name="commandParameters">以数组形式提供SqlCommand命令中用到的参数列表</param>
        /// <returns>返回一个包含查询结果的DataSet</returns>
        public static DataSet ExecuteDataSet(SqlConnection conn, SqlTransaction tran, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // tran must belong to conn; the command is enlisted in it before the fill.
            PrepareCommand(cmd, conn, tran, cmdType, cmdText, commandParameters);
            DataSet da = new DataSet();
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(da);
            cmd.Parameters.Clear();
            return da;
        }

        /// <summary>
        /// 准备执行命令
        /// </summary>
        /// <param name="cmd">sql命令</param>
        /// <param name="conn">Sql连接</param>
        /// <param name="trans">Sql事物处理</param>
        /// <param name="cmdType">执行命令的类型（存储过程或T-SQL，等等）</param>
        /// <param name="cmdText">存储过程名称或者T-SQL命令行, e.g. Select * from Products</param>
        /// <param name="cmdParms">执行命令所用参数的集合</param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = cmdText;
            cmd.CommandType = cmdType;
            // A null transaction leaves the command outside any transaction, which SqlClient
            // allows only when the connection has no pending one.
            if (trans != null)
                cmd.Transaction = trans;

            // A null parameter array is allowed and adds nothing.
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }
        }
        #endregion
        #region 返回SqlDataReader

        /// <summary>
        /// 执行一个查询语句，返回一个SqlDataReader
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回一个包含查询结果的SqlDataReader</returns>
        public static SqlDataReader ExecuteReader(string sql, string connectionString)
        {
            // The connection is created before the try so the catch can close it.
            SqlConnection conn = new SqlConnection(connectionString);
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                conn.Open();
                // CloseConnection ties the connection's life to the reader: the caller must close
                // or dispose the reader, or the connection stays open.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                return dr;
            }
            catch (System.Exception e)
            {
                //关闭数据连接
                conn.Close();
                // Any failure closes the connection before the exception is rethrown. `throw e`
                // also resets the stack trace.
                throw e;
            }
        }

        #endregion

        #region 返回一个标量


        /// <summary>
        /// 执行一个查询语句，返回查询结果的第一行第一列
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回查询结果的第一行第一列</returns>
        public static object ExecuteScalar(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                // ExecuteScalar needs an open connection, unlike Fill, so it is opened explicitly.
                conn.Open();
                // Returns the first column of the first row, null when there are no rows, and
                // DBNull.Value when that value is NULL.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// 执行一个查询语句，返回查询结果的第一行第一列
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="param">Sql语句带的参数</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回查询结果的第一行第一列</returns>
        public static object ExecuteScalar(string sql, SqlParameter[] param, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                conn.Open();
                // A null parameter array runs the text without parameters.
                if (param != null)
                {
                    foreach (SqlParameter sp in param)
                    {
                        cmd.Parameters.Add(sp);
                    }
                }
                return cmd.ExecuteScalar();
            }
        }

        #endregion
        #region 返回影响的行数

        /// <summary>
        /// 执行一个非查询语句，返回影响的行数
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                try
                {
                    conn.Open();
                    // The count covers rows touched by INSERT, UPDATE and DELETE; other statements
                    // give -1.
                    return cmd.ExecuteNonQuery();
                }
                catch (DataException e)
                {
                    //关闭数据连接
                    conn.Close();
                    throw e;
                }
            }
        }
        /// <summary>
        /// 执行SQL语句查询一个数
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回查询到的数</returns>
        public static int ExecuteNonQueryCount(string sql, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                try
                {
                    conn.Open();

                    // The unboxing cast needs exactly an Int32: COUNT(*) works, but COUNT_BIG or a
                    // decimal column throws InvalidCastException. A query with no rows returns
                    // null, which throws NullReferenceException.
                    return (int)cmd.ExecuteScalar();
                }
                catch (DataException e)
                {
                    //关闭数据连接
                    conn.Close();
                    throw e;
                }
            }
        }




        /// <summary>
        /// 执行一个非查询语句，返回影响的行数
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="param">Sql带的参数</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql, SqlParameter[] param, string connectionString)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                cmd.CommandText = sql;
                if (param != null)
                {
                    foreach (SqlParameter p in param)
                    {
                        cmd.Parameters.Add(p);
                    }
                }
                try
                {
                    conn.Open();
                    return cmd.ExecuteNonQuery();
                }
                catch (DataException e)
                {
                    conn.Close();//关闭数据连接
                    throw e;
                }
            }
        }

        /// <summary>
        /// 执行一个非查询语句，返回返回影响的行数
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="tran">事务</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql, SqlTransaction tran)
        {
            // The connection comes from the transaction; after Commit or Rollback
            // SqlTransaction.Connection is null, so tran must still be active.
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            if (tran != null)
                cmd.Transaction = tran;
            // Nothing is committed here; the transaction stays with the caller.
            return cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// 执行一个非查询语句，返回返回影响的行数
        /// </summary>
        /// <param name="sql">要执行的Sql语句</param>
        /// <param name="tran">事务</param>
        /// <param name="param">Sql带的参数</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(string sql, SqlTransaction tran, SqlParameter[] param)
        {
            // Same steps as the overload above, with parameters added when param is non-null. They
            // are not cleared afterwards, so the SqlParameter objects stay bound to this command.
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            if (conn.State != ConnectionState.Open)
                conn.Open();
            cmd.Connection = conn;
            cmd.CommandText = sql;
            if (tran != null)
                cmd.Transaction = tran;
            if (param != null)
            {
                foreach (SqlParameter p in param)
                {
                    cmd.Parameters.Add(p);
                }
            }
            return cmd.ExecuteNonQuery();
        }


        /// <summary>
        /// 执行多条非查询语句
        /// </summary>
        /// <param name="sqlList">Sql语句集合</param>
        /// <param name="connectionString">一个有效的数据库连接字符串</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(List<string> sqlList, string connectionString)
        {
            // An empty list opens a transaction, commits nothing and returns 0.
            int retVal = 0;
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlTransaction tran = null;
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                try
                {
                    conn.Open();
                    // All statements share one transaction and are committed only after the last
                    // one succeeds.
                    tran = conn.BeginTransaction();
                    cmd.Transaction = tran;
                    for (int i = 0; i < sqlList.Count; i++)
                    {
                        cmd.CommandText = sqlList[i];
                        // Counts are summed, so updates of 3 and 2 rows return 5; a statement that
                        // reports -1, such as DDL, lowers the total by one.
                        retVal += cmd.ExecuteNonQuery();
                    }
                    tran.Commit();
                }

                catch (DataException)
                {
                    // Rolled back while the connection is still open; finally closes it.
                    tran.Rollback();
                }
                finally
                {
                    // finally closes the connection on every path, after Commit or Rollback.
                    conn.Close();
                }
            }
            return retVal;
        }
        /// <summary>
        /// 执行多条非查询语句
        /// </summary>
        /// <param name="sqlList">Sql集合</param>
        /// <param name="tran">事务</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(List<string> sqlList, SqlTransaction tran)
        {
            int retVal = 0;
            SqlConnection conn = tran.Connection;
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            if (tran != null)
                cmd.Transaction = tran;
            // Each statement runs in the caller's transaction without a commit; an empty list
            // returns 0, and commit or rollback is left to the caller.
            for (int i = 0; i < sqlList.Count; i++)
            {
                cmd.CommandText = sqlList[i];
                retVal += cmd.ExecuteNonQuery();
            }
            return retVal;
        }
        #endregion

    }
}
