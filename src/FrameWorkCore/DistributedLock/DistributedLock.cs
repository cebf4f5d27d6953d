/*
 * Takes a Redis lock that passes a random per-instance token on every take, extend and release
 * call. Acquire must succeed before Release is meaningful. With a fixed expiry the lock simply
 * lapses at that time. With no expiry, a timer re-extends it every third of its 30-second
 * lifetime, so a holder that stops renewing loses the lock within 30 seconds.
 */
using System;
using System.Threading;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Redis;

namespace Allevik.FrameWorkCore.DistributedLock
{
    /// <summary>
    /// Redis 锁（节点 "default"，逻辑分区 "Lock"），值为本实例的令牌。expire 为 null 时锁以 30 秒为期并每 10 秒续期，直到释放
    /// </summary>
    public class DistributedLock
    {
        private const string Node = "default";
        private const string LogicName = "Lock";
        private static readonly TimeSpan RenewalExpire = TimeSpan.FromSeconds(30);

        private readonly TimeSpan? _expire;
        private readonly int _retryMilliseconds;
        /// <summary>
        /// Created per instance, so two instances for the same key hold different tokens.
        /// </summary>
        private readonly string _token = Guid.NewGuid().ToString("N");
        private Timer _renewalTimer;

        public string Key { get; }

        public DistributedLock(string key, TimeSpan? expire, int retryMilliseconds)
        {
            Key = key;
            _expire = expire;
            _retryMilliseconds = retryMilliseconds;
        }

        /// <summary>
        /// timeout 为 null 时只试一次；否则每 retryMilliseconds 重试，直到超时
        /// </summary>
        public bool Acquire(TimeSpan? timeout)
        {
            var ttl = _expire ?? RenewalExpire;
            // A null timeout makes the deadline now, so one failed take returns false at once;
            // with a 5-second timeout and 200 ms retry, attempts repeat every 200 ms for about 5
            // seconds.
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.Zero);
            while (!RedisProxy.LockTake(Node, LogicName, Key, _token, ttl))
            {
                if (DateTime.UtcNow >= deadline)
                    return false;
                Thread.Sleep(_retryMilliseconds);
            }
            if (!_expire.HasValue)
                _renewalTimer = new Timer(_ => Renew(), null, RenewalExpire / 3, RenewalExpire / 3);
            return true;
        }

        private void Renew()
        {
            try
            {
                // Exceptions are logged and swallowed so a Redis error does not escape the timer
                // callback; the next tick tries again.
                RedisProxy.LockExtend(Node, LogicName, Key, _token, RenewalExpire);
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }
        }

        public void Release()
        {
            // The timer is stopped first so no further renewal is scheduled for a lock being given
            // up.
            _renewalTimer?.Dispose();
            _renewalTimer = null;
            RedisProxy.LockRelease(Node, LogicName, Key, _token);
        }
    }
}
