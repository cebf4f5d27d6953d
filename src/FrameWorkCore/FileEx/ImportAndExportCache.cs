/*
 * Stores, removes and looks up TemplateSet objects in the shared cache under keys built from a
 * ttid and four template fields. Set and Clear take the ttid and the four key fields from the
 * caller's TemplateSet, so Clear removes exactly what a Set with the same values stored. The
 * lookup takes the ttid from the logged-in user instead, so it finds only entries stored under
 * that user's ttid.
 */
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 协议导出缓存工具类
    /// </summary>
    public class ImportAndExportCache
    {
        /// <summary>
        /// 获取对应缓存Key
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="sys_name"></param>
        /// <param name="sys_mdule_value"></param>
        /// <param name="domain_name"></param>
        /// <param name="type_psc"></param>
        /// <returns></returns>
        public static string GetCacheKey(string ttid, string sys_name, string sys_mdule_value, string domain_name, string type_psc)
        {
            // Joins the five parts with underscores in the given order; for example ttid T1, name
            // S, module M, domain D and type 30 give T1_S_M_D_30.
            return string.Format("{0}_{1}_{2}_{3}_{4}", ttid, sys_name, sys_mdule_value, domain_name, type_psc);
        }

        /// <summary>
        /// 设置Excel协议缓存工具类
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="templateSet"></param>
        public static void SetExportAndImportCache(string ttid, TemplateSet templateSet)
        {
            var key = GetCacheKey(ttid, templateSet.SYS_NAME, templateSet.SYS_MODULE_VALUE, templateSet.DOMAIN_NAME, templateSet.TYPE_PSC);
            // The entry expires at an absolute time of now plus CacheManager.LongTimeSpan.
            CacheManager.GetCache().Set(key, templateSet, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }

        /// <summary>
        /// 废除缓存
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="templateSet"></param>
        public static void ClearExportAndImportCache(string ttid, TemplateSet templateSet)
        {
            var key = GetCacheKey(ttid, templateSet.SYS_NAME, templateSet.SYS_MODULE_VALUE, templateSet.DOMAIN_NAME, templateSet.TYPE_PSC);
            CacheManager.GetCache().Remove(key);
        }

        /// <summary>
        /// 获取Excel导出协议
        /// </summary>
        /// <param name="sys_name"></param>
        /// <param name="sys_module_value"></param>
        /// <param name="domain_name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static TemplateSet GetExportAndImportCache(string sys_name, string sys_module_value, string domain_name, OperationType type)
        {
            // Without a logged-in user there is no ttid for the key, so null is returned, just as
            // on a cache miss.
            var userInfo = UserContext.GetLoginUser();
            if (userInfo == null)
            {
                return null;
            }
            ICache cache = CacheManager.GetCache();
            // The entry with type 30 is tried first and wins for both operation types; only when
            // it is absent does the operation type pick 10 for Import or 20 for anything else.
            TemplateSet result = cache.Get<TemplateSet>(ImportAndExportCache.GetCacheKey(userInfo.TTID, sys_name, sys_module_value, domain_name, "30"));
            if (result != null)
            {
                return result;
            }
            if (type == OperationType.Import)
            {
                return cache.Get<TemplateSet>(ImportAndExportCache.GetCacheKey(userInfo.TTID, sys_name, sys_module_value, domain_name, "10"));
            }
            else
            {
                return cache.Get<TemplateSet>(ImportAndExportCache.GetCacheKey(userInfo.TTID, sys_name, sys_module_value, domain_name, "20"));
            }


        }
    }
}
