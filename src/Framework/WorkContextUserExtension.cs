/*
 * Resolves the logged-in user for a work context from a session id (ssid) through two cache
 * layers. Both public extensions call GetUserBySsidWithMemoryCache. That method keeps users in the
 * in-process IMemoryCache and, on a miss, calls GetUserBySsidFromRedis to read the session hash
 * through CacheManager. GetLoginUser only reads the user for an ssid already on the context's
 * identity. SetWorkContextIdentityBySsid writes identity and tenant onto the context from that
 * same lookup.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.Framework.WorkContexts;
using Allevik.Framework.WorkContexts.WorkContextProperties;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;

namespace Allevik.Framework
{
    /// <summary>
    /// IWorkContext 的扩展
    /// </summary>
    public static class WorkContextUserExtension
    {
        /// <summary>
        /// A stored session value that begins with this text, in any letter case, is treated as the
        /// key of a second cache entry rather than as the serialized user itself.
        /// </summary>
        private const string UserCacheKeyPrefix = "login_user_model";

        /// <summary>
        /// 获取当前授权（认证）的用户（性能优化，缓存）
        /// </summary>
        /// <param name="workContext">工作上下文</param>
        /// <returns>当前授权（认证）的用户,如果上下文中有 identity 信息且授权信息是有效的,
        /// 则: 获取当前授权（认证）的用户（主键id）的详细信息。
        /// 否则：返回 null</returns>
        public static DTO_LOGIN_USER_INFO GetLoginUser(this IWorkContext workContext)
        {
            // A missing context or an empty ssid gives null without touching either cache.
            if ((workContext == null) || (workContext.Identity.Ssid.IsNullOrEmpty()))
            {
                return null;
            }

            var ssid = workContext.Identity.Ssid;

            return GetUserBySsidWithMemoryCache(workContext.ServiceProvider, ssid);
        }

        /// <summary>
        /// 根据 Ssid 设置当前上下文的 identity 信息
        /// </summary>
        /// <param name="workContextSetter">IWorkContextSetter</param>
        /// <param name="ssid">与 Token 相同含义</param>
        public static void SetWorkContextIdentityBySsid(this IWorkContextSetter workContextSetter, string ssid)
        {
            if (workContextSetter == null)
            {
                throw new ArgumentNullException(nameof(workContextSetter));
            }

            // An empty ssid throws here, unlike GetLoginUser, which returns null for it.
            if (ssid.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(ssid));
            }

            var userInfo = GetUserBySsidWithMemoryCache(workContextSetter.ServiceProvider, ssid);
            // When no user is found, the context is left unchanged and no error is raised, so
            // callers keep an unauthenticated context.
            if (userInfo != null)
            {
                // Id takes the numeric UserInfoId as text and Name takes UserID. The ssid is kept
                // so GetLoginUser can look the same user up again later.
                workContextSetter.SetIdentity(new WorkContextIdentityInfo
                {
                    Id = userInfo.UserInfoId.ToString(),
                    Name = userInfo.UserID,
                    IsAuthenticated = true,
                    Ssid = ssid
                });

                workContextSetter.SetTenant(new WorkContextTenantInfo
                {
                    Ttid = userInfo.TTID
                });
            }
        }

        private static DTO_LOGIN_USER_INFO GetUserBySsidWithMemoryCache(IServiceProvider serviceProviderk, string ssid)
        {
            var memoryCache = serviceProviderk.GetRequiredService<IMemoryCache>();

            // Entries are keyed per ssid; for example, ssid "abc" uses "usr:ssid-abc". The factory
            // runs only when that key is not already cached.
            DTO_LOGIN_USER_INFO userInfo = memoryCache.GetOrCreate(
                         $"usr:ssid-{ssid}",
                         entry =>
                         {
                             var user = GetUserBySsidFromRedis(ssid);

                             if (user != null)
                             {
                                 // A found user stays cached while it is read at least every 30
                                 // seconds, but for no more than 2 minutes in total, so changes in
                                 // the shared session store show up within that bound.
                                 entry.SlidingExpiration = TimeSpan.FromSeconds(30);
                                 entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(2);

                                 return user;
                             }
                             else
                             {
                                 // A miss is cached as null for one second, so a burst of requests
                                 // with an unknown ssid reaches the shared cache about once per
                                 // second instead of on every call.
                                 entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(1);

                                 return user;
                             }
                         }
                      );

            return userInfo;
        }

        /// <summary>
        /// 通过 redis 查找指定的授权会话,并获取 DTO_LOGIN_USER_INFO 用户实体，对性能要求较高区域不建议调用
        /// </summary>
        /// <param name="ssid">DTO_LOGIN_USER_INFO 中的 Ssid 唯一属性</param>
        /// <returns></returns>
        private static DTO_LOGIN_USER_INFO GetUserBySsidFromRedis(string ssid)
        {
            ICache cache = CacheManager.GetCache();

            var sessionHashSetBasedCacheKey = GetSessionHashSetBasedCacheKey(ssid);
            var sessionUserCacheKey = GetSessionStringBasedCacheKey("LU", ssid);

            // For ssid "abc" this reads field "abcLU" of hash "session:hs:ssid:abc".
            string sessionUserCacheData = cache.GetHash<string>(sessionHashSetBasedCacheKey, sessionUserCacheKey, true);

            DTO_LOGIN_USER_INFO userInfo;

            // An absent or empty field means there is no session for this ssid, so the result is
            // null.
            if (sessionUserCacheData.IsNullOrEmpty())
            {
                return null;
            }
            else
            {
                if (sessionUserCacheData.StartsWith(UserCacheKeyPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    userInfo = cache.Get<DTO_LOGIN_USER_INFO>(sessionUserCacheData, true);
                }
                else
                {
                    // Otherwise the field holds the user itself, serialized as JSON.
                    userInfo = JsonConvert.DeserializeObject<DTO_LOGIN_USER_INFO>(sessionUserCacheData);
                }
            }

            return userInfo;
        }

        #region ssid string常量
        private static string GetSessionHashSetBasedCacheKey(string h) => "session:hs:ssid:" + h;
        /// <summary>
        /// The session name is appended after the id, not placed before it.
        /// </summary>
        private static string GetSessionStringBasedCacheKey(string sessionName, string i) => i + sessionName;

        #endregion
    }
}
