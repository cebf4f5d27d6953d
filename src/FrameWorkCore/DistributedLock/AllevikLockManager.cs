/*
 * Acquires DistributedLock objects for its caller and tracks each one it gets, so each can be
 * released alone or all at once on Dispose. All acquire methods go through internalGetLock and
 * differ only in the expiry passed: none for the renewal variant, the given value or one minute
 * for the expiration variant. A lock not acquired within the timeout comes back as null and is
 * never tracked. One monitor guards the list across acquire, release and dispose.
 */
using Allevik.FrameWorkCore.Log;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.DistributedLock
{
    public class AllevikLockManager : IDisposable
    {
        private object lockObj = new object();

        private List<DistributedLock> locks = new List<DistributedLock>();

        [Obsolete("请使用TryGetLockWithRenewal")]
        public DistributedLock TryGetLock(string lockKey, int timeOut = 0, int autoReleaseTime = 60000)
        {
            TimeSpan? timeOutT = null;
            // A timeOut of 0 or less becomes a null timeout rather than a zero wait.
            if (timeOut > 0)
            {
                timeOutT = TimeSpan.FromMilliseconds(timeOut);
            }

            return TryGetLockWithRenewal(lockKey, timeOutT);
        }

        /// <summary>
        /// 获取锁(带自动续期)
        /// </summary>
        /// <param name="lockKey">KEY</param>
        /// <param name="timeOut">获取锁超时时间</param>
        /// <returns>获取锁对象</returns>
        public DistributedLock TryGetLockWithRenewal(string lockKey, TimeSpan? timeOut = default)
        {
            return internalGetLock(lockKey, null, timeOut);
        }

        /// <summary>
        /// 根据传入的过期时间设置锁(不带自动续期) 
        /// </summary>
        /// <param name="lockKey">KEY</param>
        /// <param name="expire">过期时间默认1分钟</param>
        /// <param name="timeOut">获取锁超时时间</param>
        /// <returns></returns>
        public DistributedLock TryGetLockWithExpiration(string lockKey, TimeSpan? expire = default, TimeSpan? timeOut = default) 
        {
            TimeSpan actualExpire = expire ?? TimeSpan.FromMinutes(1);
            return internalGetLock(lockKey, actualExpire, timeOut);
        }

        private DistributedLock internalGetLock(string lockKey, TimeSpan? expireValue, TimeSpan? timeOut)
        {
            DistributedLock lockObject = new DistributedLock(lockKey, expireValue, 50);

            // The lock is added to the list only after Acquire succeeds, so Dispose releases only
            // locks this manager acquired.
            if (lockObject.Acquire(timeOut))
            {
                lock (lockObj)
                {
                    locks.Add(lockObject);
                }

                return lockObject;
            }

            return null;
        }

        public void ReleaseLock(DistributedLock distributedLock)
        {
            if (distributedLock != null)
            {
                lock (lockObj)
                {
                    // Removing before Release means a lock whose Release throws is still dropped
                    // from the list and is not retried by Dispose.
                    locks.Remove(distributedLock);
                    try
                    {
                        distributedLock.Release();
                    } catch (Exception ex) 
                    {
                        LogEx.LogError(ex);
                    }
                }
            }
        }


        public void Dispose()
        {
            lock (lockObj)
            {
                // Each Release error is logged and the loop goes on, so one failing lock does not
                // stop the rest from being released.
                locks.ForEach(x => {
                    try
                    {
                        x.Release();
                    }
                    catch (Exception ex)
                    {
                        LogEx.LogError(ex);
                    }
                });
                locks.Clear();
            }
        }
    }
}
