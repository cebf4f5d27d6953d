using Allevik.FrameWorkCore.Cache;
using System;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// Excel抬头格式缓存
    /// </summary>
    public class ExcelFormatCache
    {
        /// <summary>
        /// 获取缓存key
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static string GetCacheKey(string ttid, string userid)
        {
            // Example: ttid "T1" and userid "U9" give "T1_U9ExcelFormat".
            return string.Format("{0}_{1}ExcelFormat", ttid, userid);
        }

        /// <summary>
        /// 设置对象缓存
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="userid"></param>
        /// <param name="excelForamt"></param>
        public static void SetExcelFormatCache(string ttid, string userid, string excelForamt)
        {
            var key = GetCacheKey(ttid, userid);
            // Expiry is absolute, now plus CacheManager.LongTimeSpan; each Set replaces the stored
            // format for that tenant and user and restarts the expiry.
            CacheManager.GetCache().Set(key, excelForamt, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }

        /// <summary>
        /// 获取缓存对象
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public static string GetExcelFormatCache(string ttid, string userid)
        {
            var key = GetCacheKey(ttid, userid);
            // A missing or expired key returns whatever Get<string> gives for absent entries.
            return CacheManager.GetCache().Get<string>(key);
        }
    }
}
