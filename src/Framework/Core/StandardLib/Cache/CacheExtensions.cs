/*
 * Read-through helpers for MemoryCache and ICache. On a miss they call the factory and store its
 * result with an absolute expiry of expiryMinutes from now. If the factory is null, a miss returns
 * the default and writes nothing.
 */
using Microsoft.Extensions.Caching.Memory;
using Allevik.FrameWorkCore.Cache.Interface;
using System;

namespace Allevik.Framework.Core.StandardLib.Cache
{
    /// <summary>
    /// 缓存扩展方法
    /// </summary>
    public static class CacheExtensions
    {
        /// <summary>
        /// 获取缓存值，如果没有缓存就拿取制定方法获取缓存值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryCache"></param>
        /// <param name="key"></param>
        /// <param name="expiryMinutes"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static T GetOrSetValue<T>(this MemoryCache memoryCache, string key, double expiryMinutes, Func<T> func) where T : class, new()
        {
            object entity = null;
            T result = default(T);
            if (memoryCache.TryGetValue(key, out entity))
            {
                // The as cast gives null when the stored object is not a T, so such a key reads as
                // null and func is not called.
                result = entity as T;
            }
            else
            {
                if (func != null)
                {
                    result = func();
                    // The expiry is absolute: with expiryMinutes 5, the entry is dropped five
                    // minutes after this call, however often it is read.
                    memoryCache.Set<T>(key, result, DateTime.Now.AddMinutes(expiryMinutes));
                }
            }
            return result;
        }

        /// <summary>
        /// 获取缓存值，如果没有缓存就拿取制定方法获取缓存值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cache"></param>
        /// <param name="key"></param>
        /// <param name="expiryMinutes"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        public static T GetOrSetValue<T>(this ICache cache, string key, double expiryMinutes, Func<T> func)
        {
            T result = default(T);
            T entity = cache.Get<T>(key);
            // For a value-type T this comparison is always true, so a default such as 0 is
            // returned and func is never called.
            if(entity != null)
                return entity;
            else
            {
                if (func != null)
                {
                    // The end time is fixed before func runs, so a slow factory shortens how long
                    // its result stays cached.
                    DateTime endTime = DateTime.Now.AddMinutes(expiryMinutes);
                    result = func();
                    cache.Set(key, result, endTime);
                }
            }
            return result;
        }
    }
}
