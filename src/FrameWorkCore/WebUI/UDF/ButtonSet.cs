/*
 * Data types and a cache for user-defined buttons and for per-field edit and query display
 * settings. UdfDisplayForEditSet groups the edit settings of one tenant and type name, limited by
 * comma-separated role and warehouse IDs. SetUdfEditInCache stores each set twice: inside a list
 * keyed by TTID and type name, and alone under its GUID. GetUdfEditSetInCache picks the set for
 * the logged-in user, either by GUID or by role and warehouse. The other Get helpers build on it,
 * and two of them keep their result in CallContext data. ClearUdfEditInCache removes both kinds of
 * entry.
 */
using Allevik;
using Allevik.Framework.Core.StandardLib.Reflection;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// Adds user-defined button data to BaseButtonParameter. Every added property is a string
    /// except IsUIPageButton, which is a bool.
    /// </summary>
    [Serializable, DataContract()]
    public class UdfButton: BaseButtonParameter
    {
        [DataMember()]
        public string InvokeType { get; set; }

        [DataMember()]
        public string JobClass { get; set; }

        [DataMember()]
        public string ProcName { get; set; }

        [DataMember()]
        public string TypeName { get; set; }

        [DataMember()]
        public string TTID { get; set; }

        [DataMember()]
        public string SysID { get; set; }

        [DataMember()]
        public string Url { get; set; }

        [DataMember()]
        public string IS_MODAL { get; set; }

        [DataMember()]
        public string DISPLAY_TARGET { get; set; }

        [DataMember()]
        public string DISPLAY_TYPE { get; set; }

        [DataMember()]
        public string BUTTON_POSITION { get; set; }

        [DataMember()]
        public string ExtendParams { get; set; }

        [DataMember()]
        public string FILTER_GUID { get; set; }

        [DataMember()]
        public string FILTER_ERROR_MSG { get; set; }
        [DataMember()]

        public string IS_ENABLE_CONFIRM { get; set; }
        [DataMember()]

        public string CONFIRM_CONTENT { get; set; }
        [DataMember()]
        public string CURL_CONTENT { get; set; }
        [DataMember()]
        public bool IsUIPageButton { get; set; }
    }

    /// <summary>
    /// One row of a button filter. It shares the FILTER_GUID name with UdfButton.FILTER_GUID, but
    /// nothing here links the two.
    /// </summary>
    public class UdfButtonFilterRule
    {
        public string GUID { get; set; }
        public string FILTER_GUID { get; set; }
        public string FIELD_NAME { get; set; }
        public string QUERY_METHOD { get; set; }
        public string FILED_VALUE { get; set; }
        public string LOGIC { get; set; }
        public string GROUPS { get; set; }
        public int SORTID { get; set; }
    }

    
    /// <summary>
    /// Display settings for one property of a type. Flags such as IsHidden, IsRequired and
    /// IsReadonly are decimals rather than bools.
    /// </summary>
    public class UdfDisplayForEdit
    {
        [NotImport]
        public string TypeName { get; set; }

        [NotImport]
        public string PropName { get; set; }

        [NotImport]
        public decimal SortID { get; set; }

        [NotImport]
        public decimal IsHidden { get; set; }

        [NotImport]
        public string GroupName { get; set; }

        [NotImport]
        public decimal IsRequired { get; set; }

        [NotImport]
        public decimal IsReadonly { get; set; }
        [NotImport]
        public string GUID { get; set; }

        [NotImport]
        public string DisplayType { get; set; }

        [NotImport]
        public string DropdownlistSource { get; set; }

        [NotImport]
        public string AdvancedSearchSource { get; set; }

        [NotImport]
        [Obsolete("已过期, 请使用GetDropdownlistSourceData方法")]
        public Dictionary<string, string> DropdownlistSourceData { get; set; }

        [NotImport]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Resolves a converter from an interface name at run time and asks it for the dictionary
        /// behind DropdownlistSource. Returns null when the source is blank, the type lookup finds
        /// nothing, or the resolver returns null. Callers must therefore handle null, not just an
        /// empty dictionary.
        /// </summary>
        public Dictionary<string, string> GetDropdownlistSourceData()
        {
            if (string.IsNullOrWhiteSpace(this.DropdownlistSource))
                return null;

            // The interface is named by a string, so this compiles without a reference to it. The
            // null check covers a lookup that finds nothing.
            var interfaceType = TypeHelper.GetType("SCM.Contract.ConvertValue.Configration.IPrivateSysCodeConvert");
            if (interfaceType == null)
                return null;
            // The direct cast throws if the resolver returns an object that is not an
            // IConvertValue. Only a null result reaches the null branch.
            var convert = (IConvertValue)Allevik.Framework.Core.StandardLib.WebUI.AttributeTool.ConvertValueRegister.ResolveConvertValue(interfaceType);
            if (convert == null)
                return null;
            return convert.GetConvertDictionary(this.DropdownlistSource);
        }
    }


    /// <summary>
    /// One edit layout for a tenant (TTID) and TYPENAME. ROLE_IDS and WH_IDS are comma-separated
    /// lists that decide which user the layout applies to, and "*" in ROLE_IDS acts as the fallback
    /// role.
    /// </summary>
    [Serializable, DataContract()]
    public class UdfDisplayForEditSet
    {
        /// <summary>
        /// Starts all three lists empty. The fallback sets returned by GetUdfEditSetInCache
        /// therefore have empty, non-null lists.
        /// </summary>
        public UdfDisplayForEditSet()
        {
            ListUdfEdit = new List<UdfDisplayForEdit>();
            ListUdfEditSetting = new List<UdfDisplayForEditSetting>();
            ListUdfSubModules = new List<UdfDisplayForEditSubModule>();
        }

        [DataMember()]
        [NotImport]
        public string GUID { get; set; }

        [DataMember()]
        [NotImport]
        public string TTID { get; set; }

        [DataMember()]
        [NotImport]
        public string TYPENAME { get; set; }

        [DataMember()]
        [NotImport]
        public string ROLE_IDS { get; set; }

        [DataMember()]
        [NotImport]
        public string WH_IDS { get; set; }

        [DataMember()]
        [NotImport]
        public List<UdfDisplayForEdit> ListUdfEdit { get; set; }

        [DataMember()]
        [NotImport]
        public List<UdfDisplayForEditSetting> ListUdfEditSetting { get; set; }

        [DataMember()]
        [NotImport]
        public List<UdfDisplayForEditSubModule> ListUdfSubModules { get; set; }

        #region cache

        /// <summary>
        /// Example: ttid "T1" and typeName "Order" give "UDF_EDIT_T1_Order". GetGuidCacheKey uses
        /// the same prefix followed by the GUID text.
        /// </summary>
        public static string GetCacheKey(string ttid, string typeName)
        {
            return "UDF_EDIT_" + ttid + "_" + typeName;
        }

        public static string GetGuidCacheKey(string guid)
        {
            return "UDF_EDIT_" + guid;
        }

        /// <summary>
        /// Each grouped list and each single set is stored with CacheManager.LongTimeSpan added to
        /// the current time. Example: three sets, two sharing T1/Order, give a two-item list under
        /// UDF_EDIT_T1_Order, a one-item list for the other pair, and three GUID entries. A null
        /// list throws in GroupBy.
        /// </summary>
        public static void SetUdfEditInCache(List<UdfDisplayForEditSet> list)
        {
            var queryGroup = list.GroupBy(m => new { m.TTID, m.TYPENAME });
            var cache = CacheManager.GetCache();
            foreach (var query in queryGroup)
            {
                cache.Set(GetCacheKey(query.Key.TTID, query.Key.TYPENAME),
                   query.ToList(), DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
            foreach (var query in list)
            {
                cache.Set(GetGuidCacheKey(query.GUID),
               query, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }

        /// <summary>
        /// Reads the grouped list before removing its key, because that list is the only record of
        /// which GUID entries belong to this TTID and type name. If the grouped entry is already
        /// gone, the GUID entries stay in the cache.
        /// </summary>
        public static void ClearUdfEditInCache(string ttid, string typeName)
        {
            var cache = CacheManager.GetCache();
            var sets = cache.Get<List<UdfDisplayForEditSet>>(GetCacheKey(ttid, typeName));
            cache.Remove(GetCacheKey(ttid, typeName));
            if (sets != null)
            {
                foreach (var item in sets)
                {
                    cache.Remove(GetGuidCacheKey(item.GUID));
                }
            }
        }

        /// <summary>
        /// Builds the sub-module list from a fresh instance of the DTO type, each module marked
        /// IsShow 1. It then hides any module that the cached edit set lists with IsShow 0.
        /// Example: the DTO declares A and B, and the cached set has A at 0; the result is A hidden
        /// and B shown. Modules that appear only in the cached set are never added.
        /// </summary>
        public static List<UdfDisplayForEditSubModule> GetUdfSubModuleInCache(Type dto, string guid = "")
        {
            if (dto == null)
            {
                return new List<UdfDisplayForEditSubModule>();
            }
            var list = new List<UdfDisplayForEditSubModule>();

            // The short assembly-qualified name feeds Type.GetType. The second name is the type
            // name passed to the cache lookup below.
            var dtoName = Base.GetShortAssemblyQualifiedName(dto);
            var typeName = Base.GetOraModelAssemblyByShort(dto);

            if (!string.IsNullOrEmpty(dtoName))
            {
                try
                {
                    // Creation needs a public parameterless constructor. If the type is not
                    // resolved, creation throws; the error is logged and the list stays empty. The
                    // same happens if the type is not a UdfDTO. In both cases the hiding pass
                    // finds nothing, and an empty list is returned.
                    var instance = Activator.CreateInstance(Type.GetType(dtoName)) as UdfDTO;
                    if (instance != null)
                    {
                        if (instance.ListSubModules != null && instance.ListSubModules.Any())
                        {
                            list = instance.ListSubModules.Select(a => new UdfDisplayForEditSubModule { IsShow = 1, ModuleIds = a.ModuleIds, ModuleName = a.ModuleName })
                                    .ToList();
                        }

                    }
                }
                catch (Exception ex)
                {
                    LogEx.LogInfo("反射" + dtoName + "报错");
                    LogEx.LogError(ex);
                }
            }

            var udfDisplayEditset = GetUdfEditSetInCache(typeName, guid);
            if (udfDisplayEditset != null)
            {
                // Only names already in the list change. When a name repeats, Find updates only
                // the first match.
                if (udfDisplayEditset.ListUdfSubModules.Any(a => a.IsShow == 0))
                {
                    foreach (var module in udfDisplayEditset.ListUdfSubModules.Where(a => a.IsShow == 0).ToList())
                    {
                        if (list.Any(a => a.ModuleName == module.ModuleName))
                        {
                            list.Find(a => a.ModuleName == module.ModuleName).IsShow = 0;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// The CallContext key is built from typeName alone, so guid only matters on the first call
        /// for a given type name. GetUdfEditSetInCache returns an empty set, not null, when no user
        /// is logged in or nothing matches, so that empty list is stored too. Only a missed GUID
        /// lookup returns null and falls through to a fresh empty list.
        /// </summary>
        public static List<UdfDisplayForEdit> GetUdfEditInCache(string typeName, string guid = "")
        {
            var key = "UdfDisplayForEditSet.GetUdfEditInCache." + typeName;
            var curr = CallContext.LogicalGetData(key) as List<UdfDisplayForEdit>;
            if (curr != null)
                return curr;

            var udfDisplayEditSet = GetUdfEditSetInCache(typeName, guid);
            if (udfDisplayEditSet != null)
            {
                CallContext.LogicalSetData(key, udfDisplayEditSet.ListUdfEdit);
                return udfDisplayEditSet.ListUdfEdit;
            }

            return new List<UdfDisplayForEdit>();
        }

        /// <summary>
        /// Both arguments are required, and both go into the CallContext key. Blank input returns
        /// an empty list without reading the cache. Because guid is non-empty, GetUdfEditSetInCache
        /// reads the GUID entry only, so typeName is used here just for the key.
        /// </summary>
        public static List<UdfDisplayForEditSetting> GetUdfEditSettingInCache(string typeName, string guid)
        {
            if (string.IsNullOrWhiteSpace(typeName) || string.IsNullOrWhiteSpace(guid))
                return new List<UdfDisplayForEditSetting>();

            var key = "UdfDisplayForEditSet.GetUdfEditSettingInCache." + typeName + "." + guid;
            var curr = CallContext.LogicalGetData(key) as List<UdfDisplayForEditSetting>;
            if (curr != null)
                return curr;

            var udfDisplayEditSet = GetUdfEditSetInCache(typeName, guid);
            if (udfDisplayEditSet != null)
            {
                CallContext.LogicalSetData(key, udfDisplayEditSet.ListUdfEditSetting);
                return udfDisplayEditSet.ListUdfEditSetting;
            }

            return new List<UdfDisplayForEditSetting>();
        }

        /// <summary>
        /// Returns a new empty set when no user is logged in. A non-empty guid returns the GUID
        /// entry directly, or null if it is missing, and skips role and warehouse matching.
        /// Otherwise the method reads the list for the user's TTID. It tries the user's default
        /// role first and then the "*" role, returning the first set that matches.
        /// </summary>
        public static UdfDisplayForEditSet GetUdfEditSetInCache(string typeName, string guid = "")
        {
            if (!UserContext.IsLogin())
                return new UdfDisplayForEditSet();
            var user = UserContext.GetLoginUser();

            var cache = CacheManager.GetCache();

            if (!string.IsNullOrEmpty(guid))
            {
                return cache.Get<UdfDisplayForEditSet>(GetGuidCacheKey(guid));
            }

            var list = cache.Get<List<UdfDisplayForEditSet>>(GetCacheKey(user.TTID, typeName));
            if (list == null || list.Count == 0)
                return new UdfDisplayForEditSet();

            UdfDisplayForEditSet currentSet = null;

            Func<UdfDisplayForEditSet, bool> predicate = null;

            string WH_ID = user.GetCurrentWmsWareHouse()?.WH_ID;

            // Decided once for the whole list. If any set names the current warehouse, both the
            // role step and the "*" step require a warehouse match, and sets without warehouse IDs
            // no longer qualify. Example: warehouse W1, with sets {role R, no WH} and {role *, WH
            // W1}. The R set is skipped, and the * set is returned.
            bool isWhContain = !string.IsNullOrWhiteSpace(WH_ID) && list.Any(a => !string.IsNullOrWhiteSpace(a.WH_IDS) && a.WH_IDS.CommaSpearatedContains(WH_ID));

            if (!string.IsNullOrEmpty(user.Default_RoleID))
            {
                predicate = (a) => a.ROLE_IDS != null && a.ROLE_IDS.CommaSpearatedContains(user.Default_RoleID) && string.IsNullOrWhiteSpace(a.WH_IDS);
                if (isWhContain)
                    predicate = (a) => a.ROLE_IDS != null && a.ROLE_IDS.CommaSpearatedContains(user.Default_RoleID) && a.WH_IDS != null && a.WH_IDS.CommaSpearatedContains(WH_ID);

                // FirstOrDefault returns the first matching set in list order, so the order of the
                // cached list decides ties.
                if (FindQuerySetByExpress(list, predicate, cache, out currentSet)) return currentSet;
            }

            predicate = (a) => a.ROLE_IDS != null && a.ROLE_IDS.CommaSpearatedContains("*") && string.IsNullOrWhiteSpace(a.WH_IDS);
            if (isWhContain)
                predicate = (a) => a.ROLE_IDS != null && a.ROLE_IDS.CommaSpearatedContains("*") && a.WH_IDS != null && a.WH_IDS.CommaSpearatedContains(WH_ID);

            if (FindQuerySetByExpress(list, predicate, cache, out currentSet)) return currentSet;

            // Reached when neither the default role nor "*" matches, so callers get an empty set
            // rather than null.
            return new UdfDisplayForEditSet();

        }

        /// <summary>
        /// On failure, the out value is a new empty set rather than null, and the method returns
        /// false.
        /// </summary>
        private static bool FindQuerySetByExpress(List<UdfDisplayForEditSet> listUdfEditSet,
         Func<UdfDisplayForEditSet, bool> func,
         ICache cache,
         out UdfDisplayForEditSet udfDisplayForEditSet)
        {
            if (listUdfEditSet.Any(func))
            {
                var addUserAssistQuerySet = listUdfEditSet.FirstOrDefault(func);
                if (addUserAssistQuerySet != null)
                {
                    udfDisplayForEditSet = addUserAssistQuerySet;
                    return true;
                }
            }
            udfDisplayForEditSet = new UdfDisplayForEditSet();
            return false;
        }

        #endregion

        #region 判断控件类型  
        private static readonly HashSet<string> DrowndownTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "dropdownlist", "singledropdownlist" };

        /// <summary>
        /// The comparison ignores case, so "DropDownList" also counts. A null type returns false.
        /// </summary>
        public static bool IsDrowndownType(string type)
        {
            return type != null && DrowndownTypes.Contains(type);
        }
        #endregion
    }

    /// <summary>
    /// A name/value pair for one property of a type. GetUdfEditSettingInCache returns a list of
    /// these.
    /// </summary>
    [Serializable, DataContract()]
    public class UdfDisplayForEditSetting
    {
        [DataMember()]
        public string GUID { get; set; }

        [DataMember()]
        public string TYPE_NAME { get; set; }

        [DataMember()]
        public string PROP_NAME { get; set; }

        [DataMember()]
        public string PROP_VALUE { get; set; }

    }

    /// <summary>
    /// In GetUdfSubModuleInCache, IsShow 1 means shown and 0 means hidden.
    /// </summary>
    [Serializable, DataContract]
    public class UdfDisplayForEditSubModule
    {
        [DataMember()]
        public string ModuleName { get; set; }

        [DataMember]
        public string[] ModuleIds { get; set; }

        [DataMember]
        public decimal IsShow { get; set; }
    }

    /// <summary>
    /// Grid display settings for one property. Most flags are decimals, while IsSummary is a
    /// string.
    /// </summary>
    public class UdfDisplayForQuery
    {
        [NotImport]
        public string TypeName { get; set; }

        [NotImport]
        public string PropName { get; set; }

        [NotImport]
        public decimal SortID { get; set; }

        [NotImport]
        public decimal IsHidden { get; set; }

        [NotImport]
        public decimal IsForzen { get; set; }

        [NotImport]
        public decimal Width { get; set; }

        [NotImport]
        public decimal IS_PROTECT_SEARCH { get; set; }

        [NotImport]
        public decimal IS_PROTECT_CONTENT { get; set; }

        [NotImport]
        public string IsSummary { get; set; }
    }
}
