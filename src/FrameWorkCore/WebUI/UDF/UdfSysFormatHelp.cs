/*
 * Keeps Sys_FormatModel column-format records in the shared cache under a key built from ttid,
 * sys_id and column name, with DateTime.MaxValue as expiry. The read path takes ttid from the
 * logged-in user. It also records in per-request data whether the shared cache had the entry, so a
 * miss is remembered and later reads in the same request return null without touching the shared
 * cache. The clear method removes an entry by the same three parts.
 */
using System;
using System.Collections.Concurrent;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class UdfSysFormatSet
    {
        public static string GetSysFormatKey(string ttid, string sys_id, string format_column_name)
        {
            // Example: "T1", "S1", "AMOUNT" give "T1_S1_AMOUNT".
            return ttid + "_" + sys_id + "_" + format_column_name;
        }

        public static void SetUdfSysFormatInCache(string ttid, Sys_FormatModel model)
        {
            // The key comes from the model's own SYS_ID and FORMAT_COLUMN_NAME, so these must be
            // set before caching.
            CacheManager.GetCache().Set(UdfSysFormatSet.GetSysFormatKey(ttid, model.SYS_ID, model.FORMAT_COLUMN_NAME), model, DateTime.MaxValue);
        }

        public static Sys_FormatModel GetUdfSysFormatCache(string sys_id, string format_column_name)
        {
            // Without a logged-in user there is no TTID to build the key, so null is returned.
            if (UserContext.IsLogin())
            {
                string key = UdfSysFormatSet.GetSysFormatKey(UserContext.GetLoginUser().TTID, sys_id, format_column_name);                
                var temp = PerRequestData.GetValue(key);

                // The "n" marker means the shared cache was already checked in this request and
                // had nothing; a "y" marker still falls through to the shared cache.
                if(temp!=null && temp.ToString()=="n")
                {
                    return null;
                }
                else
                {
                    object value2 = CacheManager.GetCache().Get<Sys_FormatModel>(key);
                    // Records only hit or miss for this request; the model itself is not kept in
                    // per-request data.
                    PerRequestData.SetValue(key, value2==null?"n":"y");
                    return value2 as Sys_FormatModel;
                }
            }
            return null;
        }

        public static void ClearUdfSysFormatInCache(string ttid, string sys_id, string format_column_name)
        {
            CacheManager.GetCache().Remove(UdfSysFormatSet.GetSysFormatKey(ttid, sys_id, format_column_name));
        }
    }

    public class Sys_FormatModel
    {
        public string GUID { get; set; }

        public string SYS_ID { get; set; }

        public string FORMAT_COLUMN_NAME { get; set; }

        public string COL_TYPE { get; set; }

        public string COL_FORMAT { get; set; }

        public string COL_GROUP { get; set; }

        public string DOMAIN_NAME { get; set; }

        public string CREATED_DATE { get; set; }

        public string CREATED_BY { get; set; }

        public string UPDATE_DATE { get; set; }

        public string UPDATE_BY { get; set; }

        public string IS_ACTIVE { get; set; }

        public string ENTRY_RANGE { get; set; }

        public bool IS_DISPLAY_BY_COMMA_STYLE { get; set; }
    }
}
