/*
 * Registers TestUdfFallbackProvider as the singleton IUdfQueryCacheFallbackProvider and exposes
 * static dictionaries, keyed by tenant id, that tests use to seed and observe it. When a query
 * layout needs rebuilding, the provider counts the call and probes the refill lock from a second
 * lock manager. It then writes any seeded layouts for that tenant back into the cache.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Allevik.Framework;
using Allevik.FrameWorkCore.DistributedLock;
using Allevik.FrameWorkCore.WebUI.UDF;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    /// <summary>
    /// Registers the UDF fallback provider the way a service holding the layouts would.
    /// </summary>
    public class WebUITestRegister : IAllevikCoreServiceRegister
    {
        public int Order => 0;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            services.AddSingleton<IUdfQueryCacheFallbackProvider, TestUdfFallbackProvider>();
        }
    }

    /// <summary>
    /// Refills a tenant's layouts from Layouts; records each call and whether the lock was held.
    /// </summary>
    public class TestUdfFallbackProvider : IUdfQueryCacheFallbackProvider
    {
        public static readonly ConcurrentDictionary<string, List<UdfDisplayForQuerySet>> Layouts = new ConcurrentDictionary<string, List<UdfDisplayForQuerySet>>();

        public static readonly ConcurrentDictionary<string, int> Calls = new ConcurrentDictionary<string, int>();

        public static readonly ConcurrentDictionary<string, bool> LockHeld = new ConcurrentDictionary<string, bool>();

        public void RebuildUdfQueryCache(string ttid, string typeName)
        {
            Calls.AddOrUpdate(ttid, 1, (k, v) => v + 1);
            using (var other = new AllevikLockManager())
            {
                // Tries the same key for 200 ms from a second manager; a null result means the
                // lock was already held while this call ran.
                var probe = other.TryGetLockWithRenewal($"lock:udf_query_fallback:{ttid}:{typeName}", System.TimeSpan.FromMilliseconds(200));
                LockHeld[ttid] = probe == null;
                other.ReleaseLock(probe);
            }
            // A tenant with no seeded layouts leaves the cache empty.
            if (Layouts.TryGetValue(ttid, out var sets))
            {
                UdfDisplayForQuerySet.SetUdfQueryInCache(sets);
            }
        }
    }
}
