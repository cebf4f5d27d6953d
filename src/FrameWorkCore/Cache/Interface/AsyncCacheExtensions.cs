/*
 * Adds async Get and GetHash to any ICache. A cache that also implements IAsyncCache has the call
 * forwarded to its own async methods. Any other cache runs the synchronous call and has its result
 * wrapped in a completed task.
 */
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore.Cache.Interface
{
    /// <summary>
    /// 异步缓存操作
    /// </summary>
    public static class AsyncCacheExtensions
    {
        /// <summary>
        /// 异步获取数据。
        /// </summary>
        /// <returns></returns>
        public static Task<T> GetAsync<T>(this ICache cache, string key, bool disableCacheLevel2)
        {
            if (cache is IAsyncCache asyncCache)
                return asyncCache.GetAsync<T>(key, disableCacheLevel2);
            // Runs synchronously on the calling thread, so the returned task is already complete.
            return Task.FromResult(cache.Get<T>(key, disableCacheLevel2));
        }

        /// <summary>
        /// 异步获取数据。
        /// </summary>
        /// <returns></returns>
        public static Task<T> GetHashAsync<T>(this ICache cache, string key, string field, bool disableCacheLevel2)
        {
            if (cache is IAsyncCache asyncCache)
                return asyncCache.GetHashAsync<T>(key, field, disableCacheLevel2);
            return Task.FromResult(cache.GetHash<T>(key, field, disableCacheLevel2));
        }
    }
}
