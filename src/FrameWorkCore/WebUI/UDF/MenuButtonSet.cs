/*
 * Caches the button order of a grid for the logged-in user. SetMenuButtonCache writes under a key
 * made of tenant, system, grid and user ID. GetMenuButtonCache reads that key and, if it finds
 * nothing, falls back to a tenant-level key without the user ID. Both methods require a login: the
 * setter does nothing without one, and the getter returns null.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// 客户按钮设置
    /// </summary>
    public class MenuButtonSet
    {
        /// <summary>
        /// GetCacheKey
        /// </summary>
        /// <param name="user"></param>
        /// <param name="sys_id"></param>
        /// <returns></returns>
        private static string GetCacheKey(DTO_LOGIN_USER_INFO user, string sys_id, string gridId)
        {
            // Example: TTID "T1", sys_id "S", gridId "G" and UserID "U" give "T1_S_G_U".
            return $"{user.TTID}_{sys_id}_{gridId}_{user.UserID}";
        }
        /// <summary>
        /// GetCacheKey
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="sys_id"></param>
        /// <returns></returns>
        private static string GetCacheKey(string ttid, string sys_id, string gridId)
        {
            // The tenant-level key for the same values is "T1_S_G", which differs only by the
            // missing user segment.
            return $"{ttid}_{sys_id}_{gridId}";
        }
        /// <summary>
        /// 按钮缓存
        /// </summary>
        /// <param name="sys_id"></param>
        /// <param name="gridId"></param>
        /// <param name="dic"></param>
        public static void SetMenuButtonCache(string sys_id, string gridId, List<MenuButtonSort> dic)
        {
            // Without a login the value is not stored, because the key needs the user.
            if (UserContext.IsLogin())
            {
                CacheManager.GetCache().Set(GetCacheKey(UserContext.GetLoginUser(), sys_id, gridId), dic,
                    System.DateTime.Now.Add(CacheManager.LongTimeSpan));
            }


        }

        /// <summary>
        /// 按钮缓存
        /// </summary>
        /// <param name="sys_id"></param>
        /// <param name="gridId"></param>
        public static List<MenuButtonSort> GetMenuButtonCache(string sys_id, string gridId)
        {
            if (UserContext.IsLogin())
            {
                var key = GetCacheKey(UserContext.GetLoginUser(), sys_id, gridId);
                var res = CacheManager.GetCache().Get<List<MenuButtonSort>>(key);
                // An empty cached list counts as missing, so a user entry saved with no items
                // falls back to the tenant entry. The result can still be null if neither key has
                // a value.
                if (res == null || res.Count == 0)
                {
                    key = GetCacheKey(UserContext.GetLoginUser().TTID, sys_id, gridId);
                    res = CacheManager.GetCache().Get<List<MenuButtonSort>>(key);
                }

                return res;
            }

            // Returns null rather than an empty list when no user is logged in.
            return null;
        }
    }

    public class MenuButtonSort
    {
        public int OldSort { get; set; }

        public string Name { get; set; }

        public int NewSort { get; set; }
        public bool IsTop { get; set; }
    }
}
