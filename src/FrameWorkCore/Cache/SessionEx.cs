/*
 * Stores per-user session values in one cache hash per session id taken from UserContext, so all
 * of a session's values share one expiry. Without a session id, reads return default and writes
 * return false without touching the cache.
 */
using System;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 当前用户的会话值：存于默认缓存的 hash "session:hs:ssid:{ssid}"，字段 "{ssid}{name}"（登录用户即字段 "{ssid}LU"）
    /// </summary>
    public class SessionEx
    {
        /// <summary>
        /// Returns a new instance on every access; the class holds no state, so instances are
        /// interchangeable.
        /// </summary>
        public static SessionEx NewInstanceEachCall => new SessionEx();

        private static string GetHashKey(string ssid) => "session:hs:ssid:" + ssid;

        public bool HasSSIDCookies() => !string.IsNullOrEmpty(UserContext.GetUserSessionID());

        /// <summary>
        /// 没有会话时为 default(T)
        /// </summary>
        public T GetSession<T>(string name)
        {
            var ssid = UserContext.GetUserSessionID();
            if (string.IsNullOrEmpty(ssid))
                return default(T);
            return CacheManager.GetCache().GetHash<T>(GetHashKey(ssid), ssid + name, true);
        }

        /// <summary>
        /// 会话的剩余有效期不变；会话还没有有效期时取 CacheManager.LoginUserDefaultTimeSpan。没有会话时不写入，返回 false
        /// </summary>
        public bool SetSession<T>(string name, T value)
        {
            var ssid = UserContext.GetUserSessionID();
            if (string.IsNullOrEmpty(ssid))
                return false;
            var cache = CacheManager.GetCache();
            var seconds = cache.GetKeyExpire(GetHashKey(ssid));
            // The remaining seconds are turned back into an absolute time, so with 1200 seconds
            // left at 10:00 the expiry stays 10:20 and the write does not extend the session. A
            // result of zero or less falls back to the default span.
            var expiry = seconds > 0 ? DateTime.Now.AddSeconds(seconds) : DateTime.Now.Add(CacheManager.LoginUserDefaultTimeSpan);
            return cache.SetHash(GetHashKey(ssid), ssid + name, value, expiry);
        }
    }
}
