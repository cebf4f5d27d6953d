/*
 * Stores saved column display settings (PropName, hidden, frozen, sort, summary) in the shared
 * cache and picks the set the logged-in user should see. SetUdfQueryInCache splits each set into a
 * main entry keyed by TTID and TYPENAME and a detail entry keyed also by GUID. GetUdfQueryInCache
 * reads them back and prefers a list kept in the session. On a cache miss it asks a registered
 * provider to rebuild the cache under a distributed lock, at most once per key per async flow. The
 * resolved list is written to the session under the same key as the main cache entry.
 * GetModelDescribeInner builds the default column list for a DTO type by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System.Threading;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class UdfDisplayForQuerySet
    {
        //使用AsyncLocal防止单次请求内多次触发UDF缓存熟化
        private static readonly AsyncLocal<HashSet<string>> _rebuildAttempts = new AsyncLocal<HashSet<string>>();

        public UdfDisplayForQuerySet()
        {
            // Starting with an empty list keeps ListUdfQuery non-null, which the ToList call in
            // SetUdfQueryInCache relies on.
            this.ListUdfQuery = new List<UdfDisplayForQuery>();
        }

        [NotImport]
        public string GUID { get; set; }

        [NotImport]
        public string TTID { get; set; }

        [NotImport]
        public string TYPENAME { get; set; }

        [NotImport]
        public string NAME { get; set; }

        /// <summary>
        /// The lookups below compare this against 1 for a set owned by USER_ID and against 2 for a
        /// set shared through ROLE_IDS.
        /// </summary>
        [NotImport]
        public int USE_TYPE { get; set; }

        [NotImport]
        public string USER_ID { get; set; }

        /// <summary>
        /// A comma-separated role list tested with CommaSpearatedContains; a "*" in it makes the
        /// set public to the lookups below.
        /// </summary>
        [NotImport]
        public string ROLE_IDS { get; set; }

        /// <summary>
        /// Holds the detail rows only until SetUdfQueryInCache moves them to their own entry, so
        /// sets read back from the main entry carry an empty list.
        /// </summary>
        [NotImport]
        public List<UdfDisplayForQuery> ListUdfQuery { get; set; }        

        /// <summary>
        /// 获取UDF主缓存Key（存储UdfDisplayForQuerySet列表）
        /// </summary>
        public static string GetMainCacheKey(string ttid, string typeName)
        {
            // The session entry uses the same key. For example, ttid "T1" and type "Order" give
            // UDF_QUERY_MAIN_T1_Order, and the detail key for that set adds _ and its GUID.
            return $"UDF_QUERY_MAIN_{ttid}_{typeName}";
        }

        /// <summary>
        /// 获取UDF详情缓存Key（存储UdfDisplayForQuery列表）
        /// </summary>
        public static string GetDetailCacheKey(string ttid, string typeName, string guid)
        {
            return $"UDF_QUERY_DETAIL_{ttid}_{typeName}_{guid}";
        }

        /// <summary>
        /// 标记当前请求/异步上下文是否已触发过本次UDF缓存熟化
        /// </summary>
        private static bool TryMarkRebuild(string cacheKey)
        {
            // The set lives in the AsyncLocal of the current flow and is created on first use.
            // HashSet.Add returns false for a key already seen, so a second miss on the same main
            // key in one flow skips the rebuild and only re-reads the cache.
            var attempts = _rebuildAttempts.Value;
            if (attempts == null)
            {
                attempts = new HashSet<string>();
                _rebuildAttempts.Value = attempts;
            }

            return attempts.Add(cacheKey);
        }
        /// <summary>
        /// Detail lists must be cached before ListUdfQuery is emptied, because the emptied sets are
        /// what the main entry stores. The caller's objects are changed in place, so after the call
        /// every set in list has an empty ListUdfQuery. Both entries expire at now plus
        /// LongTimeSpan, and each ListUdfQuery must be non-null.
        /// </summary>
        public static void SetUdfQueryInCache(List<UdfDisplayForQuerySet> list)
        {
            var cache = CacheManager.GetCache();

            // 分离详情数据并单独缓存
            foreach (var item in list)
            {
                // 缓存详情数据（带长期过期时间，无滑动过期）
                cache.Set(GetDetailCacheKey(item.TTID, item.TYPENAME, item.GUID),
                    item.ListUdfQuery.ToList(),
                    DateTime.Now.Add(CacheManager.LongTimeSpan)); // 长期过期，靠主缓存刷新触发重建

                // 清空主缓存中的详情引用（避免重复存储）
                item.ListUdfQuery = new List<UdfDisplayForQuery>();
            }

            // 按TTID+TYPENAME分组缓存主数据并设置长期过期
            foreach (var group in list.GroupBy(m => new { m.TTID, m.TYPENAME }))
            {
                // Sets with the same TTID and TYPENAME go into one main entry and replace whatever
                // that key held before.
                cache.Set(GetMainCacheKey(group.Key.TTID, group.Key.TYPENAME),
                    group.ToList(),
                    DateTime.Now.Add(CacheManager.LongTimeSpan)); // 长期过期
            }
        }

        public static void ClearUdfQueryInCache(string ttid, string typeName)
        {
            var cache = CacheManager.GetCache();
            // Only the main entry is removed; detail entries stay until they expire or are
            // overwritten. The next GetUdfQueryInCache for this key then finds an empty main entry
            // and tries a rebuild.
            cache.Remove(GetMainCacheKey(ttid, typeName));
        }

        public static List<UdfDisplayForQuery> GetUdfQueryInCache(string typeName, string udfDisplayForqueryGuid = "")
        {
            // Without a logged-in user there is no TTID to build keys from, so an empty list is
            // returned and nothing is cached or stored in the session.
            if (!UserSession.UserContext.IsLogin())
            {
                return new List<UdfDisplayForQuery>();
            }

            var user = UserSession.UserContext.GetLoginUser();
            var cache = CacheManager.GetCache();

            var mainCacheKey = GetMainCacheKey(user.TTID, typeName);

            // Any non-empty GUID, including one made only of spaces, takes this branch. The caller
            // gets that set's detail rows as read, with no role filtering, merging or session
            // write.
            if (!string.IsNullOrEmpty(udfDisplayForqueryGuid))
            {
                var detailCacheKey = GetDetailCacheKey(user.TTID, typeName, udfDisplayForqueryGuid);
                var detail = cache.Get<List<UdfDisplayForQuery>>(detailCacheKey);
                if (detail == null)
                {
                    // The marker is the main key, which the main-entry miss path below also uses,
                    // so one flow makes at most one rebuild attempt per TTID and type. The rebuild
                    // returns early when the main entry is filled, so a missing detail entry whose
                    // main entry exists stays missing and yields an empty list.
                    if (TryMarkRebuild(mainCacheKey))
                    {
                        TryRebuildCache(user.TTID, typeName, cache);
                    }
                    detail = cache.Get<List<UdfDisplayForQuery>>(detailCacheKey, true);
                }
                return detail ?? new List<UdfDisplayForQuery>();
            }

            // Holds the list resolved by an earlier call in this session. An empty stored list
            // falls through to the cache, so a stored empty result does not stick.
            if (SessionEx.NewInstanceEachCall.HasSSIDCookies())
            {
                var qDatas = SessionEx.NewInstanceEachCall.GetSession<List<UdfDisplayForQuery>>(mainCacheKey);
                if (qDatas != null && qDatas.Count > 0)
                {
                    return qDatas;
                }
            }

            var listUdfQuerySet = cache.Get<List<UdfDisplayForQuerySet>>(mainCacheKey);
            // 缓存空时尝试熟化重建，重建后再同请求内一次重试
            if (listUdfQuerySet == null || listUdfQuerySet.Count == 0)
            {
                // The cache is read again whether or not this flow ran the rebuild. If another
                // caller held the lock, that read may already see its result.
                if (TryMarkRebuild(mainCacheKey))
                {
                    TryRebuildCache(user.TTID, typeName, cache);
                }
                listUdfQuerySet = cache.Get<List<UdfDisplayForQuerySet>>(mainCacheKey, true);

                if (listUdfQuerySet == null || listUdfQuerySet.Count == 0)
                {
                    // Storing an empty list replaces rows saved by an earlier call. Because the
                    // session check ignores empty lists, the next call reads the cache again.
                    AutoSaveToSession(typeName, user, new List<UdfDisplayForQuery>());
                    return new List<UdfDisplayForQuery>();
                }
            }

            List<UdfDisplayForQuery> listMyPrivate = new List<UdfDisplayForQuery>();
            List<UdfDisplayForQuery> listDefaultRole = new List<UdfDisplayForQuery>();
            List<UdfDisplayForQuery> listPublic = new List<UdfDisplayForQuery>();
            List<UdfDisplayForQuery> listSpecialPublic = new List<UdfDisplayForQuery>();

            // Each bucket takes the detail rows of the first set that matches its rule, as a
            // separate list. The buckets are the user's own private set (USE_TYPE 1), a set for
            // the user's default role (USE_TYPE 2) and a public set whose ROLE_IDS contains "*"
            // anywhere.
            Func<UdfDisplayForQuerySet, bool> func = new Func<UdfDisplayForQuerySet, bool>((a) => a.USE_TYPE == 1 && a.USER_ID == user.UserID);

            FindQuerySetByExpress(listUdfQuerySet, func, cache, out listMyPrivate);

            // With no default role this bucket stays empty, so the choice below falls from private
            // straight to public.
            if (!string.IsNullOrEmpty(user.Default_RoleID))
            {
                func = new Func<UdfDisplayForQuerySet, bool>((a) => a.USE_TYPE == 2 && a.ROLE_IDS != null && a.ROLE_IDS.CommaSpearatedContains(user.Default_RoleID));
                FindQuerySetByExpress(listUdfQuerySet, func, cache, out listDefaultRole);
            }

            func = new Func<UdfDisplayForQuerySet, bool>((a) => a.USE_TYPE == 2 && a.ROLE_IDS != null && a.ROLE_IDS.Contains("*"));
            FindQuerySetByExpress(listUdfQuerySet, func, cache, out listPublic);

            if (!string.IsNullOrWhiteSpace(udfDisplayForqueryGuid))
            {
                func = new Func<UdfDisplayForQuerySet, bool>((a) => a.USE_TYPE == 2 && a.GUID == udfDisplayForqueryGuid);
                FindQuerySetByExpress(listUdfQuerySet, func, cache, out listSpecialPublic);
            }


            if (listSpecialPublic.Any())
            {
                var HiddenPublic = listPublic.Where(x => x.IsHidden == 1).ToList();

                listSpecialPublic.AddRange(HiddenPublic);
                AutoSaveToSession(typeName, user, listSpecialPublic);
                return listSpecialPublic;
            }


            // Precedence is private, then default role, then public. The hidden rows of the lower
            // buckets are still appended to the winning list.
            if (listMyPrivate.Any())
            {
                var listDefaultRoleHidden = listDefaultRole.Where(x => x.IsHidden == 1).ToList();
                // Role rows with either protect flag are merged into the private list even though
                // the private set otherwise wins.
                var listDefaultRoleExitOther = listDefaultRole.Where(x => x.IS_PROTECT_CONTENT == 1 || x.IS_PROTECT_SEARCH == 1).ToList();
                listMyPrivate.AddRange(listDefaultRoleHidden);

                // Example: private has A and B; the role has B (IS_PROTECT_CONTENT 1), hidden C
                // and D (IS_PROTECT_SEARCH 1); public has hidden E. After the hidden add the list
                // is A, B, C. B takes both flags from the role row, D is appended, then E, giving
                // A, B, C, D, E. Both flags are copied, so a 0 on the role row overwrites a 1 on
                // the private row. Rows match by PropName, and Find updates only the first match.
                foreach (var item in listDefaultRoleExitOther)
                {
                    if (listMyPrivate.Any(a => a.PropName == item.PropName))
                    {
                        var updateOne = listMyPrivate.Find(a => a.PropName == item.PropName);
                        updateOne.IS_PROTECT_CONTENT = item.IS_PROTECT_CONTENT;
                        updateOne.IS_PROTECT_SEARCH = item.IS_PROTECT_SEARCH;
                    }
                    else
                    {
                        listMyPrivate.Add(item);
                    }
                }

                var HiddenPublic = listPublic.Where(x => x.IsHidden == 1).ToList();

                listMyPrivate.AddRange(HiddenPublic);
                // Later calls in the same session return this merged list from the session without
                // reading the cache.
                AutoSaveToSession(typeName, user, listMyPrivate);
                return listMyPrivate;
            }
            // Reached only when no private set matched; the result is the role rows plus hidden
            // public rows.
            if (listDefaultRole.Any())
            {
                var HiddenPublic = listPublic.Where(x => x.IsHidden == 1).ToList();

                listDefaultRole.AddRange(HiddenPublic);
                AutoSaveToSession(typeName, user, listDefaultRole);
                return listDefaultRole;
            }
            // Public rows are returned as they are, with nothing merged in.
            if (listPublic.Any())
            {
                AutoSaveToSession(typeName, user, listPublic);
                return listPublic;
            }


            // No bucket matched, so an empty list is stored and returned.
            AutoSaveToSession(typeName, user, new List<UdfDisplayForQuery>());
            return new List<UdfDisplayForQuery>();
        }

        public static List<UdfDisplayForQuerySet> GetQuickSelectUdfQuerySetsInCache(string typeName, string udfDisplayForqueryGuid)
        {
            // Reads the main entry only, with no rebuild and no session. The set named by the GUID
            // and sets without a NAME are dropped. A logged-in user keeps own private sets, sets
            // whose ROLE_IDS is exactly "*", shared sets with no ROLE_IDS, and any set whose role
            // list contains the default role. GetUdfQueryInCache, by contrast, matches "*"
            // anywhere in ROLE_IDS.
            var querySets = GetUdfQuerySetsInCache(typeName, 0)
                .Where(m => m.GUID != udfDisplayForqueryGuid && !string.IsNullOrWhiteSpace(m.NAME));

            if (UserSession.UserContext.IsLogin())
            {
                querySets = querySets.Where(a =>
                    (a.USER_ID == UserSession.UserContext.GetLoginUser().UserID && a.USE_TYPE == 1)
                    || a.ROLE_IDS == "*"
                    || (string.IsNullOrEmpty(a.ROLE_IDS) && a.USE_TYPE == 2)
                    || (!string.IsNullOrEmpty(a.ROLE_IDS) && a.ROLE_IDS.CommaSpearatedContains(UserSession.UserContext.GetLoginUser().Default_RoleID)));
            }

            return querySets.ToList();
        }

        public static List<UdfDisplayForQuerySet> GetUdfQuerySetsInCache(string typeName, int userType = 0)
        {
            // A userType of 0 returns the cached list as read; any other value keeps the sets
            // whose USE_TYPE equals it. A missing login or an empty main entry gives an empty list
            // and never triggers a rebuild.
            var result = new List<UdfDisplayForQuerySet>();
            if (!UserSession.UserContext.IsLogin())
            {
                return result;
            }

            var user = UserSession.UserContext.GetLoginUser();
            var listUdfQuerySet = CacheManager.GetCache().Get<List<UdfDisplayForQuerySet>>(GetMainCacheKey(user.TTID, typeName));
            if (listUdfQuerySet == null || listUdfQuerySet.Count == 0)
            {
                return result;
            }

            if (userType == 0)
            {
                return listUdfQuerySet;
            }

            result = listUdfQuerySet.Where(m => m.USE_TYPE == userType).ToList();
            return result;
        }

        /// <summary>
        /// Asks the registered IUdfQueryCacheFallbackProvider to refill the cache for one TTID and
        /// type. It returns quietly when the framework context, the work context or the provider is
        /// missing, when the lock is not obtained, or when the main entry is already filled. Any
        /// exception is logged and swallowed, so callers always go on to re-read the cache.
        /// </summary>
        static void TryRebuildCache(string TTID, string typeName, Cache.Interface.ICache cache)
        {
            try
            {
                if (!Framework.AllevikContexts.IsContextInited)
                {
                    return;
                }

                Framework.IWorkContext context = Framework.AllevikContexts.Context.GetCurrentWorkContxt<Framework.IWorkContext>();
                if (context == null)
                {
                    return;
                }

                var provider = context.Resolve<IUdfQueryCacheFallbackProvider>();
                if (provider == null)
                {
                    return;
                }

                // The key is per TTID and type, so rebuilds for different types use different
                // locks while concurrent misses on one type contend for the same one.
                var lockKey = $"lock:udf_query_fallback:{TTID}:{typeName}";

                using (var locker = new DistributedLock.AllevikLockManager())
                {
                    // A null result means the lock was not obtained; this call skips the provider
                    // and its caller only re-reads the cache.
                    var redLock = locker.TryGetLockWithRenewal(lockKey, TimeSpan.FromSeconds(30));
                    if (redLock == null)
                    {
                        return;
                    }

                    try
                    {
                        // 双重检查：拿到锁后再读一次缓存，避免重复回查
                        var mainCacheKey = GetMainCacheKey(TTID, typeName);
                        var latest = cache.Get<List<UdfDisplayForQuerySet>>(mainCacheKey, true);
                        if (latest != null && latest.Count > 0)
                        {
                            return;
                        }

                        provider.RebuildUdfQueryCache(TTID, typeName);
                    }
                    finally
                    {
                        // Releasing in finally keeps a throwing provider from leaving the lock
                        // held.
                        locker.ReleaseLock(redLock);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogEx.LogError(ex);
            }
        }

        static void AutoSaveToSession(string typeName, DTO_LOGIN_USER_INFO user, List<UdfDisplayForQuery> allUdfDisplayForQueries)
        {
            // Without SSID cookies nothing is stored, and GetUdfQueryInCache skips the session
            // read in that case too.
            if (SessionEx.NewInstanceEachCall.HasSSIDCookies())
            {
                SessionEx.NewInstanceEachCall.SetSession<List<UdfDisplayForQuery>>(GetMainCacheKey(user.TTID, typeName), allUdfDisplayForQueries);
            }
        }


        /// <summary>
        /// Only the first set that matches func is used, even when several match. A detail miss is
        /// read again with the extra flag but never triggers a rebuild, so the bucket then stays
        /// empty. The out list is never null, and the callers here ignore the returned bool.
        /// </summary>
        private static bool FindQuerySetByExpress(List<UdfDisplayForQuerySet> listUdfQuerySet, Func<UdfDisplayForQuerySet, bool> func, Cache.Interface.ICache cache, out List<UdfDisplayForQuery> udfDisplayForQueries)
        {
            if (listUdfQuerySet.Any(func))
            {
                var qSet = listUdfQuerySet.FirstOrDefault(func);
                if (qSet != null)
                {
                    var detailCacheKey = GetDetailCacheKey(qSet.TTID, qSet.TYPENAME, qSet.GUID);
                    udfDisplayForQueries = cache.Get<List<UdfDisplayForQuery>>(detailCacheKey);
                    if (udfDisplayForQueries == null)
                    {
                        udfDisplayForQueries = cache.Get<List<UdfDisplayForQuery>>(detailCacheKey, true);
                    }
                    // A copy, so the caller's merge does not grow a list the in-process cache holds.
                    udfDisplayForQueries = udfDisplayForQueries?.ToList() ?? new List<UdfDisplayForQuery>();

                    return true;
                }
            }
            udfDisplayForQueries = new List<UdfDisplayForQuery>();
            return false;
        }


        /// <summary>
        /// When t derives from UdfDTO directly or through one intermediate base, and has either an
        /// OraModel attribute with a type or a UdfModel attribute, the query type name comes from
        /// that attribute. The UdfModel string wins when both are present; otherwise t's own name
        /// is used for both arguments.
        /// </summary>
        public static UdfListModelDescribeDTO GetModelDescribeInnerFromType(Type t)
        {
            OraModelAttribute imAtt =
                Reflection.ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);

            UdfModelAttribute udfModelAtt =
                Reflection.ReflectionTool.GetCustomAttributeEx<UdfModelAttribute>(t);

            if (t.BaseType == typeof(UdfDTO) || (t.BaseType != null && t.BaseType.BaseType == typeof(UdfDTO)))
            {
                if (imAtt != null && imAtt.OraModel != null || udfModelAtt != null)
                {
                    string qt = "";// QueryType
                    if (imAtt != null)
                    {
                        qt = Base.GetShortAssemblyQualifiedName(imAtt.OraModel);
                    }
                    if (udfModelAtt != null)
                    {
                        qt = udfModelAtt.OraModelTypeString;
                    }
                    return GetModelDescribeInner(Base.GetShortAssemblyQualifiedName(t), qt);
                }
            }

            return GetModelDescribeInner(Base.GetShortAssemblyQualifiedName(t), Base.GetShortAssemblyQualifiedName(t));
        }

        /// <summary>
        /// qdt must be a name that Type.GetType can resolve, because properties and UDF lines are
        /// read from that type. tn is only copied into OraModelTypeFullName and into each row's
        /// TypeName.
        /// </summary>
        public static UdfListModelDescribeDTO GetModelDescribeInner(string qdt, string tn)
        {
            var res = new UdfListModelDescribeDTO();
            res.DTOTypeFullName = qdt;
            res.OraModelTypeFullName = tn;
            res.ListProperties = new List<UdfListModelPropertyDescribeDTO>();

            var t = Type.GetType(qdt);
            var listUdfRecordSetLine = Base.GetUdfRecordSetLineForQuery(t);

            var listDTORuntimePropertes = Reflection.ReflectionTool.GetPropertyInfosFromCache(t);
            listDTORuntimePropertes = Framework.Core.StandardLib.WebUI.QtGridStandard.JqGridParams.SortProInfo(listDTORuntimePropertes);

            for (int i = 0; i < listDTORuntimePropertes.Length; i++)
            {
                var propertyInfo = listDTORuntimePropertes[i];

                UdfListModelPropertyDescribeDTO udfListModelPropertyDescribeDTO = new UdfListModelPropertyDescribeDTO();
                // Generic properties other than Nullable<T>, such as lists, get no row, and
                // neither do properties whose DTOQuery attribute sets IsHidden.
                if (!propertyInfo.PropertyType.IsGenericType || propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    var att = Reflection.ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(propertyInfo);
                    var cvAtt = Reflection.ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo);//如果是空,继续走原有处理过程
                    string isSummary = null;
                    if (att == null || !att.IsHidden)
                    {
                        if (cvAtt == null)
                        {
                            // IsSummary stays null except for int and decimal properties, nullable
                            // or not, that have no ConvertValue attribute. For those it is "Y"
                            // when DTOQuery sets IsSum and "N" otherwise.
                            if (propertyInfo.PropertyType == typeof(int)
                                || propertyInfo.PropertyType == typeof(decimal)
                                || propertyInfo.PropertyType == typeof(int?)
                                || propertyInfo.PropertyType == typeof(decimal?))
                            {
                                isSummary = att != null && att.IsSum ? "Y" : "N";
                            }
                        }
                        // SortID is the index in the sorted array and counts skipped properties,
                        // so the IDs can have gaps.
                        udfListModelPropertyDescribeDTO.UdfDisplayForQuery = new UdfDisplayForQuery()
                        {
                            IsForzen = (att != null && att.IsFrozen) ? 1 : 0,
                            IsHidden = (att != null && att.IsHidden) ? 1 : 0,
                            PropName = (propertyInfo.Name),
                            SortID = i,
                            TypeName = tn,
                            IsSummary = isSummary
                        };
                        if (att != null && string.IsNullOrEmpty(att.Alias) == false)
                        {
                            udfListModelPropertyDescribeDTO.AliasName = att.Alias;
                        }

                        res.ListProperties.Add(udfListModelPropertyDescribeDTO);
                    }
                }

            }

            // Example: four properties with index 1 hidden give SortIDs 0, 2 and 3; the first UDF
            // line shown in queries then gets 3 + 1 = 4, and the next gets 5.
            foreach (var uaitem in listUdfRecordSetLine)
            {
                // Only lines with IsShowInQuery equal to 1 become rows; these carry no alias and
                // are never frozen or hidden.
                if (uaitem.IsShowInQuery == 1)
                {
                    res.ListProperties.Add(new UdfListModelPropertyDescribeDTO()
                    {
                        UdfDisplayForQuery = new UdfDisplayForQuery()
                        {
                            IsForzen = 0,
                            IsHidden = 0,
                            PropName = (uaitem.Name),
                            SortID = res.ListProperties.Count + 1,
                            TypeName = tn,
                        }
                    });
                }
            }

            // OrderBy is stable, so rows with an equal SortID keep the order they were added in.
            res.ListProperties = res.ListProperties.OrderBy(m => m.UdfDisplayForQuery.SortID).ToList();
            return res;
        }

    }
}
