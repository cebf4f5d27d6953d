/*
 * Keeps a per-tenant session expiry, in minutes, in ICache under the key ttid + CacheKey, which
 * both methods build the same way. Writes raise values below LoginUserMinExprieTimeOut up to 5.
 * Reads ignore any stored value below 5 and fall back to the default, which is 1020 unless the
 * caller passes another.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore.Cache
{
    public class TenantLevelSessionExpireValueRedisCacheService
    {
        public const string CacheKey = "@LU_EXPRIE_MINUTE";
        public const int LoginUserExprieTimeOut = 1020;
        public const int LoginUserMinExprieTimeOut = 5;
        private readonly ICache _cache;
        /// <summary>
        /// Initializes a new instance of the <see cref="TenantLevelSessionExpireValueRedisCacheService"/> class.
        /// </summary>
        /// <param name="cache">The cache.</param>
        public TenantLevelSessionExpireValueRedisCacheService(ICache cache)
        {
            _cache = cache;
        }
        /// <summary>
        /// Sets the ttid based user session expire value.
        /// </summary>
        /// <param name="ttid">The ttid.</param>
        /// <param name="min">The minimum.</param>
        public void SetTtidBasedUserSessionExpireValue(string ttid, int min)
        {
            // An empty ttid is ignored and nothing is written.
            if (ttid.IsNullOrEmpty())
                return;
            var val = min;
            // For example, min = 3 is stored as 5.
            if (val < LoginUserMinExprieTimeOut)
                val = LoginUserMinExprieTimeOut;
            var key = ttid + CacheKey;
            // The entry is kept for ten years from now, so in practice it does not expire.
            _cache.Set(key, val, DateTime.Now.AddYears(10));
        }
        public int GetTtidBasedUserSessionExpireValue(string ttid, int defaultValue = LoginUserExprieTimeOut)
        {
            var exprieValue = defaultValue;
            if (!string.IsNullOrEmpty(ttid))
            {
                var key = ttid + CacheKey;
                var val = _cache.Get<int>(key, true);
                // A stored value under 5, such as 0, leaves exprieValue at defaultValue.
                if (val >= LoginUserMinExprieTimeOut)
                    exprieValue = val;
            }

            return exprieValue;
        }
    }
}
