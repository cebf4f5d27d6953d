/*
 * Serves localized text resources from per-process memory caches in front of Redis hashes, with
 * version stamps in Redis telling processes when to refresh. Writers load system-wide or tenant
 * (ttid) resource blocks into Redis per language, one hash for public text and one per module.
 * They record module names in a set and then stamp a new version. Readers check tenant text first,
 * reloading a tenant's hashes into memory when its version changed, then fall back to system text
 * fetched one key at a time. Version checks run at most once every three minutes per tenant and
 * once for system text, throttled by marker entries in the memory cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Caching.Memory;
using Allevik.Framework.DependencyManagements;
using Allevik.Framework.Redis;
using Allevik.Framework.WebApp;
using Allevik.FrameWorkCore.Log;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    public class TextResourceManager : ISingleton
    {
        /// <summary>
        /// Static, so shared by all instances in the process; the first LoadSysResourceToRedisAsync
        /// call of each process always writes, and later calls write only when the zh-cn hash is
        /// empty or force is set.
        /// </summary>
        static bool firstLoadSysResource = true;

        private ReadOnlyCollection<string> _supportLanguages;

        /// <summary>
        /// 可支持的语言
        /// </summary>
        public ReadOnlyCollection<string> SupportLanguages
        {
            get
            {
                // Loaded once on first use and never refreshed, so languages added later are
                // neither read nor written until the process restarts.
                if (_supportLanguages != null)  return _supportLanguages;

                var dbLanguages = _recourceBase.GetSysSupportLanguages();
                _supportLanguages = new ReadOnlyCollection<string>(dbLanguages);
                return _supportLanguages;
            }
        }

       


        /// <summary>
        /// Holds version stamps, the three-minute check markers and whole tenant dictionaries keyed
        /// by their Redis key.
        /// </summary>
        readonly IMemoryCache _memoryCache = new MemoryCache(new MemoryCacheOptions());

       /// <summary>
       /// Holds single system texts keyed by language, module and resource key; a system version
       /// change empties it as a whole.
       /// </summary>
       readonly MemoryCache _sysResourceMemoryCache = new MemoryCache(new MemoryCacheOptions());

        readonly IRedisClient _directRedisClient;
        readonly IResourceBase _recourceBase;
        readonly ResourceVersions _resourceVersions;

        public TextResourceManager(IRedisClient directRedisClient, IResourceBase recourceBase,ResourceVersions resourceVersions)
        {
            _directRedisClient = directRedisClient;
            _recourceBase = recourceBase;
            _resourceVersions = resourceVersions;
        }
        #region key

        /// <summary>
        /// 记录可支持的语言   Set Key
        /// </summary>
        static string SysSupportLanguagesKey => "RESOURCE:SUPPORT_LANGUAGES";

        public static string GetSysResourceBaseKey()
        {
            return $"RESOURCE:SYS_RESOURCE";
        }

        public static string GetUdfResourceBaseKey(string ttid)
        {
            return $"RESOURCE:UDF_RESOURCE:{ttid}";
        }

        /// <summary>
        /// SysResourceKey !全局通用的资源!
        /// </summary>
        /// <param name="lang"></param>
        /// <returns></returns>
        static string GetSysResourceKey(string lang)
        {
            return $"{GetSysResourceBaseKey()}:{lang}";
        }

        static string GetUdfResourceKey(string ttid, string lang)
        {
            return $"{GetUdfResourceBaseKey(ttid)}:{lang}";
        }

        /// <summary>
        /// Example: "RESOURCE:UDF_RESOURCE:T1:en-us:Modules" lists the module names that have their
        /// own hash next to the public one.
        /// </summary>
        static string GetModuleSetKey(string resourceKey)
        {
            return $"{resourceKey}:Modules";

        }
        #endregion

        /// <summary>
        /// 获取文本资源 InternalFirst
        /// </summary>
        /// <returns></returns>
        internal async Task<string> GetResourceByKey(string sysId, string moduleId, string resourceKey, string lang,
            bool useUdfResource, string ttid = null)
        {
            var moduleKey = new ModuleKey { SysId = sysId, ModuleId = moduleId };
            if (useUdfResource && !string.IsNullOrEmpty(ttid))
            {
                // The entry's value is never read; its three-minute lifetime only limits how often
                // LoadUdfResourceToMemoryAsync runs for this ttid.
                await _memoryCache.GetOrCreateAsync($"CHECK_VERSION_FROM_REDIS:{ttid}", async entry =>
                {
                    await LoadUdfResourceToMemoryAsync(ttid);
                    entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(3);
                    return DateTime.Now;
                });

                var cacheKey = GetUdfResourceKey(ttid, lang);
                // Non-public modules live under the language key plus the module key, matching the
                // Redis layout written by loadResourceToRedisAsync.
                if (!moduleKey.IsPublic)
                {
                    cacheKey = $"{cacheKey}:{moduleKey.StringKey}";
                }

                // A missing dictionary, missing key or empty text falls through to system
                // resources, so tenant text overrides only where it has a value.
                if (_memoryCache.TryGetValue(cacheKey, out ReadOnlyDictionary<string, string> dic) &&
                    dic != null && dic.TryGetValue(resourceKey, out string value) && !string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }

            return await GetResourceByKeyFromSysResourceAsync(moduleKey, resourceKey, lang);
        }

        /// <summary>
        /// !可能为null,只代表当前资源在Redis中FromSyReKey_C中没有
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <param name="lang"></param>
        /// <param name="moduleKey"></param>
        /// <returns></returns>
        async Task<string> GetResourceByKeyFromSysResourceAsync(ModuleKey moduleKey, string resourceKey, string lang)
        {
            await _memoryCache.GetOrCreateAsync($"CHECK_VERSION_FROM_REDIS:PUBLIC", async entry =>
            {
                entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(3);

                var versionKey = GetSysResourceBaseKey();

                _memoryCache.TryGetValue<string>(versionKey, out var mVersion);

                var rVersion = await _resourceVersions.GetResourceVersionFromRedis(versionKey);
                // When the Redis stamp differs from the remembered one, Compact(1) evicts every
                // entry of the system text cache so texts are re-read from Redis; an empty Redis
                // stamp leaves the cache as is.
                if (!string.IsNullOrEmpty(rVersion) && rVersion != mVersion)
                {
                    _sysResourceMemoryCache.Compact(1);

                    _memoryCache.Set(versionKey, rVersion);
                }

                return DateTime.Now;
            });


            var cacheKey = $"{lang}:{resourceKey}";

            if (!moduleKey.IsPublic)
            {
                cacheKey = $"{lang}:{moduleKey.StringKey}:{resourceKey}";
            }


            if (_sysResourceMemoryCache.TryGetValue(cacheKey, out string mValue))
            {
                return mValue;
            }

            var redisKey = GetSysResourceKey(lang);
            if (!moduleKey.IsPublic)
            {
                redisKey = $"{redisKey}:{moduleKey.StringKey}";
            }

            string result = null;
            try
            {
                // A Redis failure is logged and returns null without caching, so the next call
                // tries Redis again.
                result = await _directRedisClient.HashGetAsync(redisKey, resourceKey);

            }
            catch (Exception e)
            {
                LogEx.LogError(e);
                return result;
            }

            TimeSpan cacheexpiredTimeSpan;//一个LocalText 缓存时隙按照4小时基准,随机增加0到10分钟 ,防止资源在redis中丢失,服务又没有重启
            // Missing text is cached too, for 30 minutes, so repeated misses do not reach Redis
            // each time.
            if (string.IsNullOrWhiteSpace(result))
            {
                cacheexpiredTimeSpan = TimeSpan.FromMinutes(30);
            }
            else
            {
                // Four hours is 14400 seconds and Next(0, 600) adds 0 to 599 more, so entries
                // expire between 4:00:00 and 4:09:59; seeding from a new Guid gives each call its
                // own sequence.
                cacheexpiredTimeSpan = TimeSpan.FromSeconds((4 * 60 * 60 + new Random(Guid.NewGuid().GetHashCode()).Next(0, 600)));
            }



            //内存缓存资源文本,减少重复读取
            _sysResourceMemoryCache.Set(cacheKey, result, cacheexpiredTimeSpan);


            return result;
        }


        public async Task LoadUdfResourceToMemoryAsync(string ttid)
        {
            var versionKey = GetUdfResourceBaseKey(ttid);


            _memoryCache.TryGetValue<string>(versionKey, out var mVersion);

            var rVersion = await _resourceVersions.GetResourceVersionFromRedis(versionKey);
            // No stamp in Redis means nothing has been loaded for this tenant, and an equal stamp
            // means memory is current; both return without reading hashes.
            if (string.IsNullOrEmpty(rVersion)) return;

            if (rVersion == mVersion) return;

            try
            {
                foreach (var lang in SupportLanguages)
                {
                    var resourceKey = GetUdfResourceKey(ttid, lang);
                    var pubdir = await _directRedisClient.HashGetAllAsync(resourceKey);
                    // An empty or missing hash is not written, so an earlier dictionary in memory
                    // for that key stays in use.
                    if (pubdir != null && pubdir.Any())
                    {
                        var pubcacheDir = new ReadOnlyDictionary<string, string>(
                            new Dictionary<string, string>(pubdir, StringComparer.OrdinalIgnoreCase));
                        _memoryCache.Set(resourceKey, pubcacheDir);
                    }

                    var moduleSetKey = GetModuleSetKey(resourceKey);

                    var modules = await _directRedisClient.SetMembersAsync(moduleSetKey);

                    foreach (var module in modules)
                    {
                        var redisKey = resourceKey + ":" + module;

                        var dir = await _directRedisClient.HashGetAllAsync(redisKey);
                        if (dir == null || !dir.Any()) continue;

                        var cacheDir = new ReadOnlyDictionary<string, string>(
                            new Dictionary<string, string>(dir, StringComparer.OrdinalIgnoreCase));

                        _memoryCache.Set(redisKey, cacheDir);
                    }
                }

                // The stamp is remembered only after every language loaded; if anything throws, it
                // stays old and the next check three minutes later retries the load.
                _memoryCache.Set(versionKey, rVersion);
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }
        }

        /// <summary>
        /// 用在Reset
        /// </summary>
        /// <param name="resourceFunc"></param>
        /// <returns></returns>
        public async Task LoadSysResourceToRedisAsync(Func<ResourceBlock> resourceFunc, bool force = false)
        {
            // Only the zh-cn system hash length decides whether Redis already holds system text.
            var enLength = await _directRedisClient.HashLengthAsync(GetSysResourceKey("zh-cn"));

            //第一次启动
            if (enLength > 0 && !firstLoadSysResource && !force) return;

            var allSysResource = resourceFunc();

            // The language set is deleted before re-adding so it lists exactly the current
            // SupportLanguages.
            await _directRedisClient.KeyDeleteAsync(SysSupportLanguagesKey);
            await _directRedisClient.SetAddAsync(SysSupportLanguagesKey, SupportLanguages.ToArray());

            await loadResourceToRedisAsync(allSysResource, GetSysResourceKey, GetSysResourceBaseKey);
            firstLoadSysResource = false;
        }

        public async Task LoadUdfResourceToRedisAsync(string ttid,ResourceBlock udfResource)
        {
            await loadResourceToRedisAsync(udfResource, lang => GetUdfResourceKey(ttid, lang), () => GetUdfResourceBaseKey(ttid));
        }


        /// <summary>
        /// Languages in the block but not in SupportLanguages are skipped. For each written
        /// language the module set is cleared and rebuilt from this block, and hashes get a
        /// 720-hour (30-day) expiry. The version stamp is written last, so readers that see the new
        /// stamp find the new texts.
        /// </summary>
        async Task loadResourceToRedisAsync(ResourceBlock resource, Func<string, string> resourceKeyFun, Func<string> versionKeyFun)
        {
            foreach (var lang in SupportLanguages)
            {
                if (resource.TryGetValue(lang, out var resourceModule))
                {
                    var resourceKey = resourceKeyFun(lang);

                    var moduleSetKey = GetModuleSetKey(resourceKey);

                    await _directRedisClient.KeyDeleteAsync(moduleSetKey);


                    foreach (var fieldTextDic in resourceModule)
                    {
                        var commonTexts = fieldTextDic.Value;

                        var redisKey = resourceKeyFun(lang);

                        if (!fieldTextDic.Key.IsPublic)
                        {
                            redisKey = redisKey + ":" + fieldTextDic.Key.StringKey;
                        }

                        await _directRedisClient.HashMSetAsync(redisKey, commonTexts, TimeSpan.FromHours(720), true);

                        //必须是非Public的时候才会把Module放到Set里面
                        if (!fieldTextDic.Key.IsPublic)
                        {
                            await _directRedisClient.SetAddAsync(moduleSetKey, fieldTextDic.Key.StringKey);
                        }
                    }
                }
            }
            // Readers compare stamps only for equality, so any new timestamp triggers a reload.
            var version = DateTime.Now.ToString("yyyyMMddHHmmss");

            await _resourceVersions.SetResourceVersionToRedis(versionKeyFun(), version);
        }

    }
}
