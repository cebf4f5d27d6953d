/*
 * Builds the type names that key UDF custom-field definitions and caches those definitions per
 * tenant. SetUdfRecordSetInCache stores each set under a key built from its TTID and TypeName.
 * GetUdfRecordSetLine rebuilds the key from the logged-in user's TTID and
 * GetOraModelAssemblyByShort. A set is therefore found only if its TypeName equals that string
 * exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// UDF 所用的类型名与自定义字段定义
    /// </summary>
    public static class Base
    {
        /// <summary>
        /// "命名空间.类型, 程序集名"，Type.GetType 可解析
        /// </summary>
        public static string GetShortAssemblyQualifiedName(this Type t)
        {
            // For type Foo.Bar in assembly Baz this gives "Foo.Bar, Baz"; a null type gives "".
            return t == null ? "" : t.FullName + ", " + t.Assembly.GetName().Name;
        }

        /// <summary>
        /// UDF 布局所用的类型名：派生自 UdfDTO（一层或两层）的 DTO 取 UdfModelAttribute 的类型串，
        /// 否则 OraModelAttribute 的模型；其它取自身（与 GetModelDescribeInnerFromType 一致）
        /// </summary>
        public static string GetOraModelAssemblyByShort(this Type t)
        {
            if (t == null)
            {
                return "";
            }
            // Only direct children and grandchildren of UdfDTO are checked; deeper descendants and
            // other types fall through to their own name.
            if (t.BaseType == typeof(UdfDTO) || (t.BaseType != null && t.BaseType.BaseType == typeof(UdfDTO)))
            {
                UdfModelAttribute udfModel = ReflectionTool.GetCustomAttributeEx<UdfModelAttribute>(t);
                if (udfModel != null)
                {
                    return udfModel.OraModelTypeString;
                }
                OraModelAttribute oraModel = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);
                if (oraModel?.OraModel != null)
                {
                    return GetShortAssemblyQualifiedName(oraModel.OraModel);
                }
            }
            // This is also reached when a UdfDTO-derived type has neither attribute, or its
            // OraModel is null.
            return GetShortAssemblyQualifiedName(t);
        }

        public static string GetUdfRecordSetCacheKey(string ttid, string typeName)
        {
            // For example, ttid "T1" and typeName "A.B, C" give "UDF_RECORDSET_T1_A.B, C".
            return "UDF_RECORDSET_" + ttid + "_" + typeName;
        }

        /// <summary>
        /// 按 TTID 与 TypeName 缓存自定义字段定义
        /// </summary>
        public static void SetUdfRecordSetInCache(List<UdfRecordSet> list)
        {
            // list must not be null, since foreach over null throws.
            foreach (UdfRecordSet set in list)
            {
                // A null ListLine is stored as an empty list, and each entry expires LongTimeSpan
                // after it is written.
                CacheManager.GetCache().Set(GetUdfRecordSetCacheKey(set.TTID, set.TypeName), set.ListLine ?? new List<UdfRecordSetLine>(), DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }

        /// <summary>
        /// 当前租户下该类型的自定义字段；未登录或没有时为空列表
        /// </summary>
        public static List<UdfRecordSetLine> GetUdfRecordSetLine(this Type t)
        {
            if (t == null || !UserContext.IsLogin())
            {
                return new List<UdfRecordSetLine>();
            }
            string key = GetUdfRecordSetCacheKey(UserContext.GetLoginUser().TTID, GetOraModelAssemblyByShort(t));
            // A cache miss also yields an empty list, so callers never receive null.
            return CacheManager.GetCache().Get<List<UdfRecordSetLine>>(key) ?? new List<UdfRecordSetLine>();
        }

        /// <summary>
        /// 在列表中显示的自定义字段（IsShowInQuery 为 1）
        /// </summary>
        public static List<UdfRecordSetLine> GetUdfRecordSetLineForQuery(this Type t)
        {
            // Only lines whose decimal IsShowInQuery equals exactly 1 are kept.
            return GetUdfRecordSetLine(t).Where(a => a.IsShowInQuery == decimal.One).ToList();
        }
    }
}
