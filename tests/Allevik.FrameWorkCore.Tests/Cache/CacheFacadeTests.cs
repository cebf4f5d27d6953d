/*
 * Integration tests for the cache facade against the shared test host, where CacheManager's
 * default cache is the Redis-backed CFGCacheRedis and a named cache can be a LocalCacheEx. Every
 * test writes under a fresh GUID key, so runs on one Redis server do not see each other's data.
 * The tests cover plain values and the local copy kept beside Redis, expiry, hashes, counters,
 * locks, SetNX, batch writes and async reads, and several of them check Redis directly by passing
 * true to skip the local copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Redis;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// Tests in one xunit collection share the HostFixture and do not run in parallel with each
    /// other.
    /// </summary>
    [Collection("host")]
    public class CacheFacadeTests
    {
        /// <summary>
        /// Type name with its assembly; GetCache given this name yields a LocalCacheEx, as the
        /// second test checks.
        /// </summary>
        private const string LocalCacheName = "Allevik.FrameWorkCore.Cache.LocalCacheEx, Allevik.FrameWorkCore";

        /// <summary>
        /// Asking for the fixture makes xunit build the shared host before these tests run; the
        /// instance itself is not kept.
        /// </summary>
        public CacheFacadeTests(HostFixture fixture)
        {
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each call yields a key no other
        /// test uses.
        /// </summary>
        private static string NewKey() => "test:cache:" + Guid.NewGuid().ToString("N");

        [Fact]
        public void DefaultCache_IsRedis_AndKeepsValues()
        {
            ICache cache = CacheManager.GetCache();
            Assert.IsType<CFGCacheRedis>(cache);
            var key = NewKey();
            Assert.True(cache.Set(key, new DTO_LOGIN_USER_INFO { UserID = "u1", TTID = "T1" }));
            Assert.True(cache.ContainsKey(key));
            // Passing true reads Redis itself rather than the local copy, so this checks what was
            // stored there.
            Assert.Equal("u1", cache.Get<DTO_LOGIN_USER_INFO>(key, true).UserID);
            Assert.True(cache.Remove(key));
            Assert.False(cache.ContainsKey(key));
            // This read does not bypass the local copy, so it also shows that Remove drops that
            // copy.
            Assert.Null(cache.Get<DTO_LOGIN_USER_INFO>(key));
        }

        [Fact]
        public void GetCache_ByName_GivesOneInstancePerName_AndEmptyNameThrows()
        {
            var local = CacheManager.GetCache(LocalCacheName);
            Assert.IsType<LocalCacheEx>(local);
            Assert.Same(local, CacheManager.GetCache(LocalCacheName));
            // Assert.Throws needs exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => CacheManager.GetCache(""));
        }

        [Fact]
        public void RedisNode_ComesFromConfig_AndAnUnknownNodeThrows()
        {
            // The expected address is the "default" node in the test configuration.
            Assert.Equal("127.0.0.1:6379", RedisConfig.GetNode("default").RedisConnectionString);
            // The error message must name the node that was asked for.
            Assert.Contains("nosuchnode", Assert.Throws<Exception>(() => RedisConfig.GetNode("nosuchnode")).Message);
        }

        [Fact]
        public void LocalCopy_ServesForAMinute_UnlessBypassed()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            cache.Set(key, "v1");
            // Deletes the key on Redis behind the facade, so only the local copy still holds "v1";
            // the plain read returns it and the bypassing read finds nothing.
            DefaultRedis.RemoveKey(key);
            Assert.Equal("v1", cache.Get<string>(key));
            Assert.Null(cache.Get<string>(key, true));
        }

        [Fact]
        public void Expiry_IsSetOnRedis_AndEntryVanishes()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            cache.Set(key, "short", DateTime.Now.AddSeconds(2));
            var ttl = cache.GetKeyExpire(key);
            // The time left is in whole seconds, so a 2-second expiry read straight after the
            // write can show 1 or 2.
            Assert.InRange(ttl, 1, 2);
            // Half a second past the expiry leaves Redis time to drop the key.
            Thread.Sleep(2500);
            Assert.False(cache.ContainsKey(key));
            Assert.Null(cache.Get<string>(key, true));
            // The facade reports -1 for a key that no longer exists.
            Assert.Equal(-1, cache.GetKeyExpire(key));
        }

        [Fact]
        public void Hashes_SetReadCountAndRemoveFields()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            Assert.True(cache.SetHash(key, "a", 1));
            // The dictionary overload writes several fields in one call; with "a" the hash then
            // holds three fields.
            Assert.True(cache.SetHash<int>(key, new Dictionary<string, int> { ["b"] = 2, ["c"] = 3 }));
            Assert.Equal(1, cache.GetHash<int>(key, "a", true));
            Assert.Equal(3, cache.GetHashSize(key));
            // The field "x" does not exist and is left out, and the requested order is kept,
            // giving "a" then "c".
            Assert.Equal(new[] { "a", "c" }, cache.GetHash<int>(key, new[] { "a", "x", "c" }).Keys);
            // 1 + 2 + 3 = 6 across all fields.
            Assert.Equal(6, cache.GetHash<int>(key, true).Values.Sum());
            Assert.True(cache.ContainsHashKey(key, "b"));
            Assert.True(cache.RemoveHashKey(key, "b"));
            Assert.False(cache.ContainsHashKey(key, "b"));
            // A field that is missing reads as default(int), 0, rather than throwing.
            Assert.Equal(0, cache.GetHash<int>(key, "b"));
        }

        [Fact]
        public void Counters_CountUpAndDown_InTheirOwnPartition()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            // Counters are kept apart from plain keys: after counting to 1, ContainsKey on the
            // same name is still false.
            Assert.False(cache.ContainsAtomicKey(key));
            Assert.Equal(1, cache.Increment(key));
            Assert.Equal(2, cache.Increment(key));
            Assert.Equal(1, cache.Decrement(key));
            Assert.Equal(1, cache.GetAtomicKey(key));
            Assert.False(cache.ContainsKey(key));
            // IncrementNumber counts on the plain key, not the counter, so it starts from 0 and
            // returns 5, not 6, and the plain read then sees 5.
            Assert.Equal(5, cache.IncrementNumber(key, null, 5));
            Assert.Equal(5, cache.Get<long>(key, true));
            // IncrementNumber also leaves an expiry on the key, which the test expects between 250
            // and 300 seconds.
            Assert.InRange(cache.GetKeyExpire(key), 250, 300);
        }

        [Fact]
        public void Locks_OneHolderAtATime_AndOnlyTheHolderReleases()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            Assert.True(cache.LockTake(key, "owner1"));
            Assert.False(cache.LockTake(key, "owner2"));
            // LockQuery gives the value of whoever holds the lock.
            Assert.Equal("owner1", cache.LockQuery(key, null));
            // A release with another holder's value fails and leaves the lock in place, which the
            // next two lines rely on.
            Assert.False(cache.LockRelease(key, "owner2"));
            Assert.True(cache.LockRelease(key, "owner1"));
            Assert.True(cache.LockTake(key, "owner2"));
            Assert.True(cache.LockRelease(key, "owner2"));
        }

        [Fact]
        public void SetNX_WritesOnlyOnce()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            Assert.True(cache.SetNX(key, "first"));
            // The second write is refused and the first value stays.
            Assert.False(cache.SetNX(key, "second"));
            Assert.Equal("first", cache.Get<string>(key, true));
        }

        [Fact]
        public void BatchSet_WritesEveryPair()
        {
            ICache cache = CacheManager.GetCache();
            string k1 = NewKey(), k2 = NewKey();
            Assert.True(cache.BatchSet(new List<KeyValuePair<string, int>> { new(k1, 10), new(k2, 20) }));
            Assert.Equal(10, cache.Get<int>(k1, true));
            Assert.Equal(20, cache.Get<int>(k2, true));
        }

        [Fact]
        public async Task AsyncReads_GoThroughRedis_OrWrapTheSyncRead()
        {
            ICache cache = CacheManager.GetCache();
            var key = NewKey();
            cache.Set(key, "async-value");
            cache.SetHash(key + ":h", "f", "hash-value");
            // GetAsync and GetHashAsync on the Redis cache are read back against values written
            // synchronously just before.
            Assert.Equal("async-value", await cache.GetAsync<string>(key, true));
            Assert.Equal("hash-value", await cache.GetHashAsync<string>(key + ":h", "f", false));
            var local = CacheManager.GetCache(LocalCacheName);
            // The named local cache is one shared instance, but the fresh key keeps this value
            // apart from other tests.
            local.Set(key, 42);
            Assert.Equal(42, await local.GetAsync<int>(key, false));
        }
    }
}
