/*
 * Identifies which database provider sits behind a DbConnection or an EF Core DatabaseFacade,
 * picks the matching SQL parameter prefix, and builds a short connection summary for error logs.
 * Provider detection comes in two forms: type tests on the connection object, or the provider's
 * own facade extension methods. The prefix helpers all end in that detection, and the logging
 * method depends on GetErrorConnectionMessage to build its text.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using MySql.Data.MySqlClient;
using Oracle.ManagedDataAccess.Client;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.Log;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.SqlServer.Internal;

namespace Allevik.FrameWorkCore.EFEx
{
	public static class DatabaseTool
	{
		/// <summary>
		/// Checks MySQL, then Oracle, then SQL Server, and the first match wins; a null connection
		/// fails every type test and yields None.
		/// </summary>
		public static DataBaseType GetDbType(this DbConnection conn)
		{
			if (conn.IsMySqlDb())
			{
				return DataBaseType.MySQL;
			}
			else if (conn.IsOracleDb())
			{
				return DataBaseType.Oracle;
			}
			else if (conn.IsSqlServerDb())
			{
				return DataBaseType.SqlServer;
			}
			else
			{
				return DataBaseType.None;
			}
		}

		/// <summary>
		/// Asks each EF Core provider's facade extension whether it is the configured provider, in
		/// the same order as the connection overload.
		/// </summary>
		public static DataBaseType GetDbType(DatabaseFacade dataBase)
		{
			if (dataBase.IsMySql())
			{
				return DataBaseType.MySQL;
			}
			else if (dataBase.IsOracle())
			{
				return DataBaseType.Oracle;
			}
			else if (dataBase.IsSqlServer())
			{
				return DataBaseType.SqlServer;
			}
			else
			{
				return DataBaseType.None;
			}
		}

		[Obsolete("不推荐使用的方法，推荐使用 Microsoft.EntityFrameworkCore.OracleDatabaseFacadeExtensions.IsOracle 扩展方法")]
		public static bool IsOracleDb(this DatabaseFacade dataBase)
		{
			return dataBase.IsOracle();
		}


		/// <summary>
		/// A plain type test, so a null connection returns false.
		/// </summary>
		public static bool IsOracleDb(this DbConnection conn)
		{
			return conn is OracleConnection;
		}

		[Obsolete("不推荐使用的方法，推荐使用 Microsoft.EntityFrameworkCore.MySqlDatabaseFacadeExtensions.IsMySql 扩展方法")]
		public static bool IsMySqlDb(DatabaseFacade db)
		{
			return db.IsMySql();
		}

		public static bool IsMySqlDb(this DbConnection conn)
		{
			return conn is MySqlConnection;
		}

		[Obsolete("不推荐使用的方法，推荐使用 Microsoft.EntityFrameworkCore.SqlServerDatabaseFacadeExtensions.IsSqlServer 扩展方法")]
		public static bool IsSqlServerDb(DatabaseFacade db)
		{
			return db.IsSqlServer();
		}

		public static bool IsSqlServerDb(this DbConnection conn)
		{
			// Matches both the System.Data.SqlClient and the Microsoft.Data.SqlClient connection
			// classes.
			return conn is SqlConnection || conn is Microsoft.Data.SqlClient.SqlConnection;
		}

		public static string GetDbPrefix(DbContext db)
		{
			return GetDbPrefix(db.Database);
		}

		/// <summary>
		/// Casts DataContext to DbContext and defers to the DbContext overload, which reads its
		/// Database facade.
		/// </summary>
		public static string GetDbPrefix<T>(UnitOfWork<T> unitOfWork) where T : DbContext
		{
			return GetDbPrefix((DbContext)unitOfWork.DataContext);
		}

		public static string GetDbPrefix(DatabaseFacade db)
		{
			if (db.IsOracle())
			{
				return ":";
			}
			return "@";
		}

		public static string GetDbPrefix(DbConnection conn)
		{
			if (conn.IsOracleDb())
			{
				return ":";
			}
			return "@";
		}


		/// <summary>
		/// 参照MSSQL异常日志记录
		/// </summary>
		public static void LogDbContextError(Exception ex, DbConnection connection)
		{
			// Writes the summary only when a non-empty one came back; a null or empty result logs
			// nothing.
			string msg = GetErrorConnectionMessage(connection);
			if (!string.IsNullOrEmpty(msg))
			{
				LogEx.LogError(msg);
			}
		}

		public static string GetErrorConnectionMessage(DbConnection connection)
		{
			if (connection != null)
			{
				try
				{
					// Logs the connection string after passing it through SaltEncrypt, before any
					// parsing, so it is written even if a builder below throws.
					LogEx.LogError("报错数据库连接：" + SaltEncrypt.SaltEncryptString(connection.ConnectionString));
					// The sorted keys keep output order stable, e.g.
					// "[Database]:app,[DataSource]:host,[UserID]:u".
					SortedDictionary<string, string> connInfo = new SortedDictionary<string, string>();
					// A connection type not matched here leaves the dictionary empty, and the join
					// returns an empty string.
					switch (connection)
					{
						case OracleConnection oracleConnection:
							OracleConnectionStringBuilder connBuilder = new OracleConnectionStringBuilder(connection.ConnectionString);
							connInfo.Add(nameof(OracleConnection.HostName), oracleConnection.HostName);
							connInfo.Add(nameof(OracleConnection.DatabaseName), oracleConnection.DatabaseName);
							connInfo.Add(nameof(OracleConnection.Database), oracleConnection.Database);
							connInfo.Add(nameof(OracleConnection.DataSource), oracleConnection.DataSource);
							connInfo.Add(nameof(OracleConnection.InstanceName), oracleConnection.InstanceName);
							connInfo.Add(nameof(OracleConnection.ServiceName), oracleConnection.ServiceName);
							connInfo.Add(nameof(OracleConnectionStringBuilder.UserID), connBuilder.UserID);
							break;
						case SqlConnection sqlConnection:
							SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder(connection.ConnectionString);
							connInfo.Add(nameof(SqlConnection.Database), sqlConnection.Database);
							connInfo.Add(nameof(SqlConnection.DataSource), sqlConnection.DataSource);
							connInfo.Add(nameof(SqlConnectionStringBuilder.UserID), sqlBuilder.UserID);
							break;
						case MySqlConnection mySqlConnection:
							MySqlConnectionStringBuilder mySqlBuilder = new MySqlConnectionStringBuilder(connection.ConnectionString);
							connInfo.Add(nameof(MySqlConnection.Database), mySqlConnection.Database);
							connInfo.Add(nameof(MySqlConnection.DataSource), mySqlConnection.DataSource);
							connInfo.Add(nameof(MySqlConnectionStringBuilder.UserID), mySqlBuilder.UserID);
							break;
					}
					// Drops null or empty values so absent fields do not appear as empty pairs.
					return string.Join(",", connInfo.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => $"[{x.Key}]:{x.Value}"));
				}
				catch (Exception e)
				{
					// A parsing or property-read failure is logged and falls through to the null
					// return.
					LogEx.LogError("log Connection Detail Error", e);
				}
			}
			else
			{
				LogEx.LogError("Log Connection Detail Error, DbConnection is null");
			}

			// Reached only for a null connection or after an exception.
			return null;
		}
	}
}
