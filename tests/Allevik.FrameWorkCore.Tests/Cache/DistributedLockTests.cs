/*
 * Tests AllevikLockManager's locks on Redis, with two managers on one fresh key standing for two
 * competing holders. One lock type expires after a set time, and a waiting taker either gets it
 * once that time passes or gives up at its timeout. The other type is renewed while held and is
 * freed by ReleaseLock or by disposing the manager that holds it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.DistributedLock;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    [Collection("host")]
    public class DistributedLockTests
    {
        public DistributedLockTests(HostFixture fixture)
        {
        }

        private static string NewKey() => "test:lock:" + Guid.NewGuid().ToString("N");

        [Fact]
        public void LockWithExpiration_SecondTakerFails_ThenGetsItAfterExpiry()
        {
            var key = NewKey();
            using var first = new AllevikLockManager();
            using var second = new AllevikLockManager();
            // The first holder's lock lapses by itself after 2 seconds.
            Assert.NotNull(first.TryGetLockWithExpiration(key, TimeSpan.FromSeconds(2)));
            // Without a wait time the second taker fails at once and gets null.
            Assert.Null(second.TryGetLockWithExpiration(key));
            var watch = Stopwatch.StartNew();
            // Waits up to 5 seconds and gets the lock only after the first lock's 2 seconds run
            // out, so more than a second has passed.
            Assert.NotNull(second.TryGetLockWithExpiration(key, null, TimeSpan.FromSeconds(5)));
            Assert.True(watch.Elapsed > TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void WaitingTaker_TimesOut_WhileTheLockIsHeld()
        {
            var key = NewKey();
            using var first = new AllevikLockManager();
            using var second = new AllevikLockManager();
            Assert.NotNull(first.TryGetLockWithExpiration(key, TimeSpan.FromMinutes(1)));
            var watch = Stopwatch.StartNew();
            // The lock is held for a minute, so the taker waits its whole 500 ms and then gives up
            // with null.
            Assert.Null(second.TryGetLockWithExpiration(key, null, TimeSpan.FromMilliseconds(500)));
            Assert.True(watch.ElapsedMilliseconds >= 500);
        }

        [Fact]
        public void ReleaseAndDispose_FreeTheLock()
        {
            var key = NewKey();
            using var other = new AllevikLockManager();
            // Not a using declaration, because the test disposes it by hand further down.
            var manager = new AllevikLockManager();
            var taken = manager.TryGetLockWithExpiration(key);
            manager.ReleaseLock(taken);
            var retaken = other.TryGetLockWithExpiration(key);
            Assert.NotNull(retaken);
            other.ReleaseLock(retaken);

            Assert.NotNull(manager.TryGetLockWithRenewal(key));
            // The renewed lock blocks the other manager just like an expiring one.
            Assert.Null(other.TryGetLockWithRenewal(key));
            // Disposing the manager frees its renewed lock without a ReleaseLock call.
            manager.Dispose();
            Assert.NotNull(other.TryGetLockWithRenewal(key));
        }

        [Fact]
        public void RenewingLock_IsExtendedWhileHeld()
        {
            var key = NewKey();
            using var manager = new AllevikLockManager();
            var held = manager.TryGetLockWithRenewal(key);
            Assert.NotNull(held);
            // The lock stays held for twelve seconds before its remaining time on Redis is read
            // through the cache facade.
            Thread.Sleep(TimeSpan.FromSeconds(12));
            // Lock keys live in the "Lock" partition of the default node.
            Assert.InRange(CacheManager.GetCache().GetKeyExpire("Lock:" + key), 25, 30);
            manager.ReleaseLock(held);
            // Releasing deletes the lock key on Redis.
            Assert.False(CacheManager.GetCache().ContainsKey("Lock:" + key));
        }
    }
}
