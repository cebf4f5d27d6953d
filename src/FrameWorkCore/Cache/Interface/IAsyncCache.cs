/*
 * Async cache reads by key, or by key and hash field, each with a disableCacheLevel2 flag.
 */
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.Cache.Interface
{
    public interface IAsyncCache
    {
        Task<T> GetAsync<T>(string key, bool disableCacheLevel2);
        Task<T> GetHashAsync<T>(string key, string field, bool disableCacheLevel2);
    }
}
