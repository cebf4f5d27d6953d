/*
 * Runs raw SQL through an EF Core context with a cap on the rows each statement may affect, and
 * converts key values to an entity's primary key types. Every execute overload hands a list of
 * statements to WarpTransactionExecuteSql, which either opens its own ReadCommitted transaction or
 * joins the context's current one. CheckAndExecute then runs each statement and throws a
 * BusinessException when its count exceeds the cap, which defaults to 10000. Every member reads
 * the protected Context field, which this class never assigns, so it must hold a context before
 * any call.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Allevik.FrameWorkCore.EFEx
{
    public class RepositoryTool
    {
        /// <summary>
        /// Read by ProcessPrimaryKeyTypes for model metadata and passed by each execute overload to
        /// the transaction wrapper.
        /// </summary>
        protected DbContext Context;
        #region 命令式执行 as ExecuteNonQuery 扩展
        /// <summary>
        /// 使用命令式执行SQL语句
        /// 警告：目前该方法使用是ReadCommitted 事务隔离级别
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public virtual int ExecuteSqlCommand(string sql, params object[] parameters)
        {
            // The single statement is wrapped in a list, and all parameters bind to it.
            return this.WarpTransactionExecuteSql(this.Context, new List<string>() { sql }, 10000, parameters);
        }
        /// <summary>
        /// 使用命令式执行SQL语句
        /// 警告：目前该方法使用是ReadCommitted 事务隔离级别，执行多条SQL语句
        /// </summary>
        /// <param name="sqls">The sqls.</param>
        /// <returns></returns>
        public virtual int ExecuteSqlCommand(IEnumerable<string> sqls)
        {
            // Each statement is capped separately, so the summed result can exceed 10000.
            return this.WarpTransactionExecuteSql(this.Context, sqls, 10000, new object[] { });
        }
        /// <summary>
        /// 使用命令式执行SQL语句
        /// 警告：目前该方法使用是ReadCommitted 事务隔离级别
        /// </summary>
        /// <param name="sql">The sql.</param>
        /// <param name="affectRows"></param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public virtual int ExecuteSqlCommandControlAffectRows(string sql, int affectRows, params object[] parameters)
        {
            // The caller's affectRows replaces the default cap of 10000.
            return this.WarpTransactionExecuteSql(this.Context, new List<string>() { sql }, affectRows, parameters);
        }
        /// <summary>
        /// 使用命令式执行SQL语句
        /// 警告：目前该方法使用是ReadCommitted 事务隔离级别，执行多条SQL语句
        /// </summary>
        /// <param name="sqls">The sqls.</param>
        /// <param name="affectRows"></param>
        /// <returns></returns>
        public virtual int ExecuteSqlCommandControlAffectRows(IEnumerable<string> sqls, int affectRows)
        {
            return this.WarpTransactionExecuteSql(this.Context, sqls, affectRows, new object[] { });
        }
        /// <summary>
        /// Warps the transaction execute SQL.
        /// </summary>
        /// <param name="Context">The context.</param>
        /// <param name="sqls">The SQLS.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        protected int WarpTransactionExecuteSql(DbContext Context, IEnumerable<string> sqls, int affectRows, object[] parameters)
        {
            //如果没有事务
            var IsNewTransaction = Context.Database.CurrentTransaction == null;
            // Holds the sum of affected rows over all statements.
            var rows = 0;
            // When a transaction is already open, statements join it, and this method neither
            // commits nor rolls back; that is left to the transaction's owner.
            if (IsNewTransaction)
            {
                using (var tran = Context.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (var sql in sqls)
                        {
                            // Counts add up: two statements affecting 3 and 5 rows return 8, and
                            // each is checked against the cap on its own.
                            rows += CheckAndExecute(Context, sql, affectRows, parameters);
                        }
                        // Commit comes only after every statement has passed its check, so one
                        // failure undoes the earlier statements too.
                        tran.Commit();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            // A failed rollback is only logged, so the original exception still
                            // surfaces.
                            tran.Rollback();
                        }
                        catch (Exception ex)
                        {
                            LogEx.LogError(ex);
                        }
                        // The bare throw keeps the original exception and its stack trace.
                        throw;
                    }
                }
            }
            else
            {
                // The same parameters array is passed to every statement.
                foreach (var sql in sqls)
                {
                    rows += CheckAndExecute(Context, sql, affectRows, parameters);
                }
            }
            return rows;
        }

        private int CheckAndExecute(DbContext Context, string sql, int affectRows, object[] parameters)
        {
            // The statement has already run before its count is checked, so only a rollback of the
            // enclosing transaction undoes it.
            int rows = Context.Database.ExecuteSqlRaw(sql, parameters);

            // A count equal to the cap passes: with a cap of 10000, 10000 rows are returned, while
            // 10001 throw.
            return rows > affectRows
                ? throw new BusinessException($"禁止使用更新影响行数大于{ affectRows }的SQL")
                : rows;
        }
        #endregion

        /// <summary>
        /// 最大能从数据库里面拿数据的数量
        /// </summary>
        protected readonly int MaxQueryDataCount = 99999;

        /// <summary>
        /// Convert type to type of key
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keyValue"></param>
        /// <returns></returns>
        protected object[] ProcessPrimaryKeyTypes<T>(object[] keyValue)
        {
            // A single key value is returned unchanged; only composite keys are converted.
            if (keyValue.Length > 1)
            {
                var keyType = Context.Model.FindEntityType(typeof(T)).FindPrimaryKey();
                // Without a primary key the count is 0, which matches no input of two or more
                // values, so nothing is converted.
                var keynum = (keyType?.Properties?.Count) ?? 0;

                // Values are matched by position to the key's properties, and only when the counts
                // agree.
                if (keynum == keyValue.Length)
                {
                    for (int i = 0; i < keynum; i++)
                    {
                        // Nulls are left as they are; for example, a string "42" for an int key
                        // property becomes the int 42.
                        if (keyValue[i] != null && keyValue[i].GetType() != keyType.Properties[i].PropertyInfo.PropertyType)
                        {
                            // The caller's array is changed in place as well as returned.
                            keyValue[i] = Convert.ChangeType(keyValue[i], keyType.Properties[i].PropertyInfo.PropertyType);
                        }
                    }

                }
            }

            return keyValue;
        }
    }
}
