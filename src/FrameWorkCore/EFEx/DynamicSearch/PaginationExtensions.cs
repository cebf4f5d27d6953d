using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    public static class PaginationExtensions
    {
        /// <summary>
        /// Counts (when asked), sorts by the sort text ("Field" or "A, B") in direction dir
        /// ("asc"/"desc"), then skips and takes; a pageSize of 0 or less takes every row.
        /// </summary>
        public static async Task<PaginationResult<T>> PageListAsync<T>(this IQueryable<T> query, int skipCount, int pageSize, string sort, string dir, bool isGetTotalCount = true, CancellationToken cancellationToken = default)
        {
            var count = 0;
            if (isGetTotalCount)
            {
                count = query.Provider is IAsyncQueryProvider ? await query.CountAsync(cancellationToken) : query.Count();
            }
            if (!string.IsNullOrWhiteSpace(sort))
            {
                var desc = string.Equals(dir?.Trim(), "desc", StringComparison.OrdinalIgnoreCase);
                query = query.OrderBy(sort + (desc ? " descending" : ""));
            }
            if (skipCount > 0) query = query.Skip(skipCount);
            if (pageSize > 0) query = query.Take(pageSize);
            return new PaginationResult<T>(query, count);
        }

        /// <summary>
        /// Pages a list in memory by the query model and page info, and sets PageInfo.TotalCount.
        /// </summary>
        public static async Task<List<T>> PagingListDataAsync<T>(this List<T> list, SearchParameters searchParameters, CancellationToken cancellationToken = default)
        {
            var pageInfo = searchParameters.PageInfo ?? new PageInfo();
            var page = await (list ?? new List<T>()).AsQueryable().Where(searchParameters.QueryModel)
                .PageListAsync(pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField, pageInfo.SortDirection, true, cancellationToken);
            pageInfo.TotalCount = page.Count;
            return await page.ToListAsync(cancellationToken);
        }

        /// <summary>
        /// ToListAsync for EF queries, ToList for in-memory ones (which have no async provider).
        /// </summary>
        public static async Task<List<T>> SafeToListAsync<T>(this IQueryable<T> query, CancellationToken cancellationToken = default)
        {
            return query.Provider is IAsyncQueryProvider ? await query.ToListAsync(cancellationToken) : query.ToList();
        }
    }
}
