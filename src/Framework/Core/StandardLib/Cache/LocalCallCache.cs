/*
 * Caches function return values in process memory, keyed by the caller's tenant and user, a cache
 * name and a hash of the key arguments. GetOrAdd builds a group key from the user context and
 * cache name. It then builds an entry key by appending an MD5 hex digest of the serialized
 * arguments. On a miss it runs the factory and stores the result with an absolute expiry plus a
 * change token shared by the whole group. Remove(cacheName, keyArgs) evicts one entry, while
 * Remove(cacheName) cancels the group's token so all entries stored with it expire together.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common;

namespace Allevik.Framework.Core.StandardLib.Cache
{
	/// <summary> 进程内函数返回值缓存。</summary>
	/// <remarks>
	/// 相同租户和用户在缓存有效期内重复发起同一缓存分组下的调用时，直接返回上次函数执行结果，避免相同调用被执行多次。
	/// 调用 Remove(cacheName) 会使当前租户/用户上下文 和 cacheName 所组成的缓存分组失效，使该用户下同一缓存分组的后续调用会重新执行函数。
	/// 缓存的内容是函数返回值。 若传入的args（或args属性中包含的值）或funcresult（或funcResult属性中包含的值）发生更，则有可能出现读脏数据的情况。
	/// 本缓存只使用写操作时间，每次更新加新记录时刷新时间，而不是更新每次读取的时间。 例如：当前缓存时间为 10分钟，10分钟内不断读取，不刷新时间， 是10分钟后过期。
	/// </remarks>
	public static class LocalCallCache
	{
		/// <summary>
		/// Five minutes; used when GetOrAdd is given no timeout.
		/// </summary>
		public const int DefaultTimeOutSeconds = 300;

		private static readonly MemoryCache Cache = new MemoryCache(new MemoryCacheOptions());
		/// <summary>
		/// Holds one token source per group key; each stored entry is bound to its group's token,
		/// so cancelling that token expires the whole group at once.
		/// </summary>
		private static readonly ConcurrentDictionary<string, CancellationTokenSource> GroupTokens = new ConcurrentDictionary<string, CancellationTokenSource>();


		/// <summary> 获取缓存值；缓存不存在时执行 factory 并写入缓存。</summary>
		/// <param name="cacheName"></param>
		/// <param name="keyArgs"></param>
		/// <param name="factory"></param>
		/// <param name="timeOutSeconds"></param>
		/// <param name="cacheEmpty">为false时不缓存空集合返回值；null 始终不缓存。</param>
		/// <param name="clone">读写缓存时是否深拷贝返回值，避免调用方修改后污染缓存。</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static T GetOrAdd<T>(
			string cacheName, object keyArgs, Func<T> factory,
			int timeOutSeconds = DefaultTimeOutSeconds, bool cacheEmpty = false, bool clone = true)
		{
			if (string.IsNullOrWhiteSpace(cacheName))
			{
				throw new ArgumentNullException(nameof(cacheName));
			}

			if (factory == null)
			{
				throw new ArgumentNullException(nameof(factory));
			}

			// A zero or negative timeout turns caching off: the factory runs on every call and the
			// cache is neither read nor written.
			if (timeOutSeconds <= 0)
			{
				return factory();
			}

			var groupKey = BuildGroupKey(cacheName);	// 分组Key：登录用户TTID + UserID + 自定义缓存标记
			var cacheKey = BuildCacheKey(groupKey, keyArgs);	// 缓存Key：分组Key + 参数哈希

			// An entry stored under a different T fails the type test and counts as a miss, so the
			// factory runs and its result overwrites that entry.
			if (Cache.TryGetValue(cacheKey, out var cachedValue) && cachedValue is T typed)
			{
				return clone ? Clone(typed) : typed;
			}

			var result = factory();
			if (!IsCacheable(result, cacheEmpty))
			{
				return result;
			}

			// Reuses the group's current token; after Remove(cacheName) has dropped it, a fresh
			// source is created here for new entries.
			var groupToken = GroupTokens.GetOrAdd(groupKey, _ => new CancellationTokenSource());
			var options = new MemoryCacheEntryOptions()
			              .SetAbsoluteExpiration(TimeSpan.FromSeconds(timeOutSeconds))
			              .AddExpirationToken(new CancellationChangeToken(groupToken.Token));
			// When clone is true the caller gets the original result while the cache keeps a copy,
			// so the caller's later edits don't reach the cache.
			Cache.Set(cacheKey, clone ? Clone(result) : result, options);
			return result;
		}

		/// <summary>
		/// 删除指定分组下的指定缓存
		/// </summary>
		/// <param name="cacheName"></param>
		/// <param name="keyArgs"></param>
		public static void Remove(string cacheName, object keyArgs)
		{
			if (string.IsNullOrWhiteSpace(cacheName))
			{
				return;
			}

			Cache.Remove(BuildCacheKey(BuildGroupKey(cacheName), keyArgs));
		}

		/// <summary>
		/// 删除指定分组的所有缓存
		/// </summary>
		/// <param name="cacheName"></param>
		public static void Remove(string cacheName)
		{
			if (string.IsNullOrWhiteSpace(cacheName))
			{
				return;
			}

			// Removing the token before cancelling it makes later GetOrAdd calls bind new entries
			// to a new token rather than to the cancelled one.
			if (GroupTokens.TryRemove(BuildGroupKey(cacheName), out var token))
			{
				token.Cancel();
			}
		}

		private static string BuildGroupKey(string cacheName)
		{
			// Each logged-in user of a tenant has a group of its own. All callers who are not
			// logged in share the "GUEST" group, so they also share results.
			var userKey = UserContext.IsLogin() ? UserContext.GetLoginUser().TTID + "_" + UserContext.GetLoginUser().UserID : "GUEST";
			return $"{userKey}_@_{cacheName}";
		}

		private static string BuildCacheKey(string groupKey, object keyArgs)
		{
			using var md5 = MD5.Create();
			var bytes = Encoding.UTF8.GetBytes(JsonHelper.Serialize(keyArgs));
			var hash = md5.ComputeHash(bytes);
			// The 16-byte digest becomes 32 hex characters once BitConverter's dashes are
			// stripped.
			return $"{groupKey}_@_{BitConverter.ToString(hash).Replace("-", string.Empty)}";
		}

		private static bool IsCacheable<T>(T value, bool cacheEmpty)
		{
			if (value == null)
			{
				return false;
			}

			if (!cacheEmpty)
			{
				// Only ICollection values count as empty: an empty List<int> is skipped unless
				// cacheEmpty is true, while an empty string is still cached.
				if (value is ICollection collection && collection.Count == 0)
				{
					return false;
				}
			}

			return true;
		}

		private static T Clone<T>(T value)
		{
			// Strings and value types are returned as they are; any other object is copied by
			// serializing it to JSON and reading it back.
			if (value == null || value is string|| value.GetType().IsValueType)
			{
				return value;
			}

			return JsonHelper.Deserialize<T>(JsonHelper.Serialize(value));
		}
	}
}
