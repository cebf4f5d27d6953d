/*
 * Hands out shared ICache instances keyed by a type name: each name is resolved with Type.GetType,
 * created once through its parameterless constructor and kept in a concurrent dictionary, so later
 * calls with that name get the same object. GetCache() with no argument uses a default name read
 * first from the framework's XML config file and otherwise from the DefaultCacheManager app
 * setting. That app setting is read in a static initializer, so the settings tool must work the
 * first time this class is touched.
 */
using System;
using System.Collections.Concurrent;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Cache;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.FrameWorkCore.Cache
{
    public static class CacheManager
    {
        /// <summary>
        /// These spans are public mutable statics that callers add to DateTime.Now when setting
        /// entries, so changing one affects every later Set that uses it.
        /// </summary>
        public static TimeSpan LoginUserDefaultTimeSpan = new TimeSpan(17, 0, 0); // 登录用户默认缓存17个小时
        public static TimeSpan LongTimeSpan = new TimeSpan(3650, 00, 00, 00);  //配置的布局信息等，缓存10年，按照没有不过期处理
        public static TimeSpan DefaultTimeSpan = new TimeSpan(17, 0, 0);   //对象默认过期时间为17小时
        /// <summary>
        /// TASK的默认过期时间 3小时
        /// </summary>
        public static TimeSpan TaskExTimeSpan = new TimeSpan(3, 0, 0);

        // 缓存实例字典表
        private static ConcurrentDictionary<String, ICache> cacheInstances = new ConcurrentDictionary<String, ICache>();
        // 默认缓存
        private static String _defaultCache = "";

        // 应用程序配置文件中的缓存对象
        private static String _defaultCacheManager = StandardToolFactory.ToolInstanst.GetAppSetting("DefaultCacheManager");

        public static ICache GetCache()
        {
            return GetCacheInternal(GetDefaultCache());
        }

        /// <param name="cacheManagerName"></param>
        /// <returns></returns>
        public static ICache GetCache(String cacheManagerName)
        {
            return GetCacheInternal(cacheManagerName);
        }

        /// <param name="cacheManagerName"></param>
        /// <returns></returns>
        private static ICache GetCacheInternal(String cacheManagerName)
        {

            // The name is also the type name to instantiate, so it must resolve through
            // Type.GetType, e.g. as an assembly-qualified name; a null or empty name goes straight
            // to the exception below.
            if (!string.IsNullOrEmpty(cacheManagerName))
            {
                ICache val;
                //从缓存字典表获取缓存对象
                if (!cacheInstances.TryGetValue(cacheManagerName, out val))
                {
                    //缓存字典表中不存在则添加
                    return cacheInstances.GetOrAdd(cacheManagerName, (key) =>
                    {
                        return (ICache)Activator.CreateInstance(Type.GetType(cacheManagerName));
                    });
                }
                return val;
            }

            throw new Exception(string.Format("Not supported cachemanager name: {0}", cacheManagerName));


        }

        /// <summary>
        /// The value is kept in _defaultCache only when non-empty, so an empty configuration is
        /// looked up again on every call; the XML path takes the first CacheConfiguration node's
        /// DefaultCacheManager attribute.
        /// </summary>
        private static String GetDefaultCache()
        {
            //_defaultCache存空则获取值
            if (string.IsNullOrEmpty(_defaultCache))
            {
                //是否存在AllevikFrameWorkCore.config.xml配置文件
                if (AllevikFrameWorkCoreConfig.ConfigFileIsExist())
                {
                    //保存AllevikFrameWorkCore.config.xml中默认share分区        
                    return _defaultCache = AllevikFrameWorkCoreConfig.GetConfigXml().SelectNodes("//CacheConfiguration")[0].Attributes["DefaultCacheManager"].Value;
                }
                else
                {
                    //保存配置文件中默认share分区                      
                    _defaultCache = _defaultCacheManager;
                    return _defaultCacheManager;
                }
            }
            else
            {
                return _defaultCache;
            }
        }
    }
}
