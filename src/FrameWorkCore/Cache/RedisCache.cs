/*
 * Provides a two-level cache. The first level is Redis, reached through RedisProxy with the
 * "default" connection and logic names. The second is a static, process-wide MemoryCache that
 * keeps level-2 copies for one minute. Reads go through ReadCacheValue or ReadCacheValueAsync,
 * which check the local copy first unless the caller disables level 2, and which store non-null
 * Redis results locally. Writes go through WriteCacheValue, which sends the value to Redis, or
 * deletes the key or hash field when the value is null, and then may refresh the local copy.
 * DefaultRedis offers static calls that go straight to RedisProxy with a 24-hour default expiry.
 */
using Microsoft.Extensions.Caching.Memory;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Redis;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 集群CFG缓存, CFG监控专用
    /// </summary>
    public class CFGCacheRedis : BaseCache, ICache, IAsyncCache
    {
        /// <summary>
        /// Passed to RedisProxy in place of "default" as the logic name by the lock members,
        /// Increment, Decrement, ContainsAtomicKey and GetAtomicKey.
        /// </summary>
        private const string LOGICNAME_LOCK = "Lock";

        [Obsolete("已过期, 请使用SessionEx.Instance替换")]
        public SessionEx Session
        {
            get { return SessionEx.NewInstanceEachCall; }
        }

        /// <summary>
        /// Level-2 store. It is static, so every CFGCacheRedis instance shares it. Entries are
        /// keyed by GetCacheKey and written with a one-minute absolute expiration, so a change that
        /// another process makes in Redis can take up to a minute to show through level-2 reads
        /// here.
        /// </summary>
        private static readonly MemoryCache localCacheLevel2 = new MemoryCache(new MemoryCacheOptions());
        #region 基础({localCacheLevel2})
        /// <summary>
        /// Asks Redis directly and ignores the level-2 store.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return RedisProxy.ContainsKey("default", "default", key);
        }

        public void FlushAll()
        {
        }

        public T Get<T>(string key)
        {
            return Get<T>(key, false);
        }
        /// <summary>
        /// With level 2 enabled, the local copy is keyed "CacheLevel2_" + key; for example, key
        /// "cfg" uses "CacheLevel2_cfg".
        /// </summary>
        public T Get<T>(string key, bool disableCacheLevel2)
        {
            return ReadCacheValue(disableCacheLevel2, () =>
            {
                return RedisProxy.Get<T>("default", "default", key);
            }, key);
        }
        /// <summary>
        /// 异步读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="disableCacheLevel2"></param>
        /// <returns></returns>
        public Task<T> GetAsync<T>(string key, bool disableCacheLevel2)
        {
            return ReadCacheValueAsync(disableCacheLevel2, () =>
            {
                return RedisProxy.GetAsync<T>("default", "default", key);
            }, key);
        }
        /// <summary>
        /// 异步读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="field"></param>
        /// <param name="disableCacheLevel2"></param>
        /// <returns></returns>
        public Task<T> GetHashAsync<T>(string key, string field, bool disableCacheLevel2)
        {
            return ReadCacheValueAsync(disableCacheLevel2, () =>
            {
                return RedisProxy.GetHashAsync<T>("default", "default", key, field);
            }, key, field);
        }

        public long GetHashSize(string key)
       => GetHashSize(key, false);
        /// <summary>
        /// The hash size is cached locally under key + "_Hash_Size". For example, "orders" becomes
        /// "CacheLevel2_orders_Hash_Size", which keeps it apart from the whole-hash copy that
        /// GetHash("orders") keeps under "CacheLevel2_orders".
        /// </summary>
        public long GetHashSize(string key, bool disableCacheLevel2)
        {
            return ReadCacheValue(disableCacheLevel2, () =>
            {
                return RedisProxy.GetHashSize("default", "default", key);
            }, $"{key}_Hash_Size");
        }
        public T GetHash<T>(string key, string filed)
        {
            return GetHash<T>(key, filed, false);
        }

        public Dictionary<string, T> GetHash<T>(string key)
        {
            return GetHash<T>(key, false);
        }


        /// <summary>
        /// The multi-field read skips level 2, so every call goes to Redis.
        /// </summary>
        public Dictionary<string, T> GetHash<T>(string key, string[] fileds)
        {
            return RedisProxy.GetHash<T>("default", "default", key, fileds);
        }

        /// <summary>
        /// Cached locally per field, with key and field joined by "_"; for example, ("orders", "7")
        /// uses "CacheLevel2_orders_7".
        /// </summary>
        public T GetHash<T>(string key, string filed, bool disableCacheLevel2)
        {
            return ReadCacheValue(disableCacheLevel2, () =>
            {
                return RedisProxy.GetHash<T>("default", "default", key, filed);
            }, key, filed);
        }

        public Dictionary<string, T> GetHash<T>(string key, bool disableCacheLevel2)
        {
            return ReadCacheValue(disableCacheLevel2, () =>
            {
                return RedisProxy.GetHashAll<T>("default", "default", key);
            }, key);
        }



        public bool SetHash<T>(string key, string filed, T value)
        {
            return SetHash<T>(key, filed, value, CacheManager.DefaultTimeSpan);
        }

        public bool SetHash<T>(string key, string filed, T value, DateTime expiry)
        {
            // Turns the absolute expiry into a span from now, so an expiry 30 minutes ahead
            // becomes roughly a 30-minute TimeSpan. A past DateTime yields a negative span, which
            // is passed on unchanged.
            return SetHash<T>(key, filed, value, expiry - DateTime.Now);
        }

        /// <summary>
        /// A null value deletes the field instead of storing it. When Redis reports success, the
        /// per-field level-2 copy is replaced as well.
        /// </summary>
        public bool SetHash<T>(string key, string filed, T value, TimeSpan expiry)
        {
            return WriteCacheValue(true, value, () =>
            {
                return RedisProxy.SetHash<T>("default", "default", key, filed, value, expiry);
            }, key, filed);
        }

        public bool SetHash<T>(string key, IDictionary<string, T> value)
        {
            return SetHash<T>(key, value, CacheManager.DefaultTimeSpan);
        }

        public bool SetHash<T>(string key, IDictionary<string, T> value, DateTime expiry)
        {
            return SetHash<T>(key, value, expiry - DateTime.Now);
        }


        /// <summary>
        /// writeLocalCache is false here. Existing level-2 entries for this hash, such as the
        /// whole-hash copy under "CacheLevel2_" + key, are neither updated nor dropped, so they can
        /// serve the previous contents until their one-minute expiry.
        /// </summary>
        public bool SetHash<T>(string key, IDictionary<string, T> value, TimeSpan expiry)
        {
            return WriteCacheValue(false, value, () =>
            {
                return RedisProxy.SetHash<T>("default", "default", key, value, expiry);
            }, key);
        }

        public bool RemoveHashKey(string key, string filed)
        {
            // A null value with two keys sends WriteCacheValue down its RemoveHashKey branch; no
            // write factory is needed for that.
            return WriteCacheValue<string>(true, null, null, key, filed);
        }
        public bool ContainsHashKey(string key, string filed)
        {
            // Goes to Redis directly rather than to level 2.
            return RedisProxy.ContainsKey("default", "default", key, filed);
        }

        public long GetKeyExpire(string key)
        {
            return RedisProxy.GetKeyExpire("default", "default", key);
        }

        public bool SetKeyExpire(string key, TimeSpan expiry)
        {
            return RedisProxy.SetKeyExpire("default", "default", key, expiry);
        }

        /// <summary>
        /// Joins the parts with "_" after the "CacheLevel2_" prefix: ("a") gives "CacheLevel2_a",
        /// and ("a", "b") gives "CacheLevel2_a_b".
        /// </summary>
        private string GetCacheKey(params string[] keys)
        {
            return "CacheLevel2_" + string.Join("_", keys);
        }

        /// <summary>
        /// With level 2 disabled, this awaits Redis and returns without touching the local store.
        /// On a local hit, it returns QtCopy of the stored value. On a miss, it awaits the factory
        /// and stores QtCopy of a non-null result for one minute.
        /// </summary>
        private async Task<T> ReadCacheValueAsync<T>(bool disableCacheLevel2, Func<Task<T>> readFactory, params string[] keys)
        {
            if (disableCacheLevel2)
                return await readFactory().ConfigureAwait(false);
            var mCacheKey = GetCacheKey(keys);
            if (localCacheLevel2.TryGetValue(mCacheKey, out T cache_value))
                return cache_value.QtCopy();
            cache_value = await readFactory().ConfigureAwait(false);
            if (cache_value != null)
                localCacheLevel2.Set(mCacheKey, cache_value.QtCopy(), DateTimeOffset.Now.AddMinutes(1));
            return cache_value;
        }


        /// <summary>
        /// 读并写入本地缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="disableCacheLevel2"></param>
        /// <param name="readFactory"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        private T ReadCacheValue<T>(bool disableCacheLevel2, Func<T> readFactory, params string[] keys)
        {
            var mCacheKey = GetCacheKey(keys);
            if (disableCacheLevel2)
                return readFactory();
            // TryGetValue fails for a missing or expired entry, and the read then falls through to
            // Redis.
            if (localCacheLevel2.TryGetValue(mCacheKey, out T cache_value))
                return cache_value.QtCopy();
            cache_value = readFactory();
            // Null results are not stored, so misses keep reaching Redis. For a value-type T the
            // check is always true, so default values such as 0 are cached as well.
            if (cache_value != null)
                localCacheLevel2.Set(mCacheKey, cache_value.QtCopy(), DateTimeOffset.Now.AddMinutes(1));
            return cache_value;
        }

        /// <summary>
        /// 写远程并清理缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="writeLocalCache"></param>
        /// <param name="value"></param>
        /// <param name="writeFactory"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        private bool WriteCacheValue<T>(bool writeLocalCache, T value, Func<bool> writeFactory, params string[] keys)
        {
            // The local key is built from all the keys, so it matches the entry ReadCacheValue
            // uses for the same key or key/field pair.
            var mCacheKey = GetCacheKey(keys);
            var cacheObj = (object)value;
            bool result = false;
            // A null value means delete, and writeFactory is not called; Remove and RemoveHashKey
            // pass null for it. The number of keys picks the target: two keys remove one hash
            // field, and one key removes the whole key.
            if (value != null)
                result = writeFactory();
            else
            {
                cacheObj = null;
                if (keys.Length == 2)
                    result = RedisProxy.RemoveHashKey("default", "default", keys[0], keys[1]);
                else
                    result = RedisProxy.RemoveKey("default", "default", keys[0]);
            }
            // The local store is touched only after Redis reports success. For a deletion,
            // cacheObj is null, so the local entry written comes from null rather than from the
            // old value.
            if (result)
            {
                if (writeLocalCache)
                    localCacheLevel2.Set(mCacheKey, cacheObj.QtCopy(), DateTimeOffset.Now.AddMinutes(1));
            }
            return result;
        }
        #endregion


        public string[] GetAllKeys()
        {
            throw new NotImplementedException();
        }

        public bool Remove(string key)
        {
            // A null value sends WriteCacheValue to RedisProxy.RemoveKey.
            return WriteCacheValue<string>(true, null, null, key);
        }

        public bool Add<T>(string key, T value)
        {
            // Uses CacheManager.DefaultTimeSpan as the expiry. Passing null as the value deletes
            // the key instead of storing it, and each successful write refreshes the level-2 copy.
            return Add(key, value, CacheManager.DefaultTimeSpan);
        }
        public bool Add<T>(string key, T value, DateTime date)
        {
            return Add(key, value, date - DateTime.Now);
        }
        /// <summary>
        /// Every Add and Set overload ends here, so they share one storage path. Whether an
        /// existing key is overwritten depends on RedisProxy.Set.
        /// </summary>
        private bool Add<T>(string key, T value, TimeSpan timeSpan)
        {
            return WriteCacheValue(true, value, () =>
            {
                return RedisProxy.Set("default", "default", key, value, timeSpan);
            }, key);
        }

        public bool Set<T>(string key, T value)
        {
            return Add(key, value);
        }

        public bool Set<T>(string key, T value, string depencyKey)
        {
            // depencyKey is not used, so this call is the same as Set(key, value).
            return Add(key, value);
        }



        public bool Set<T>(string key, T value, DateTime expiry)
        {
            return Add(key, value, expiry);
        }

        public bool LockTake(string key, string value, TimeSpan? expiry = null)
        {
            // Without an expiry, the lock is held for one minute.
            expiry = expiry.HasValue ? expiry.Value : new TimeSpan(0, 1, 0);
            return RedisProxy.LockTake("default", LOGICNAME_LOCK, key, value, expiry.Value);
        }

        public bool LockExpire(string key, TimeSpan expiry)
        {
            return RedisProxy.LockExpire("default", LOGICNAME_LOCK, key, expiry);
        }
        public string LockQuery(string key, string value)
        {
            // Only the key reaches RedisProxy; the value parameter is not passed on.
            return RedisProxy.LockQuery("default", LOGICNAME_LOCK, key);
        }
        public bool LockRelease(string key, string value)
        {
            return RedisProxy.LockRelease("default", LOGICNAME_LOCK, key, value);
        }

        public long Increment(string key, TimeSpan? expiry = null)
        {
            // Defaults to five minutes and uses the Lock logic name, so ContainsAtomicKey and
            // GetAtomicKey are the matching reads. IncrementNumber counts under "default" instead.
            expiry = expiry.HasValue ? expiry.Value : new TimeSpan(0, 5, 0);
            return RedisProxy.Increment("default", LOGICNAME_LOCK, key, expiry.Value, 1);//原子自增key,返回自增后的值
        }

        public long Decrement(string key, TimeSpan? expiry = null)
        {
            expiry = expiry.HasValue ? expiry.Value : new TimeSpan(0, 5, 0);
            return RedisProxy.Decrement("default", LOGICNAME_LOCK, key, expiry.Value);//原子自减key,返回自减后的值
        }

        public bool ContainsAtomicKey(string key)
        {
            return RedisProxy.ContainsKey("default", LOGICNAME_LOCK, key);
        }

        public long GetAtomicKey(string key)
        {
            // Reads through RedisProxy.Get<long> under the Lock logic name and skips level 2.
            return RedisProxy.Get<long>("default", LOGICNAME_LOCK, key);

        }

        public bool BatchSet<T>(List<KeyValuePair<string, T>> keys)
        {
            // Tries one batch write first. An exception is logged to a local file and treated like
            // a false result.
            var result = false;
            try
            {
                result = RedisProxy.BatchSet<T>("default", "default", keys);

            }
            catch (Exception ex)
            {

                LogEx.LogLocalFile("批量写入Key异常", ex);
                result = false;
            }
            // On failure, each pair is written with Set, using now plus CacheManager.LongTimeSpan
            // as the expiry. The result is true only if every single Set succeeds: with three
            // pairs whose second write fails, the third is still written but false is returned. A
            // null or empty list after a failed batch returns true.
            if (!result)
            {
                result = true;
                if (keys?.Count() > 0)
                {
                    foreach (var key in keys)
                    {
                        if (!Set(key.Key, key.Value, DateTime.Now.Add(CacheManager.LongTimeSpan)))
                        {
                            if (result)
                                result = false;
                        }
                    }
                }
            }
            return result;
        }

        public long IncrementNumber(string key, TimeSpan? expiry = null,long value=1)
        {
            // Works like Increment, but under the "default" logic name and with a step chosen by
            // the caller. The step defaults to 1 and the expiry to five minutes.
            expiry = expiry.HasValue ? expiry.Value : new TimeSpan(0, 5, 0);
            return RedisProxy.Increment("default", "default", key, expiry.Value, value);//原子自增key,返回自增后的值
        }

        public bool SetNX(string key, string value, TimeSpan? expiry = null)
        {
            // The expiry defaults to five minutes when none is given.
            expiry = expiry.HasValue ? expiry.Value : new TimeSpan(0, 5, 0);
            return RedisProxy.SetNX("default", "default", key, value, expiry.Value);
        }



    }
    /// <summary>
    /// Static shortcuts straight to RedisProxy with the "default" names. Nothing here passes
    /// through the level-2 store, so these writes leave any CFGCacheRedis local copies unchanged
    /// until those copies expire.
    /// </summary>
    public static class DefaultRedis
    {
        public static bool Set(string key, string value, TimeSpan? expiry = null)
        {
            // A missing expiry means 24 hours, the same default used by every write in this class.
            var timeOut = !expiry.HasValue ? new TimeSpan(24, 0, 0) : expiry.Value;
            return RedisProxy.Set<string>("default", "default", key, value, timeOut);
        }
        public static bool Set<T>(string key, T value, TimeSpan? expiry = null)
        {
            var timeOut = !expiry.HasValue ? new TimeSpan(24, 0, 0) : expiry.Value;
            return RedisProxy.Set<T>("default", "default", key, value, timeOut);
        }
        /// <summary>
        /// The bool that RedisProxy.SetHash returns is discarded here and in the overload below, so
        /// a failed hash write is not reported to the caller.
        /// </summary>
        public static void SetHash<T>(string key, KeyValuePair<string, T> value, TimeSpan? expiry = null)
        {
            var timeOut = !expiry.HasValue ? new TimeSpan(24, 0, 0) : expiry.Value;
            RedisProxy.SetHash<T>("default", "default", key, value.Key, value.Value, timeOut);
        }
        public static void SetHash<T>(string key, IDictionary<string, T> values, TimeSpan? expiry = null)
        {
            var timeOut = !expiry.HasValue ? new TimeSpan(24, 0, 0) : expiry.Value;
            RedisProxy.SetHash<T>("default", "default", key, values, timeOut);
        }
        public static string Get(string key)
        {
            return RedisProxy.Get("default", "default", key);
        }
        public static T Get<T>(string key)
        {
            return RedisProxy.Get<T>("default", "default", key);
        }
        public static T GetHash<T>(string key, string filed)
        {
            return RedisProxy.GetHash<T>("default", "default", key, filed);
        }
        public static Dictionary<string, T> GetHashAll<T>(string key)
        {
            return RedisProxy.GetHashAll<T>("default", "default", key);
        }
        public static bool RemoveKey(string key)
        {
            return RedisProxy.RemoveKey("default", "default", key);
        }
        public static bool RemoveHashKey(string key, string filed)
        {
            return RedisProxy.RemoveHashKey("default", "default", key, filed);
        }
        public static bool ContainsKey(string key)
        {
            return RedisProxy.ContainsKey("default", "default", key);
        }
        public static void HashIncrement(string key, string filed, long value)
        {
            RedisProxy.HashIncrement("default", "default", key, filed, value);
        }
        public static void HashDecrement(string key, string filed, long value)
        {
            RedisProxy.HashDecrement("default", "default", key, filed, value);
        }
        public static void StringIncrement(string key, long value)
        {
            RedisProxy.StringIncrement("default", "default", key, value);
        }
        public static void StringDecrement(string key, long value)
        {
            RedisProxy.StringDecrement("default", "default", key, value);
        }
    }
}
