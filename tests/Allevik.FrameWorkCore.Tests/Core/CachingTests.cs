/*
 * Exercises two caching helpers and counts, in a variable captured by each factory, how often the
 * factory really runs: every miss adds one, so each asserted number shows whether a call was
 * served from the cache. LocalCallCache entries are told apart by a name, an argument object and
 * the tenant and user set through UserContext. GetOrSetValue is tried on a MemoryCache and on the
 * ICache from CacheManager. The constructor starts a request on the shared host fixture before
 * each test, and every name or key gets a fresh GUID so entries left by other tests cannot be hit.
 */
using System;
using System.Collections.Generic;
using Allevik.Framework.Core.StandardLib.Cache;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Core
{
    [Collection("host")]
    public class CachingTests
    {
        public CachingTests(HostFixture fixture)
        {
            fixture.BeginRequest();
        }

        [Fact]
        public void LocalCallCache_keeps_results_per_tenant_until_removed()
        {
            // The anonymous objects passed below are the argument keys; two of them with equal
            // members count as the same key, as the repeated calls show.
            string name = "calls-" + Guid.NewGuid().ToString("N");
            int runs = 0;
            Func<List<int>> factory = () => new List<int> { ++runs };

            UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { TTID = "T1" }, null);
            try
            {
                // Trace of runs: id 1 for T1 runs the factory (1); the repeat and the call after
                // editing the copy stay at 1; id 2 runs it (2); tenant T2 misses on id 1 (3); back
                // on T1, removing only id 2 leaves id 1 at 1 and reruns id 2 (4); Remove with the
                // name alone drops id 1 too (5); user U2 of T1 misses again (6).
                Assert.Equal(1, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);
                var hit = LocalCallCache.GetOrAdd(name, new { id = 1 }, factory);
                Assert.Equal(1, hit[0]);
                // Hits are copies: changing one does not reach the cache.
                hit[0] = 100;
                Assert.Equal(1, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);
                Assert.Equal(2, LocalCallCache.GetOrAdd(name, new { id = 2 }, factory)[0]);

                UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { TTID = "T2" }, null);
                Assert.Equal(3, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);

                UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { TTID = "T1" }, null);
                LocalCallCache.Remove(name, new { id = 2 });
                Assert.Equal(1, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);
                Assert.Equal(4, LocalCallCache.GetOrAdd(name, new { id = 2 }, factory)[0]);
                LocalCallCache.Remove(name);
                Assert.Equal(5, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);

                // Another user of the same tenant gets results of its own.
                UserContext.SetLogicalLoginUser(new DTO_LOGIN_USER_INFO { TTID = "T1", UserID = "U2" }, null);
                Assert.Equal(6, LocalCallCache.GetOrAdd(name, new { id = 1 }, factory)[0]);
            }
            finally
            {
                // Logging out in finally keeps this user out of the tests that run after this one.
                UserContext.SetLogicalLoginUser(null, null);
            }
        }

        [Fact]
        public void LocalCallCache_skips_empty_results_and_zero_timeouts()
        {
            string name = "calls-" + Guid.NewGuid().ToString("N");
            int runs = 0;
            // Empty lists are not kept by default, so both calls run the factory (runs 2); with
            // cacheEmpty the second call is a hit (runs stays 3).
            LocalCallCache.GetOrAdd(name, 1, () => { runs++; return new List<int>(); });
            LocalCallCache.GetOrAdd(name, 1, () => { runs++; return new List<int>(); });
            Assert.Equal(2, runs);
            LocalCallCache.GetOrAdd(name, 2, () => { runs++; return new List<int>(); }, cacheEmpty: true);
            LocalCallCache.GetOrAdd(name, 2, () => { runs++; return new List<int>(); }, cacheEmpty: true);
            Assert.Equal(3, runs);
            // A timeout of zero stores nothing: this call makes runs 4, and the next runs the
            // factory again and returns 5.
            LocalCallCache.GetOrAdd(name, 3, () => ++runs, timeOutSeconds: 0);
            Assert.Equal(5, LocalCallCache.GetOrAdd(name, 3, () => ++runs, timeOutSeconds: 0));
            // A blank name and a null factory are both refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => LocalCallCache.GetOrAdd<int>(" ", 1, () => 1));
            Assert.Throws<ArgumentNullException>(() => LocalCallCache.GetOrAdd<int>(name, 1, null));
        }

        [Fact]
        public void GetOrSetValue_loads_once_for_memory_cache_and_ICache()
        {
            using var memory = new MemoryCache(new MemoryCacheOptions());
            int runs = 0;
            // On a MemoryCache the second call returns the very instance the first one stored,
            // unlike the copies LocalCallCache hands out, and its factory never runs.
            var first = memory.GetOrSetValue("k", 1, () => { runs++; return new List<int> { 7 }; });
            Assert.Same(first, memory.GetOrSetValue("k", 1, () => { runs++; return new List<int>(); }));
            Assert.Equal(1, runs);
            // With a null factory a missing key gives null and nothing is written, as the
            // TryGetValue check confirms.
            Assert.Null(memory.GetOrSetValue<List<int>>("absent", 1, null));
            Assert.False(memory.TryGetValue("absent", out _));

            var cache = CacheManager.GetCache();
            string key = "core-test-" + Guid.NewGuid().ToString("N");
            try
            {
                // The shared ICache keeps the first value, so the second factory's "v2" is
                // ignored; the key is removed in finally because this cache outlives the test.
                Assert.Equal("v1", cache.GetOrSetValue(key, 1, () => "v1"));
                Assert.Equal("v1", cache.GetOrSetValue(key, 1, () => "v2"));
                Assert.Null(cache.GetOrSetValue<string>(key + "x", 1, null));
            }
            finally
            {
                cache.Remove(key);
            }
        }
    }
}
