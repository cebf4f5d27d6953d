/*
 * Keeps cache entries in one in-process MemoryCache held in a static field, so every LocalCacheEx
 * instance reads and writes the same store. Reads go straight to that store. Writes either have
 * DateTimeOffset.MaxValue as their expiration or expire at a caller-given time converted to UTC.
 * Add and Set take the same path: both replace any existing entry, and both turn any thrown
 * exception into a false result instead of rethrowing.
 */
using Microsoft.Extensions.Caching.Memory;
using Allevik.FrameWorkCore.Cache.Interface;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 本地缓存
    /// </summary>
    public class LocalCacheEx : BaseCache, ICache
    {
        // Microsoft缓存模块
        static readonly MemoryCache Cache = new MemoryCache(new MemoryCacheOptions());
        static bool _initFlag = false;
        public LocalCacheEx()
        {
            Init();
        }
        void Init()
        {
            if (!_initFlag)
            {
                _initFlag = true;
            }
        }

        /// <summary>
        /// disableCacheLevel2 is not consulted, because this class has only the one in-process
        /// level, so both Get overloads read the same entry. A missing key, or an entry whose
        /// expiration has passed, yields default(T).
        /// </summary>
        public T Get<T>(string key, bool disableCacheLevel2)
        {
            return Cache.Get<T>(key);
        }
        public T Get<T>(string key)
        {
            return Get<T>(key, false);
        }

        /// <summary>
        /// Presence is judged by a non-null stored value, so a key stored with a null value reports
        /// false, just like an absent key.
        /// </summary>
        public bool ContainsKey(string key)
        {
            return Cache.Get(key) != null;
        }

        /// <summary>
        /// An existing key is overwritten here, because MemoryCache.Set replaces entries. Any
        /// exception is swallowed and reported as false.
        /// </summary>
        public bool Add<T>(string key, T value)
        {
            try
            {
                //属性key ,value这个缓存是强引用的，如果不设置过期时间意味着永久存在，除非你将它移除。
                Cache.Set(key, value, DateTimeOffset.MaxValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// date passes through ToUniversalTime, so a DateTime of Local or Unspecified kind is read
        /// as local time and shifted to UTC before it becomes the absolute expiration. With local
        /// time at UTC+8, 18:00 local becomes 10:00 UTC, which is the same instant.
        /// </summary>
        public bool Add<T>(string key, T value, DateTime date)
        {
            try
            {
                //存储对象  
                Cache.Set(key, value, date.ToUniversalTime());
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same storage path as the two-argument Add: the entry gets DateTimeOffset.MaxValue as its
        /// expiration, an existing key is overwritten, and any exception gives false.
        /// </summary>
        public bool Set<T>(string key, T value)
        {
            try
            {            
                Cache.Set(key, value, DateTimeOffset.MaxValue);
                return true;
            }
            catch
            {
                return false;
            }

        }


        /// <summary>
        /// expiry gets the same UTC conversion as in the dated Add overload, and any exception
        /// gives false.
        /// </summary>
        public bool Set<T>(string key, T value, DateTime expiry)
        {
            try
            {
                Cache.Set(key, value, expiry.ToUniversalTime());
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Set<T>(string key, T value, string depencyKey)
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Reports true whether or not the key was present, because MemoryCache.Remove returns no
        /// result.
        /// </summary>
        public bool Remove(string key)
        {
            Cache.Remove(key);
            return true;
        }

        public void FlushAll()
        {
            throw new NotImplementedException();
        }

        public string[] GetAllKeys()
        {
            throw new NotImplementedException();
        }

        public bool LockTake(string key, string value, TimeSpan? expiry = null)
        {
            throw new NotImplementedException();
        }

        public string LockQuery(string key, string value)
        {
            throw new NotImplementedException();
        }

        public bool LockRelease(string key, string value)
        {
            throw new NotImplementedException();
        }

        public bool LockExpire(string key, TimeSpan expiry)
        {
            throw new NotImplementedException();
        }

        public long Increment(string key, TimeSpan? expiry = null)
        {
            throw new NotImplementedException();
        }

        public long Decrement(string key, TimeSpan? expiry = null)
        {
            throw new NotImplementedException();
        }

        public bool ContainsAtomicKey(string key)
        {
            throw new NotImplementedException();
        }

        public long GetAtomicKey(string key)
        {
            throw new NotImplementedException();
        }

        public bool BatchSet<T>(List<KeyValuePair<string, T>> keys)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, T> GetHash<T>(string key)
        {
            throw new NotImplementedException();
        }

        public T GetHash<T>(string key, string filed)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, T> GetHash<T>(string key, string[] fileds)
        {
            throw new NotImplementedException();
        }

        public bool SetHash<T>(string key, string filed, T value)
        {
            throw new NotImplementedException();
        }

        public bool SetHash<T>(string key, string filed, T value, DateTime expiry)
        {
            throw new NotImplementedException();
        }

        public bool SetHash<T>(string key, IDictionary<string, T> value)
        {
            throw new NotImplementedException();
        }

        public bool SetHash<T>(string key, IDictionary<string, T> value, DateTime expiry)
        {
            throw new NotImplementedException();
        }

        public bool RemoveHashKey(string key, string filed)
        {
            throw new NotImplementedException();
        }

        public bool ContainsHashKey(string key, string filed)
        {
            throw new NotImplementedException();
        }

        public long GetKeyExpire(string key)
        {
            throw new NotImplementedException();
        }

        public long GetHashSize(string key)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, T> GetHash<T>(string key, bool disableCacheLevel2)
        {
            throw new NotImplementedException();
        }

        public T GetHash<T>(string key, string filed, bool disableCacheLevel2)
        {
            throw new NotImplementedException();
        }

        public bool SetKeyExpire(string key, TimeSpan expiry)
        {
            throw new NotImplementedException();
        }

        public bool SetNX(string key, string value, TimeSpan? expiry = null)
        {
            throw new NotImplementedException();
        }

        public long IncrementNumber(string key, TimeSpan? expiry = default(TimeSpan?), long value = 1L)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This is an explicit interface implementation, so Session can be reached only through an
        /// ICache reference, not through a LocalCacheEx variable.
        /// </summary>
        SessionEx ICache.Session
        {
            get { return SessionEx.NewInstanceEachCall; }
        }
    }
}
