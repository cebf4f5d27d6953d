/*
 * Typed repository that fixes the entity type to T and forwards each call to the generic methods
 * of the base repository. The base is built from the injected context factory, so paging, key
 * lookup, querying, inserts, deletes and raw SQL all go through it. Several obsolete synchronous
 * overloads block on an async base call, while the obsolete GetByPage and GetByID overloads call
 * synchronous base methods. Only GetByPageAsync with a PageInfo and GetByIDAsync do work of their
 * own: the first chooses a skip count and the second normalizes key values before forwarding.
 */
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// T must be a reference type with a parameterless constructor; the factory goes to the base,
    /// whose Context backs the DbContext property below.
    /// </summary>
    public class CrudRepository<T> : CrudRepositoryBase where T : class, new()
    {
        public CrudRepository(IDbContextFactory factory) : base(factory)
        { }

        /// <summary>
        /// The factory's context.
        /// </summary>
        public DbContext DbContext
        {
            get
            {
                return this.Context;
            }
        }

        #region GetByPage
        [Obsolete("请使用同参数类型的异步方法")]
        public IQueryable<T> GetByPage(Expression<Func<T, bool>> exp, PageInfo pageInfo, out int count, bool isGetTotalCount = true)
        {
            // Unlike most obsolete wrappers this calls a synchronous base method instead of
            // blocking on a task, and the total count comes back through the out parameter.
            return base.GetByPage<T>(exp, pageInfo, out count, isGetTotalCount);
        }
        [Obsolete("请使用同参数类型的异步方法")]
        public IQueryable<T> GetByPage(Expression<Func<T, bool>> exp, int skipCount, int pageSize, string sort, string dir, out int count, bool isGetTotalCount = true)
        {
            return base.GetByPage<T>(exp, skipCount, pageSize, sort, dir, out count, isGetTotalCount);
        }
        [Obsolete("请使用同参数类型的异步方法")]
        public IQueryable<T> GetByPage(IQueryable<T> query, PageInfo pageInfo, out int count)
        {
            return base.GetByPage<T>(query, pageInfo, out count);
        }
        [Obsolete("请使用同参数类型的异步方法")]
        public IQueryable<T> GetByPage(SearchParameters searchParameters, string sqlwhere = "", bool isNoTracking = false)
        {
            return base.GetByPage<T>(searchParameters, sqlwhere, isNoTracking);
        }
        public async Task<PaginationResult<T>> GetByPageAsync(Expression<Func<T, bool>> exp, PageInfo pageInfo, bool isGetTotalCount = true, CancellationToken cancellationToken = default)
        {
            // An explicit SkipCount wins over the page index: SkipCount 20 is passed as 20, while
            // SkipCount 0 (or negative) falls back to GetSkipCountByPageIndex(). The PageInfo is
            // then unpacked into the flat overload's arguments.
            return await base.GetByPageAsync<T>(exp, pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField, pageInfo.SortDirection, isGetTotalCount, cancellationToken);
        }

        public async Task<PaginationResult<T>> GetByPageAsync(Expression<Func<T, bool>> exp, int skipCount, int pageSize, string sort, string dir, bool isGetTotalCount = true, CancellationToken cancellationToken = default)
        {
            return await base.GetByPageAsync<T>(exp, skipCount, pageSize, sort, dir, isGetTotalCount, cancellationToken);
        }

        public virtual async Task<PaginationResult<T>> GetByPageAsync(IQueryable<T> query, PageInfo pageInfo, CancellationToken cancellationToken = default)
        {
            // Virtual, so a subclass can change how a prebuilt query is paged; here the PageInfo
            // is handed over whole rather than unpacked.
            return await base.GetByPageAsync<T>(query, pageInfo, cancellationToken);
        }

        public async Task<IQueryable<T>> GetByPageAsync(SearchParameters searchParameters, string sqlwhere = "", bool isNoTracking = false, CancellationToken cancellationToken = default)
        {
            // The awaited result is a query, not loaded rows, so it can still be composed before
            // it runs; sqlwhere is passed to the base exactly as given.
            return await base.GetByPageAsync<T>(searchParameters, sqlwhere, isNoTracking, cancellationToken);
        }

        #endregion
        #region GetByID
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual T GetByID(params object[] keyValue)
        {
            return base.GetByID<T>(keyValue);
        }
        public virtual async Task<T> GetByIDAsync(object keyValue, CancellationToken cancellationToken = default)
        {
            object[] array;
            // A null keyValue throws here because GetType is called on it. An array is taken as a
            // composite key and must be an object[] for the cast below to succeed.
            if (keyValue.GetType().IsArray)
            {
                array = (object[])keyValue;
            }
            else
            {
                // A single key such as 5 becomes new object[] { 5 }, so the base always receives
                // an array of key parts.
                array = new object[] { keyValue };
            }

            return await base.GetByIDAsync<T>(array, cancellationToken);
        }

        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetByIDs(Expression<Func<T, string>> propertyExp, List<string> ids, bool isNoTracking = false)
        {
            // The explicit <T> binds this to the base's generic GetByIDsAsync rather than this
            // class's non-generic one. GetAwaiter().GetResult() blocks the caller and rethrows the
            // original exception, not an AggregateException.
            return GetByIDsAsync<T>(propertyExp, ids, isNoTracking).GetAwaiter().GetResult();
        }
        public virtual async Task<List<T>> GetByIDsAsync(Expression<Func<T, string>> propertyExp, List<string> ids, bool isNoTracking = false, CancellationToken cancellationToken = default)
        {
            return await base.GetByIDsAsync<T>(propertyExp, ids, isNoTracking, cancellationToken);
        }

        #endregion
        #region Get
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual T Get(Expression<Func<T, bool>> exp, bool isNoTracking = false)
        {
            return base.GetAsync<T>(exp, isNoTracking).GetAwaiter().GetResult();
        }
        public virtual async Task<T> GetAsync(Expression<Func<T, bool>> exp, bool isNoTracking = false, CancellationToken cancellationToken = default)
        {
            return await base.GetAsync<T>(exp, isNoTracking, cancellationToken);
        }
        #endregion
        #region GetAll
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetAll()
        {
            // Same blocking pattern; the explicit <T> again selects the base's generic
            // GetAllAsync.
            return GetAllAsync<T>().GetAwaiter().GetResult();
        }
        public virtual async Task<List<T>> GetAllAsync()
        {
            return await base.GetAllAsync<T>();
        }
        #endregion
        #region ReLoad
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Reload(T t)
        {
            // Wait() blocks and wraps any failure in an AggregateException, unlike the
            // GetResult-based wrappers.
            ReloadAsync(t).Wait();
        }
        public async Task ReloadAsync(T t)
        {
            await base.ReloadAsync<T>(t);
        }
        #endregion
        #region GetByQuery
        /// <summary>
        /// 从工作单元中根据条件获取被跟踪的对象列表
        /// </summary>
        /// <param name="exp">条件</param>
        /// <param name="ignoreCachedChanges">是否忽略本地缓存更改，若不忽略，则返回的结果包含本地新增或未保存的对象</param>
        /// <param name="isNoTracking">返回对象是否支持状态跟踪</param>
        /// <returns></returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetByQuery(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false)
        {
            // No type argument here, so this calls this class's own virtual GetByQueryAsync and a
            // subclass override of it is honoured.
            return GetByQueryAsync(exp, ignoreCachedChanges, isNoTracking).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 从工作单元中根据条件获取被跟踪的对象列表
        /// </summary>
        /// <param name="exp">条件</param>
        /// <param name="ignoreCachedChanges">是否忽略本地缓存更改，若不忽略，则返回的结果包含本地新增或未保存的对象</param>
        /// <param name="isNoTracking">返回对象是否支持状态跟踪</param>
        /// <returns></returns>
        public virtual async Task<List<T>> GetByQueryAsync(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false, CancellationToken cancellationToken = default)
        {
            return await base.GetByQueryAsync<T>(exp, ignoreCachedChanges, isNoTracking, cancellationToken);
        }
        /// <summary>
        /// 获取可外联查询的query
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="isNoTracking"></param>
        /// <returns></returns>
        public virtual IQueryable<T> GetQueryableByQuery(Expression<Func<T, bool>> exp, bool isNoTracking = false)
        {
            // Returns an unexecuted query so callers can join it with other queries before it
            // runs.
            return base.GetQueryableByQuery<T>(exp, isNoTracking);
        }
        #endregion
        #region Insert
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Insert(T entity)
        {
            // The explicit <T> targets the base's generic InsertAsync, bypassing the virtual
            // InsertAsync of this class.
            InsertAsync<T>(entity).Wait();
        }
        public virtual async Task InsertAsync(T entity)
        {
            await base.InsertAsync<T>(entity);
        }
        [Obsolete("请使用同参数类型的异步方法")]
        public void BatchInsert(T[] entites)
        {
            BatchInsertAsync<T>(entites).Wait();
        }

        public async Task BatchInsertAsync(T[] entites)
        {
            // With the explicit <T> this calls the base's generic BatchInsertAsync, not this
            // method again.
            await BatchInsertAsync<T>(entites);
        }
        #endregion

        #region Update
        public virtual void Update(T entity)
        {
            base.Update<T>(entity);
        }
        #endregion
        #region Delete

        public virtual void Delete(T entity)
        {
            base.Delete<T>(entity);
        }

        public virtual void BatchDelete(Expression<Func<T, bool>> exp)
        {
            // BatchDelete and Delete(expression) forward the same predicate to two different base
            // methods; choose by what the base does with each.
            base.BatchDelete<T>(exp);
        }

        public virtual void Delete(Expression<Func<T, bool>> exp)
        {
            base.Delete<T>(exp);
        }

        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Delete(params object[] keyValue)
        {
            // Thanks to params, Delete(1, "a") arrives as a two-part key array and is handed to
            // the base's DeleteByIdAsync.
            DeleteByIdAsync<T>(keyValue).Wait();
        }

        public virtual async Task DeleteAsync(object[] keyValue, CancellationToken cancellationToken = default)
        {
            // keyValue is passed unchanged, unlike GetByIDAsync, so even a single key must already
            // be wrapped in an array.
            await base.DeleteByIdAsync<T>(keyValue, cancellationToken);
        }
        #endregion


        #region SQL
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> SqlQuery(string sql, object parameter = null)
        {
            // The explicit <T> binds to the base's generic SqlQueryAsync; parameter defaults to
            // null and is forwarded as is.
            return SqlQueryAsync<T>(sql, parameter).GetAwaiter().GetResult();
        }
        public virtual async Task<List<T>> SqlQueryAsync(string sql, object parameter = null, CancellationToken cancellationToken = default)
        {
            return await base.SqlQueryAsync<T>(sql, parameter, cancellationToken);
        }
        public virtual async Task SqlExecuteAsync(string sql, object parameter = null, CancellationToken cancellationToken = default)
        {
            // Runs the SQL through the base for its effect only; no rows are returned to the
            // caller.
            await base.SqlExecuteAsync<T>(sql, parameter, cancellationToken);
        }
        #endregion

    }
}
