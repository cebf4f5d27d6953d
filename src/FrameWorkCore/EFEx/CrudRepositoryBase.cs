/*
 * Generic repository over the EF Core context that the injected factory returns, covering paged
 * and filtered reads, key lookups, reloads, staged inserts, updates and deletes, and raw SQL run
 * through Dapper. The obsolete synchronous members block on their async counterparts, so both
 * share one code path. Dynamic search merges a JSON rule set into a string filter and then takes
 * one of three paths: a reflective count on a mapped model type, a single-column sum, or a page.
 * Those paths report totals through the caller's SearchParameters.PageInfo instead of the returned
 * query. None of the shown methods saves changes, so adds, updates and removes stay staged on the
 * context until the caller saves it.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// Every member works on the one Context assigned in the constructor, so all staged changes and
    /// raw SQL calls share that context's connection and transaction.
    /// </summary>
    public class CrudRepositoryBase : RepositoryTool
    {
        /// <summary>
        /// 通用 EF 仓储构造函数 
        /// 构造方法调用根抽象类
        /// </summary>
        public CrudRepositoryBase(IDbContextFactory factory)
        {
            //来个例外
            if (factory == null)
            {
                // Rejects a null factory up front so no repository exists without a context.
                throw new ArgumentNullException("factory");
            }
            //获取业务数据库实例
            this.Context = factory.GetDBContext();
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="exp">Lamdba表达式模型</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns>查询返回集</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual IQueryable<T> GetByPage<T>(Expression<Func<T, bool>> exp, PageInfo pageInfo, out int count, bool isGetTotalCount = true) where T : class, new()
        {
            // Blocks until the async page query finishes; GetAwaiter().GetResult() rethrows the
            // original exception rather than an AggregateException, and the count is copied out of
            // the PaginationResult.
            var result = GetByPageAsync(exp, pageInfo, isGetTotalCount).GetAwaiter().GetResult();
            count = result.Count;
            return result.Query;
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="exp">Lamdba表达式模型</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns>查询返回集</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual IQueryable<T> GetByPage<T>(Expression<Func<T, bool>> exp, int skipCount, int pageSize, string sort, string dir, out int count, bool isGetTotalCount = true) where T : class, new()
        {
            // Calls PageListAsync directly instead of the async overload, so the sort, skip and
            // total-count options go through unchanged.
            var tmp = Context.Set<T>().Where(exp).PageListAsync(skipCount, pageSize, sort, dir, isGetTotalCount).GetAwaiter().GetResult();
            count = tmp.Count;
            return tmp.Query;
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="query">IQueryable 对象</param>
        /// <param name="pageInfo">分页对象(传递引用保证返回IQueryable对象后仍然可以读取)</param>
        /// <returns>查询返回集</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual IQueryable<T> GetByPage<T>(IQueryable<T> query, PageInfo pageInfo, out int count) where T : class, new()
        {
            // Unlike the expression overloads, the total-count switch here comes from
            // pageInfo.IsGetTotalCount, via the async overload.
            var result = GetByPageAsync(query, pageInfo).GetAwaiter().GetResult();
            count = result.Count;
            return result.Query;
        }

        /// <summary>
        /// 动态分页查询方法 
        /// </summary>
        /// <param name="searchParameters">动态查询参数运行库</param>
        /// <returns>查询返回集(当且仅当  a. Not Empty  b.总记录数大于分页大小的时候返回分页结果，</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual IQueryable<T> GetByPage<T>(SearchParameters searchParameters, string sqlwhere = "", bool isNoTracking = false) where T : class, new()
        {
            // Returns only the page query; the total count, or a column sum, is written into
            // searchParameters.PageInfo by the async method.
            return GetByPageAsync<T>(searchParameters, sqlwhere, isNoTracking).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 通过实体ID获取实体对象 
        /// 获取指定表中的相应主键的对象
        /// </summary> 
        /// <returns>返回T所对应表的对象模型</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual T GetByID<T>(params object[] keyValue) where T : class, new()
        {
            // The params array is passed on as one object, and GetByIDAsync recognises it as an
            // array of key parts.
            return GetByIDAsync<T>(keyValue).GetAwaiter().GetResult();
        }

        /// <summary>按照id列表查询
        /// <para>Select * from T where T.propertyName in ids</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExp">属性名  对应的Expression</param>
        /// <param name="ids">要查询的ID列表</param>
        /// <returns></returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetByIDs<T>(Expression<Func<T, string>> propertyExp, List<string> ids, bool isNoTracking = false) where T : class, new()
        {
            // Blocks on the batched lookup, so with many ids it waits for several round trips to
            // the database.
            return GetByIDsAsync(propertyExp, ids, isNoTracking).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 根据Lambda表达式模型查询对象 
        /// 获取实体。
        /// </summary> 
        /// <param name="exp">实体模型</param>
        /// <returns>转换成功之后的模型</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual T Get<T>(Expression<Func<T, bool>> exp, bool isNoTracking = false) where T : class, new()
        {
            // Returns the first match or null, as produced by the async version.
            return GetAsync(exp, isNoTracking).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 强制刷新实体DBSET的内容 
        /// </summary> 
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void ReloadAll()
        {
            // Wait() wraps any failure in an AggregateException, unlike the GetResult() wrappers
            // above.
            this.ReloadAllAsync().Wait();
        }

        /// <summary>
        /// 强制刷新对象
        /// </summary> 
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Reload<T>(T t) where T : class, new()
        {
            // Blocks while the single entity's values are re-read from the database.
            this.ReloadAsync(t).Wait();
        }

        /// <summary>
        /// 获取所有对象 
        /// 获取指定对象列表中的所有的实体对象。
        /// </summary> 
        /// <returns>返回所有实体对象</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetAll<T>() where T : class, new()
        {
            // Loads the whole table with no row cap.
            return GetAllAsync<T>().GetAwaiter().GetResult();
        }

        /// <summary>
        /// 根据Lambda表达式模型查询对象集合 
        /// 查找包含了指定对象列表。
        /// </summary> 
        /// <param name="exp">查询条件的lambda表达式</param>
        /// <returns>符合条件集合</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> GetByQuery<T>(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false) where T : class, new()
        {
            // Keeps the MaxQueryDataCount cap and the optional merge with pending changes of the
            // async version.
            return GetByQueryAsync(exp, ignoreCachedChanges, isNoTracking).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Only stages the entity as Added on the context; nothing is written until the context is
        /// saved.
        /// </summary>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Insert<T>(T entity) where T : class, new()
        {
            InsertAsync(entity).Wait();
        }

        /// <summary>
        /// Stages all entities as Added in one AddRange call; none is saved here.
        /// </summary>
        [Obsolete("请使用同参数类型的异步方法")]
        public void BatchInsert<T>(T[] entites) where T : class, new()
        {
            BatchInsertAsync(entites).Wait();
        }

        /// <summary>
        /// Routes to the object[] overload of DeleteByIdAsync, which ignores a key that matches no
        /// row.
        /// </summary>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual void Delete<T>(params object[] keyValue) where T : class, new()
        {
            DeleteByIdAsync<T>(keyValue).Wait();
        }

        /// <summary>
        /// 通过SQL语句直接查询从而返回需要的结果集 
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回查询之后的结果集</returns>
        [Obsolete("请使用同参数类型的异步方法")]
        public virtual List<T> SqlQuery<T>(string sql, object parameter = null) where T : class, new()
        {
           // Runs the SQL through Dapper on the context's connection and current transaction.
           return SqlQueryAsync<T>(sql, parameter).GetAwaiter().GetResult();
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="exp">Lamdba表达式模型</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns>查询返回集</returns>
        public virtual async Task<PaginationResult<T>> GetByPageAsync<T>(Expression<Func<T, bool>> exp, PageInfo pageInfo, bool isGetTotalCount = true, CancellationToken cancellationToken = default) where T : class, new()
        {
            // An explicit SkipCount greater than zero wins; otherwise the offset is derived from
            // the page index, so a PageInfo with SkipCount 0 pages by index.
            return await GetByPageAsync<T>(exp, pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField, pageInfo.SortDirection, isGetTotalCount, cancellationToken);
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="exp">Lamdba表达式模型</param>
        /// <param name="pageInfo">分页对象</param>
        /// <returns>查询返回集</returns>
        public virtual async Task<PaginationResult<T>> GetByPageAsync<T>(Expression<Func<T, bool>> exp, int skipCount, int pageSize, string sort, string dir, bool isGetTotalCount = true, CancellationToken cancellationToken = default) where T : class, new()
        {
            // The filter is applied before PageListAsync, so sorting, skipping and the optional
            // total count all cover only the filtered rows.
            return await Context.Set<T>().Where(exp).PageListAsync(skipCount, pageSize, sort, dir, isGetTotalCount, cancellationToken);
        }

        /// <summary>
        /// 分页查询方法 
        /// </summary>
        /// <param name="query">IQueryable 对象</param>
        /// <param name="pageInfo">分页对象(传递引用保证返回IQueryable对象后仍然可以读取)</param>
        /// <returns>查询返回集</returns>
        public virtual Task<PaginationResult<T>> GetByPageAsync<T>(IQueryable<T> query, PageInfo pageInfo, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Not marked async, so the PageListAsync task is handed back directly, with the same
            // skip-count choice as the expression overload.
            return query.PageListAsync(pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField, pageInfo.SortDirection,pageInfo.IsGetTotalCount, cancellationToken);
        }

        /// <summary>
        /// 动态分页查询方法 
        /// </summary>
        /// <param name="searchParameters">动态查询参数运行库</param>
        /// <returns>查询返回集(当且仅当  a. Not Empty  b.总记录数大于分页大小的时候返回分页结果，</returns>
        public virtual async Task<IQueryable<T>> GetByPageAsync<T>(SearchParameters searchParameters, string sqlwhere = "", bool isNoTracking = false, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Only logs oversized inputs; the query still runs.
            CheckSearchParameterLength(searchParameters, sqlwhere);

            #region  根据规则走动态运行库
            // A non-empty rule set is deserialized into a rule list, turned into an SQL condition,
            // and ANDed onto sqlwhere; for example "A = 1" plus a rule condition "B = 2" gives "A
            // = 1 and B = 2".
            var ruleset = searchParameters.RuleSet;
            if (ruleset.IsNotNullOrEmpty())
            {
                //ruleset 列化
                var rules = JsonConvert.DeserializeObject<List<RuleSetValue>>(ruleset);
                // An empty rule list adds nothing, and so does a rule list that builds an empty
                // condition.
                if (rules.Count > 0)
                {
                    var sqlCondition = QtRuleSetBuilder.BuildSqlWhereByRule(rules).ToString();
                    if (sqlCondition.IsNotNullOrEmpty())
                    {
                        var tmp = sqlwhere.IsNotNullOrEmpty() ?
                             $@"{sqlwhere} and {sqlCondition}" : sqlCondition;
                        sqlwhere = tmp;
                    }
                }
            }
            #endregion

            // The quick count below needs a requested total, a page size of at most 1 and no sum
            // column, so it serves count-only requests.
            IQueryable<T> result = default;
            //单表计算总数
            if (searchParameters.PageInfo.IsGetTotalCount && searchParameters.PageInfo.PageSize <= 1 && searchParameters.SumTotalColumn.IsNullOrEmpty())
            {
                // T must carry ViewOraModelAttribute; its OraModel type is the table counted in
                // place of T.
                var attr = ReflectionTool.GetCustomAttributeEx<ViewOraModelAttribute>(typeof(T));
                if (attr != null)
                {
                    var oraModelPropInfos = attr.OraModel.GetPropertyInfosFromCache();
                    //String[]结构保存一行完整的sql
                    string[] sqlWhereCondition = sqlwhere.Split(new string[] { " And ", " Or ", " AND ", " OR ", " and ", " or " }, StringSplitOptions.RemoveEmptyEntries);
                    //将以sql where 条件编写的方式简化为get prop name
                    sqlWhereCondition = GetPropNameBySqlWhere(sqlWhereCondition);
                    // Takes the fast path only when every query-model field matches an OraModel
                    // property exactly, and every field name pulled from sqlwhere matches one
                    // ignoring case; a null QueryModel or item list keeps the normal path. The
                    // sqlwhere parts come from splitting on and/or written in lower, upper or
                    // capitalised case.
                    if (searchParameters.QueryModel?.Items != null && searchParameters.QueryModel.Items.All(a => oraModelPropInfos.Any(b => b.Name == a.Field)) && sqlWhereCondition.All(a => oraModelPropInfos.Any(b => a.ToLower().Equals(b.Name.ToLower()))))
                    {
                        // The count lands in searchParameters.PageInfo.TotalCount and an empty
                        // queryable is returned, so callers must read the total from PageInfo.
                        this.GetSingleTableQuickCount(searchParameters, sqlwhere, attr);
                        return new List<T>().AsQueryable();
                    }
                }
            }

            // QueryModel conditions are applied first, optionally without tracking, and the string
            // filter is then parsed by System.Linq.Dynamic.Core.
            IQueryable<T> query = null;
            if (isNoTracking)
                query = Context.Set<T>().AsNoTracking().Where(searchParameters.QueryModel);
            else
                query = Context.Set<T>().Where(searchParameters.QueryModel);

            // An empty sqlwhere adds no filter.
            if (!string.IsNullOrEmpty(sqlwhere))
                query = query.Where(sqlwhere);

            //是否统计单列数据
            if (searchParameters.SumTotalColumn.IsNotNullOrEmpty())
            {
                // With a sum column, no page is read; the column is summed over the filtered rows.
                var res = query.InvokeSum(searchParameters.SumTotalColumn);
                // res.ToString() sits inside the try, so a null or non-numeric sum also lands in
                // the catch.
                try
                {
                    // Rounds to two places away from zero, so a sum of 12.345 becomes 12.35.
                    var s = Math.Round(decimal.Parse(res.ToString()), 2, MidpointRounding.AwayFromZero);
                    searchParameters.PageInfo.SumSingleColumnData = s;
                }
                catch
                {
                    // Any failure to parse the sum is reported as -1.
                    searchParameters.PageInfo.SumSingleColumnData = -1;
                }
                // The sum path also returns an empty queryable; the value is in
                // PageInfo.SumSingleColumnData.
                result = new List<T>().AsQueryable();
            }
            else
            {
                // Pages with the same PageInfo and copies the total count back into it for the
                // caller.
                var tmp = await this.GetByPageAsync(query, searchParameters.PageInfo, cancellationToken);
                searchParameters.PageInfo.TotalCount = tmp.Count;
                result = tmp.Query;
            }

            // Holds the page query, or an empty queryable on the sum path.
            return result;
        }

        /// <summary>
        /// 通过主键获取对象 
        /// 在指定的上下文对象中查找主键相匹配的对象
        /// </summary> 
        /// <param name="keyValue">主键值（多个主键按照升序）</param>
        /// <returns>返回T所对应表的对象模型</returns>
        public virtual async Task<T> GetByIDAsync<T>(object keyValue, CancellationToken cancellationToken = default) where T : class, new()
        {
            // An array argument is taken as the composite key parts, so the params wrapper's array
            // is not nested; any other value becomes a one-part key.
            var keyArray = new object[] { };
            // The argument must be an object[] array, because the cast is to object[].
            if (keyValue.GetType().IsArray)
                keyArray = (object[])keyValue;
            else
                keyArray = new object[] { keyValue };
            //做一些主键类型转换，防止转换出错
            keyArray = ProcessPrimaryKeyTypes<T>(keyArray);
            //查找对象
            return await Context.Set<T>().FindAsync(keyArray, cancellationToken);
        }

        /// <summary>按照id列表查询
        /// <para>Select * from T where T.propertyName in ids</para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyExp">属性名  对应的Expression</param>
        /// <param name="ids">要查询的ID列表</param>
        /// <returns></returns>
        public virtual async Task<List<T>> GetByIDsAsync<T>(Expression<Func<T, string>> propertyExp, List<string> ids, bool isNoTracking = false, CancellationToken cancellationToken = default) where T : class, new()
        {
            //分割长度控制在1000以内
            const int MAX_BATCH_LENGTH = 1000;

            //表达式体
            var members = (propertyExp.Body as MemberExpression);
            //得到执行右侧的 成员名
            var memberName = members.Member.Name;

            // Copies ids so that removing batches does not empty the caller's list.
            var idClone = new List<string>(ids.ToArray());

            List<T> total = new List<T>();

            // Queries in batches of at most 1000 ids; 2500 ids run as 1000, 1000 and 500, which is
            // three round trips.
            while (idClone.Count > 0)
            {
                // The last batch takes whatever is left, so no empty batch is ever sent.
                int takeNum = (idClone.Count >= MAX_BATCH_LENGTH) ? MAX_BATCH_LENGTH : idClone.Count;
                QueryModel queryModel = new QueryModel()
                {
                    Items = new List<ConditionItem>
                    {
                        new ConditionItem{
                            // propertyExp must be a direct member access such as x => x.Code; any
                            // other body makes the MemberExpression cast null and the Member
                            // access throw.
                            Field = memberName,
                            Method = QueryMethod.StdIn,
                            Value = idClone.Take(takeNum).ToArray()
                        }
                    }
                };
                //移除
                idClone.RemoveRange(0, takeNum);

                // Each batch is one IN query built through QueryModel with the StdIn method,
                // optionally without tracking.
                List<T> queryRes = new List<T>();
                if (isNoTracking)
                    queryRes = await Context.Set<T>().AsNoTracking().Where(queryModel).ToListAsync(cancellationToken: cancellationToken);
                else
                    queryRes = await Context.Set<T>().Where(queryModel).ToListAsync(cancellationToken: cancellationToken);

                // Results are appended in batch order; an id repeated in two different batches
                // returns its rows once per batch.
                total.AddRange(queryRes);
            }
            // An empty ids list skips the loop and returns an empty list.
            return total;
        }

        /// <summary>
        /// 根据Lambda表达式模型查询对象 
        /// 获取实体。
        /// </summary> 
        /// <param name="exp">实体模型</param>
        /// <returns>转换成功之后的模型</returns>
        public virtual async Task<T> GetAsync<T>(Expression<Func<T, bool>> exp, bool isNoTracking = false, CancellationToken cancellationToken = default) where T : class, new()
        {
            // With no ordering, which row FirstOrDefault returns among several matches is up to
            // the database; no match gives null.
            if (isNoTracking)
                return await Context.Set<T>().AsNoTracking().Where(exp).FirstOrDefaultAsync(cancellationToken);
            return await Context.Set<T>().Where(exp).FirstOrDefaultAsync(cancellationToken);
        }

        /// <summary>
        /// 强制刷新实体DBSET的内容 
        /// </summary> 
        public virtual async Task ReloadAllAsync()
        {
            // Only entries in the Unchanged state are reloaded, so Added, Modified and Deleted
            // entries keep their pending changes.
            var changedEntries = Context.ChangeTracker.Entries().Where(e => e.State == EntityState.Unchanged).ToList();
            foreach (var entry in changedEntries)
            {
                // Each entry is reloaded in turn, one database query per tracked entity.
                await entry.ReloadAsync();
            }
        }

        /// <summary>
        /// 强制刷新对象
        /// </summary> 
        public virtual async Task ReloadAsync<T>(T t) where T : class, new()
        {
            // Overwrites the entity's values with the current database row.
            await Context.Entry(t).ReloadAsync();
        }

        /// <summary>
        /// 获取所有对象 
        /// 获取指定对象列表中的所有的实体对象。
        /// </summary> 
        /// <returns>返回所有实体对象</returns>
        public virtual async Task<List<T>> GetAllAsync<T>() where T : class, new()
        {
            // Reads the entire set with no cap and a default cancellation token.
            var data = await Context.Set<T>().ToListAsync(cancellationToken: default);
            return data;
        }

        /// <summary>
        /// 根据Lambda表达式模型查询对象集合 
        /// 查找包含了指定对象列表。
        /// </summary> 
        /// <param name="exp">查询条件的lambda表达式</param>
        /// <returns>符合条件集合</returns>
        public virtual async Task<List<T>> GetByQueryAsync<T>(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Take(MaxQueryDataCount) caps the rows read in one call.
            List<T> query = new List<T>();
            if (isNoTracking)
                query = await Context.Set<T>().AsNoTracking().Where(exp).Skip(0).Take(MaxQueryDataCount).ToListAsync(cancellationToken: cancellationToken);
            else
                query = await Context.Set<T>().Where(exp).Skip(0).Take(MaxQueryDataCount).ToListAsync(cancellationToken: cancellationToken);

            // A result exactly at the cap may have been cut off, so a warning is created instead
            // of failing.
            if (query.Count == MaxQueryDataCount)
            {
                Allevik.FrameWorkCore.ExceptionEx.ExceptionTool.CreateWarning($"{typeof(T).FullName}查询记录数超过了9.9万行, 系统将会出现Bug, 请立即排查");
            }
            // With ignoreCachedChanges false, the result is merged with pending changes in this
            // context. Entities marked Deleted are removed by key and Added ones that match the
            // filter are appended. The Union also drops duplicate references.
            if (!ignoreCachedChanges)
            {
                //这里进行一次合并拿到本DbContext实体未提交到数据库之前的数据
                var predicate = exp.Compile();
                // Primary key properties are read from the EF model so that deleted entries can be
                // matched to loaded rows by key value.
                var keyProps = Context.Model.FindEntityType(typeof(T)).FindPrimaryKey()?.Properties;
                // Each Deleted entry becomes an array of its current key values, in the order of
                // the key's properties.
                var deletedKeys = Context.ChangeTracker.Entries<T>()
                     .Where(x => x.State == EntityState.Deleted).Select(x => keyProps.Select(p => x.Property(p.Name).CurrentValue).ToArray()).ToList();
                // A row is dropped when its key values match a deleted entry element by element;
                // for example, a Deleted entry with key 5 removes the loaded row with Id 5.
                query = query.Where(q => !deletedKeys.Any(k => k.SequenceEqual(keyProps.Select(p => p.PropertyInfo?.GetValue(q))))).Union(
                     Context.ChangeTracker.Entries<T>().Where(x => x.State == EntityState.Added).Select(x => x.Entity).Where(predicate)).ToList();
            }
            // The merged list is not re-capped, so Added entities can take it past
            // MaxQueryDataCount.
            return query;
        }

        /// <summary>
        /// 根据Lambda表达式模型查询对象集合 
        /// 查找包含了指定对象列表。
        /// </summary> 
        /// <param name="exp">查询条件的lambda表达式</param>
        /// <returns>符合条件集合</returns>
        public virtual IQueryable<T> GetQueryableByQuery<T>(Expression<Func<T, bool>> exp, bool isNoTracking = false) where T : class, new()
        {
            // Returns a deferred query with no row cap; nothing runs until the caller enumerates
            // it.
            if (isNoTracking)
                return Context.Set<T>().AsNoTracking().Where(exp);
            return Context.Set<T>().Where(exp);
        }

        /// <summary>
        /// AddAsync only begins tracking the entity as Added.
        /// </summary>
        public virtual async Task InsertAsync<T>(T entity) where T : class, new()
        {
            await Context.Set<T>().AddAsync(entity);
        }

        /// <summary>
        /// Stages every array element as Added; nothing is inserted until the context is saved.
        /// </summary>
        public async Task BatchInsertAsync<T>(T[] entites) where T : class, new()
        {
            await Context.Set<T>().AddRangeAsync(entites);
        }

        /// <summary>
        /// If the entity is already tracked and change detection is on, nothing is done, since EF
        /// detects the edits itself.
        /// </summary>
        public virtual void Update<T>(T entity) where T : class, new()
        {
            //如果没有开启自上而下的跟踪那么一定要先放到 attach 中进行跟踪
            if (!Context.ChangeTracker.AutoDetectChangesEnabled || Context.Entry(entity).State == EntityState.Detached)
            {
                // Attach followed by Modified marks every property as changed, so saving updates
                // all columns.
                Context.Set<T>().Attach(entity);
                Context.Entry(entity).State = EntityState.Modified;
            }
        }

        /// <summary>
        /// Loads all matching rows into memory first, because RemoveRange needs entity instances to
        /// mark as Deleted.
        /// </summary>
        public virtual void BatchDelete<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            var entityes = Context.Set<T>().Where(exp).ToList();
            Context.Set<T>().RemoveRange(entityes);
        }

        public virtual void Delete<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            // Same effect as BatchDelete; the matching rows are read while RemoveRange enumerates
            // them.
            var entityes = Context.Set<T>().Where(exp).AsEnumerable();
            Context.Set<T>().RemoveRange(entityes);
        }

        public virtual void Delete<T>(T entity) where T : class, new()
        {
            // Marks the entity Deleted; the row is removed when the context is saved.
            Context.Set<T>().Remove(entity);
        }

        public virtual async Task DeleteByIdAsync<T>(object keyValue, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Wraps a single key value in a one-element array for the composite-key overload.
            await this.DeleteByIdAsync<T>(new object[] { keyValue }, cancellationToken);
        }

        public virtual async Task DeleteByIdAsync<T>(object[] keyValue, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Key values are converted to the entity's key types so that FindAsync matches them.
            keyValue = ProcessPrimaryKeyTypes<T>(keyValue);//做一些主键类型转换，防止转换出错
            //查找对象
            var entity = await Context.Set<T>().FindAsync(keyValue, cancellationToken);
            // A key that matches no entity is silently ignored.
            if(entity != null)
                Context.Set<T>().Remove(entity);
        }

        /// <summary>
        /// 通过SQL语句直接查询从而返回需要的结果集 
        /// </summary>
        /// <param name="sql">Sql语句</param>
        /// <returns>返回查询之后的结果集</returns>
        public virtual async Task<List<T>> SqlQueryAsync<T>(string sql, object parameter = null, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Using the context's own connection and current transaction lets the SQL see and join
            // that transaction's work.
            var conn = Context.Database.GetDbConnection();
            // With no transaction open, trans is null and Dapper runs the command without one.
            var trans = Context.Database.CurrentTransaction?.GetDbTransaction();
            var execSql = sql;
            //这里为兼容oracle而修改
            if (DatabaseTool.IsOracleDb(conn))
            {
                // On Oracle, @-style parameter markers are rewritten; for example "where id = @id"
                // becomes "where id = :id".
                execSql = NormalizeExecuteSql(sql);
            }
            // Dapper maps each result row onto T by column name.
            return (await conn.QueryAsync<T>(execSql, parameter, commandType: null, transaction: trans, commandTimeout: null)).ToList();
        }

        public virtual async Task SqlExecuteAsync<T>(string sql, object parameter = null, CancellationToken cancellationToken = default) where T : class, new()
        {
            // Uses the same connection and transaction as SqlQueryAsync, so statements take part
            // in the context's open transaction.
            var conn = Context.Database.GetDbConnection();
            var trans = Context.Database.CurrentTransaction?.GetDbTransaction();
            var execSql = sql;
            //这里为兼容oracle而修改
            if (DatabaseTool.IsOracleDb(conn))
            {
                // Same Oracle marker rewrite as SqlQueryAsync before the statement runs.
                execSql = NormalizeExecuteSql(sql);
            }
            await conn.ExecuteAsync(execSql, parameter, commandType: null, transaction: trans, commandTimeout: null);
        }

        /// <summary>
        /// Replaces every '@' in the text with ':'.
        /// </summary>
        private static string NormalizeExecuteSql(string sql)
        {
            // Plain text replacement with no parsing of the SQL.
            return sql.Replace("@", ":");
        }

        /// <summary>
        /// Builds and runs a count on the OraModel type by reflection, because that type is only
        /// known at run time.
        /// </summary>
        private void GetSingleTableQuickCount(SearchParameters searchParameters, string sqlwhere, ViewOraModelAttribute attr)
        {
            // Logs oversized inputs again on this path.
            CheckSearchParameterLength(searchParameters, sqlwhere);
            #region 看一下查询的字段否全是ora
            //1 反射调用Context.Set<T>();
            var contextSetMethod = Context.GetType().GetMethod("Set", Type.EmptyTypes);
            // Calls the parameterless generic Set method on the context for the OraModel type.
            var setofOraModel = contextSetMethod.MakeGenericMethod(attr.OraModel).Invoke(Context, null);

            //2.where
            var whereMethod = typeof(DynamicSearch.QueryableExtensions).GetMethod("Where").MakeGenericMethod(attr.OraModel);
            // Applies the QueryModel conditions through the DynamicSearch Where extension, with an
            // empty string as its third argument.
            setofOraModel = whereMethod.Invoke(null, new object[] { setofOraModel, searchParameters.QueryModel, "" });

            //3.动态查询
            if (!string.IsNullOrEmpty(sqlwhere))
            {
                // Picks the Dynamic LINQ Where overload that takes an IQueryable<T>, the predicate
                // string and an argument array, passing null for the arguments.
                setofOraModel = typeof(DynamicQueryableExtensions)
                    .GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .Single(m => m.Name == "Where" && m.IsGenericMethodDefinition && m.GetParameters().Any(a => a.ParameterType.Name == "IQueryable`1") && m.GetParameters().Count() == 3)
                    .MakeGenericMethod(attr.OraModel)
                    .Invoke(null, new object[] { setofOraModel, sqlwhere, null });

            }

            //4 计数
            MethodInfo countMethodInfo = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static).Single(m => m.Name == "Count" && m.IsGenericMethodDefinition && (m.GetParameters().Length == 1));
            // Binds the one-argument Queryable.Count to OraModel, so the count runs as a database
            // query.
            MethodInfo countMethod = countMethodInfo.MakeGenericMethod(attr.OraModel);
            // The boxed count is parsed through its string form into TotalCount.
            searchParameters.PageInfo.TotalCount = int.Parse(countMethod.Invoke(null, new[] { setofOraModel }).ToString());
            #endregion
        }

        /// <summary>
        /// Static and side-effect free apart from logging, so it can be called before any query is
        /// built.
        /// </summary>
        public static void CheckSearchParameterLength(SearchParameters searchParameters, string sqlwhere)
        {
            //条件超过500列注意避免堆栈溢出
            if (searchParameters?.QueryModel?.Items?.Count > 500)
            {
                // More than 500 conditions is logged with the full serialized parameters.
                LogEx.LogError("警告: SearchParameter 长度大于500,Lamda 表达式可能会堆栈溢出:" + searchParameters.ToJson());
            }
            if (sqlwhere != null && sqlwhere.Length > 1000)
            {
                // Logs only the first 500 characters of a sqlwhere longer than 1000.
                LogEx.LogError("警告: sqlwhere 长度大于1000,Lamda 表达式可能会堆栈溢出:" + sqlwhere.Substring(0, 500));
            }
        }

        /// <summary>
        /// Delegates to DatabaseTool for this repository's context.
        /// </summary>
        public string GetDbPrefix()
        {
            return DatabaseTool.GetDbPrefix(Context);
        }

        /// <summary>
        /// Reduces each condition to its leading field name, rewriting the array in place; a
        /// condition with no match stays unchanged.
        /// </summary>
        private string[] GetPropNameBySqlWhere(string[] sqlWhereCondition)
        {
            for (int i = 0; i < sqlWhereCondition.Length; i++)
            {
                // Lazily takes letters, underscores or '|' up to the first '/', '.', '|', '!',
                // '=', '<' or '>'; "Status=1" matches "Status=", while "Age >= 3" only matches ">"
                // because the space stops the name.
                var match = Regex.Match(sqlWhereCondition[i], "[A-Za-z|_]*?[/.|!|=|<|>]");
                if (match.Success)
                    sqlWhereCondition[i] = match.Value.Remove(match.Value.Length - 1);
            }
            return sqlWhereCondition;
        }
    }
}
