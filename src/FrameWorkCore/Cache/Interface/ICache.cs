using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Cache.Interface
{
    /// <summary>
    /// Session is marked Obsolete with the error flag, so any reference to it fails to compile, yet
    /// implementations must still provide it. Set, Add and SetHash take their expiry as an absolute
    /// DateTime. LockTake, LockExpire, Increment, Decrement, SetNX, IncrementNumber and
    /// SetKeyExpire take a relative TimeSpan. CacheExtensions.GetOrSetValue treats a null result
    /// from Get(key) as a miss and calls Set with an absolute end time. Default values of optional
    /// parameters, such as a null expiry or a step of 1, are compiled into each caller.
    /// </summary>
    public interface ICache
    {
        /// <summary>
        /// 会话
        /// </summary>
        [Obsolete("已过期, 请使用SessionEx.Instance替换", true)]
        SessionEx Session { get; }

        /// <summary>
        /// 通过key获取存储内容
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        T Get<T>(string key, bool disableCacheLevel2);

        /// <summary>
        /// 通过key获取存储内容
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        T Get<T>(string key);

        /// <summary>
        /// 缓存是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsKey(string key);

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Add<T>(string key, T value);

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        bool Add<T>(string key, T value, DateTime date);

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Set<T>(string key, T value);

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool Set<T>(string key, T value, DateTime expiry);

        /// <summary>
        /// 批量添加缓存
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        bool BatchSet<T>(List<KeyValuePair<string, T>> keys);

        /// <summary>
        /// 依赖关系缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="depencyKey"></param>
        /// <returns></returns>
        bool Set<T>(string key, T value, string depencyKey);

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool Remove(string key);

        /// <summary>
        /// 清除缓存
        /// </summary>
        void FlushAll();

        /// <summary>
        /// 遍历指定服务器上的所有key
        /// Notice：只适用于1.6.0及以上版本的redis服务
        /// </summary>
        /// <returns></returns>
        string[] GetAllKeys();

        /// <summary>
        /// 获取分布式锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool LockTake(string key, string value, TimeSpan? expiry = null);

        /// <summary>
        /// 返回锁持有者
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string LockQuery(string key, string value);

        /// <summary>
        /// 释放锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool LockRelease(string key, string value);

        /// <summary>
        /// 设置锁过期时间
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool LockExpire(string key, TimeSpan expiry);

        /// <summary>
        /// 自增Key值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        long Increment(string key, TimeSpan? expiry = null);

        /// <summary>
        /// 自减值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        long Decrement(string key, TimeSpan? expiry = null);

        /// <summary>
        /// 判断某个原子key是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsAtomicKey(string key);

        /// <summary>
        /// 获取原子key的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        long GetAtomicKey(string key);

        /// <summary>
        /// 获取指定key的Hash缓存所有键值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        Dictionary<string, T> GetHash<T>(string key);

        /// <summary>
        /// 获取指定key的Hash缓存所有键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="disableCacheLevel2"></param>
        /// <returns></returns>
        Dictionary<string, T> GetHash<T>(string key, bool disableCacheLevel2);

        /// <summary>
        /// 返回指定key的hash表field指定的value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <returns></returns>
        T GetHash<T>(string key, string filed);

        /// <summary>
        /// 返回指定key的hash表由fileds指定的value, Dictionary返回结果中的value等于 Nil 类型的为Redis服务端cache中其key不存在对应的字段
        /// </summary>
        /// <param name="key"></param>
        /// <param name="fileds"></param>
        /// <returns></returns>
        Dictionary<string, T> GetHash<T>(string key, string[] fileds);

        /// <summary>
        /// 返回指定key的hash表field指定的value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <param name="disableCacheLevel2"></param>
        /// <returns></returns>
        T GetHash<T>(string key, string filed, bool disableCacheLevel2);

        /// <summary>
        /// 返回指定key的hash表所含的域数量
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        long GetHashSize(string key);

        /// <summary>
        /// 向指定key的Hash缓存存入键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool SetHash<T>(string key, string filed, T value);

        /// <summary>
        /// 向指定key的Hash缓存存入键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <param name="value"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool SetHash<T>(string key, string filed, T value, DateTime expiry);

        /// <summary>
        /// 向指定key的Hash缓存存入一堆键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool SetHash<T>(string key, IDictionary<string, T> value);

        /// <summary>
        /// 向指定key的Hash缓存存入一堆键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool SetHash<T>(string key, IDictionary<string, T> value, DateTime expiry);

        /// <summary>
        /// 移除指定key的Hash缓存的指定键值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <returns></returns>
        bool RemoveHashKey(string key, string filed);
        /// <summary>
        /// 判断某Key是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        bool ContainsHashKey(string key,string filed);

        /// <summary>
        /// 获取某个Key的有效期
        /// </summary>
        /// <param name="key"></param>
        /// <returns>Key不存在时，返回-2，Key存在且没有设置有效期返回-1，其他都为有效时间的秒数</returns>
        long GetKeyExpire(string key);
        /// <summary>
        /// 为某个Key赋值一个有效期
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        bool SetKeyExpire(string key, TimeSpan expiry);

        /// <summary>
        /// 设置一个String值的Key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool SetNX(string key, string value, TimeSpan? expiry = null);

        /// <summary>
        /// 累计值自增
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <param name="value"></param>
        /// <returns></returns>

        long IncrementNumber(string key, TimeSpan? expiry = null, long value = 1);
    }
}
