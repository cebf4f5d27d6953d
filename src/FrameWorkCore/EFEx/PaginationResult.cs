/*
 * Carries one page of query results together with a total count, and turns the page into a list on
 * demand through SafeToListAsync. Each constructor sets only the values it is given; the rest keep
 * their defaults.
 */
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace Allevik.FrameWorkCore.EFEx
{
    public class PaginationResult<T>
    {
        public PaginationResult()
        {
        }
        public PaginationResult(IQueryable<T> query)
        {
            this.Query = query;
        }
        /// <summary>
        /// Query keeps its empty in-memory default here, so a count-only result never holds a null
        /// query.
        /// </summary>
        public PaginationResult(int count)
        {
            this.Count = count;
        }
        public PaginationResult(IQueryable<T> query, int count)
        {
            this.Query = query;
            this.Count = count;
        }
        /// <summary>
        /// 总数量
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// 分页后查询
        /// </summary>
        public IQueryable<T> Query { get;  set; } = new List<T>().AsQueryable();
        /// <summary>
        /// 转List
        /// </summary>
        /// <returns></returns>
        public async Task<List<T>> ToListAsync(CancellationToken cancellationToken = default)
        {
            return await Query.SafeToListAsync(cancellationToken);
        }
    }
}
