/*
 * Thin static wrappers that forward paging calls to PaginationExtensions and return its results
 * unchanged. The synchronous methods block on the async versions with GetAwaiter().GetResult(), so
 * the calling thread waits for the whole query, including the optional total count, and no
 * cancellation token can be passed on that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Reflection;
using System.Threading.Tasks;
using System.Threading;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.Extensions.Logging;
using static Allevik.Framework.AllevikContexts;

namespace Allevik.FrameWorkCore.EFEx
{
    [Obsolete("请使用PaginationExtensions中基于IQueryable的相关扩展方法替换")]
    public class Pagination<T>
    {
        [Obsolete("请使用同参数类型的异步方法")]
        public static IQueryable<T> PageList(IQueryable<T> query, int skipCount, int pageSize, string sort, string dir, out int count, bool isGetTotalCount = true)
        {
            // The page and the count come from one PaginationResult, so the out parameter and the
            // returned query always describe the same call.
            PaginationResult<T> paginationResult = PaginationExtensions.PageListAsync(query, skipCount, pageSize, sort, dir, isGetTotalCount).GetAwaiter().GetResult();
            count = paginationResult.Count;
            return paginationResult.Query;
        }

        [Obsolete("请使用PaginationExtensions.PageListAsync扩展方法替换")]
        public static async Task<PaginationResult<T>> PageListAsync(IQueryable<T> query, int skipCount, int pageSize, string sort, string dir, bool isGetTotalCount = true, CancellationToken cancellationToken = default)
        {
            return await PaginationExtensions.PageListAsync(query, skipCount, pageSize, sort, dir, isGetTotalCount, cancellationToken);
        }

        [Obsolete("请使用同参数类型的异步方法")]
        public static List<T0> PagingListData<T0>(SearchParameters searchParameters, List<T0> list) where T0 : class
        {
            // Argument order differs from the extension: the extension takes the list first, this
            // method takes the search parameters first.
            return PaginationExtensions.PagingListDataAsync(list, searchParameters).GetAwaiter().GetResult();
        }

        [Obsolete("请使用PaginationExtensions.PagingListDataAsync扩展方法替换")]
        public static async Task<List<T0>> PagingListDataAsync<T0>(SearchParameters seachParameters, List<T0> list, CancellationToken cancellationToken = default) where T0 : class
        {
            return await PaginationExtensions.PagingListDataAsync(list, seachParameters, cancellationToken);
        }
    }
}
