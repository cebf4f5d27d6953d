/*
 * Loads the framework's XML configuration once and serves typed settings from it, each with a
 * fallback when its element or attribute is absent. InitXmlDocumentFunction tries the local file,
 * then the config center, then a cached copy that InitIntoCache writes. The result is held in a
 * lazy XmlDocument, and a second lazy XElement is built from that document. Getters use either
 * XPath "//" on the document, which finds an element at any depth, or XElement.Element, which sees
 * only children of the root. The grid-encode flag, the login settings and the file-exists check
 * are computed once and never refreshed by HotReloadConfig.
 */
using Allevik.FrameWorkCore.Cache;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml;
using Allevik.FrameWorkCore.Utility;
using System;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.EmailEx;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using System.Threading;
using Microsoft.Extensions.Logging;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib;
using Allevik.Framework.Core.StandardLib.CommonModels;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// Allevik Core 相关配置
    /// </summary>
    public class AllevikFrameWorkCoreConfig
    {
        /// <summary>
        /// 系统启动日期
        /// </summary>
        public readonly static DateTime SystemUpDate = DateTime.Now;

        /// <summary>
        /// Read once in the static constructor; false when the node is missing, not a boolean, or
        /// the config cannot load.
        /// </summary>
        private readonly static bool _isEnableGridHtmlEncode;

        /// <summary>
        /// Config config
        /// </summary>
        private static Lazy<XmlDocument> ConfigXmlDocument = new Lazy<XmlDocument>(InitXmlDocumentFunction, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Caches the file-existence check as "Y" or "N", with the empty string meaning not yet
        /// checked. After the first check, a file added or deleted later is not noticed.
        /// </summary>
        private static string configIsLocal = "";

        /// <summary>
        /// XML自定义文本内容
        /// </summary>
        private static Lazy<XElement> ConfigXElement = new Lazy<XElement>(InitXElementFunction, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// 定义Allevik.FrameWorkCore.config的csh存储key
        /// </summary>
        public const string cacheKeyXmlDocument = "cacheKeyXmlDocument";

        /// <summary>
        /// The local config file in the application base directory; it is the first load source and
        /// the file InitIntoCache pushes to the cache.
        /// </summary>
        private static string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Allevik.FrameWorkCore.config");

        /// <summary>
        /// Null until GetLoginSettings first runs; afterwards that same instance is returned for
        /// the life of the process.
        /// </summary>
        private static ComboxClass<long, long> _loginSettings;

        /// <summary>
        /// Static field initializers run before this body, so configFilePath and both lazies exist
        /// when GetConfigXml is called here, and that call triggers the first config load. A load
        /// failure is logged and swallowed, so type initialization itself does not fail.
        /// </summary>
        static AllevikFrameWorkCoreConfig()
        {
            bool enableFlag = false;
            try
            {
                XmlNode node = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode("//IsEnableGridHtmlEncode");
                if (node != null && node.Attributes["value"] != null && bool.TryParse(node.Attributes["value"].Value, out enableFlag))
                {
                    _isEnableGridHtmlEncode = enableFlag;
                }
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }
            // Assigned on every path, so the field is false unless the value parsed as true.
            _isEnableGridHtmlEncode = enableFlag;
        }

        /// <summary>
        /// 获取邮件发送配置
        /// </summary>
        /// <returns></returns>
        public static MailConfig GetMailConfig()
        {
            // Only the first MailConfig node is read. xml[0] is null when no node exists, and
            // int.Parse throws when Port is missing or not an integer; the other attributes come
            // back null when absent.
            XmlNodeList xml = GetConfigXml().SelectNodes("//MailConfig");

            return new MailConfig
            {
                From = xml[0].Attributes["From"]?.Value,
                Port = int.Parse(xml[0].Attributes["Port"]?.Value),
                UserName = xml[0].Attributes["UserName"]?.Value,
                Pwd = xml[0].Attributes["Pwd"]?.Value,
                Smtp = xml[0].Attributes["Smtp"]?.Value,
                TopErrorTo = xml[0].Attributes["TopErrorTo"]?.Value,
                SecurityMode = xml[0].Attributes["SecurityMode"]?.Value
            };

        }

        /// <summary>
        /// 预加载Core XML配置系统到Cache 中,方便后续取数据时直接从Cache中获取
        /// </summary>
        public static void InitIntoCache()
        {
            try
            {
                ICache _cache = CacheManager.GetCache();
                var xmldoc = new XmlDocument();
                xmldoc.Load(configFilePath);
                // Stores the file's markup as a string under cacheKeyXmlDocument for
                // CacheManager.LongTimeSpan. Hosts with no local file and no config-center entry
                // load this copy. The file is read directly here, bypassing the lazy document.
                _cache.Set(cacheKeyXmlDocument, xmldoc.InnerXml, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
            catch (Exception ex)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.InitIntoCache", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 获取ORale的服务器实例名称
        /// 没配置默认为scm
        /// </summary>
        /// <returns></returns>
        public static string GetOracleInstance()
        {
            try
            {
                XmlNodeList list = GetConfigXml().SelectNodes("//OracleInstance");
                // Falls back to "scm" when the node or its Value attribute is missing. Attribute
                // lookup is case-sensitive, and the casing differs across elements (Value here,
                // value for others).
                if (list == null || list.Count == 0 || list[0].Attributes == null || list[0].Attributes["Value"] == null)
                {
                    return "scm";
                }
                else
                {
                    return list[0].Attributes["Value"].Value;
                }
            }
            catch (Exception ex)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetOracleInstance", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 获得Allevik.FrameWorkCore.config 配置
        /// </summary>
        /// <returns></returns>
        public static XmlDocument GetConfigXml()
        {
            try
            {
                // A Lazy in ExecutionAndPublication mode caches an exception thrown by its
                // factory, and IsValueCreated stays false. So before the first load, or after a
                // failed one, HotReloadConfig swaps in fresh lazies and the next Value retries the
                // whole load. Any failure is wrapped in a new Exception.
                if (ConfigXmlDocument.IsValueCreated)
                {
                    return ConfigXmlDocument.Value;
                }
                HotReloadConfig();
                return ConfigXmlDocument.Value;

            }
            catch (Exception ex)
            {
                throw new Exception("无法加载 Allevik.frameworkCore.config文件,详细错误参看控制台日志", ex);
            }
        }

        internal static void HotReloadConfig()
        {
            // Both lazies are replaced together because the XElement is built from the document;
            // keeping the old XElement would keep serving the previous content.
            ConfigXmlDocument = new Lazy<XmlDocument>(InitXmlDocumentFunction, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
            ConfigXElement = new Lazy<XElement>(InitXElementFunction, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);
        }

        /// <summary>
        /// 获得Allevik.FrameWorkCore.config 配置
        /// </summary>
        /// <returns></returns>
        public static XElement GetConfigXElement()
        {
            // Same retry pattern as GetConfigXml: an unbuilt or failed lazy is replaced before
            // reading. Building it calls GetConfigXml, so the document loads first.
            if (ConfigXElement.IsValueCreated)
            {
                return ConfigXElement.Value;
            }
            else
            {
                ConfigXElement = new Lazy<XElement>(InitXElementFunction, LazyThreadSafetyMode.ExecutionAndPublication);
                return ConfigXElement.Value;
            }
        }

        public static bool ConfigFileIsExist()
        {
            if (string.IsNullOrEmpty(configIsLocal))
            {
                configIsLocal = File.Exists(configFilePath) ? "Y" : "N";
            }
            return configIsLocal == "Y";
        }

        /// <summary>
        /// 获取配置的 Api Url
        /// </summary>
        /// <param name="apiName"></param>
        /// <returns></returns>
        public static string GetApiUrl(string apiName)
        {
            // Returns only the address, or null when no url entry matches.
            return GetApiUrlEx(apiName)?.v1;
        }

        /// <summary>
        /// 获取配置的 Api Url
        /// </summary>
        /// <param name="apiName"></param>
        /// <returns></returns>
        public static ComboxClass<string, bool> GetApiUrlEx(string apiName)
        {
            ComboxClass<string, bool> output = new ComboxClass<string, bool>();

            XElement xml = GetConfigXElement();
            // Names match case-insensitively through ToUpper, so apiName "tms" finds Name="TMS",
            // and the first match wins. Every url element must carry a Name attribute, because its
            // Value is read without a null check.
            if (xml.Element("AllevikAPI") != null && xml.Element("AllevikAPI").Elements("url") != null && xml.Element("AllevikAPI").Elements("url").Any(a => a.Attribute("Name").Value.ToUpper() == apiName.ToUpper()))
            {
                List<XElement> list = xml.Element("AllevikAPI").Elements("url").Where(a => a.Attribute("Name").Value.ToUpper() == apiName.ToUpper()).ToList();

                // Reads the attribute spelled Adress, which throws when it is missing. v2 is set
                // to true only when EnableApi equals "true" in any case; otherwise it is left
                // untouched.
                output.v1 = list[0].Attribute("Adress").Value;

                if (list[0].Attribute("EnableApi")?.Value?.ToLower() == "true")
                {
                    output.v2 = true;
                }
            }
            return output;
        }
        /// <summary>
        /// 获取允许跨站的请求源白名单
        /// </summary>
        /// <returns></returns>
        public static string[] GetCrossSiteWhiteList()
        {

            // Lowercased and split on ';' with empty pieces dropped, so "A.com;;b.com" gives
            // ["a.com", "b.com"]. Returns null, not an empty array, when the attribute is missing
            // or empty.
            string whiteListStr = GetConfigXElement()?.Element("CrossSiteWhiteList")?.Attribute("value")?.Value?.ToLower();
            if (!string.IsNullOrEmpty(whiteListStr))
            {
                return whiteListStr.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            }
            return null;
        }

        /// <summary>
        /// 获取同源请求跨域验证放行白名单
        /// </summary>
        /// <returns></returns>
        public static string[] GetSameOriginIgnoreWhiteList()
        {
            // Collects the Address attribute of each Url child with its case kept. Distinct
            // removes exact duplicates only, and an absent section gives an empty array.
            List<string> result = new List<string>();
            XElement xml = GetConfigXElement();
            //添加IPaas地址
            if (xml.Element("SameOriginIgnoreWhiteList") != null && xml.Element("SameOriginIgnoreWhiteList").Elements("Url") != null)
            {
                List<XElement> ipaasList = xml.Element("SameOriginIgnoreWhiteList").Elements("Url").ToList();
                foreach (XElement item in ipaasList)
                {
                    result.Add(item.Attribute("Address").Value);
                }
            }

            return result.Distinct().ToArray();
        }

        public static CorsConfig GetCorsConfig()
        {
            CorsConfig output = new CorsConfig();
            XElement xml = GetConfigXElement();
            // Parsed like GetCrossSiteWhiteList, but an absent value yields an empty list instead
            // of null.
            string whiteListStr = xml?.Element("Cors")?.Attribute("whiteList")?.Value?.ToLower();
            if (whiteListStr.IsNotNullOrEmpty())
            {
                output.WhiteList = whiteListStr.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            else
            {
                output.WhiteList = new List<string>();
            }

            string mode = xml?.Element("Cors")?.Attribute("mode")?.Value;
            // The mode name matches CorsMode case-insensitively; a missing or unrecognized value
            // falls back to Loose.
            if (mode.IsNotNullOrEmpty() && Enum.TryParse(mode, true, out CorsMode modeVal))
            {
                output.Mode = modeVal;
            }
            else
            {
                output.Mode = CorsMode.Loose;
            }

            return output;
        }

        /// <summary>
        /// 获得地图KEY
        /// 中文 ，英文
        /// </summary>
        /// <returns></returns>
        public static ComboxClass<string, string> GetMapKey()
        {
            // Each attribute that is absent or empty falls back to its fixed default string, so
            // neither returned value is ever null or empty.
            XElement mapKeyElement = GetConfigXElement().Element("MapKey");
            ComboxClass<string, string> result = new ComboxClass<string, string>();
            if (mapKeyElement != null)
            {
                if (mapKeyElement.Attribute("baidu") != null)
                {
                    result.v1 = mapKeyElement.Attribute("baidu").Value;
                }

                if (mapKeyElement.Attribute("google") != null)
                {
                    result.v2 = mapKeyElement.Attribute("google").Value;
                }
            }
            if (string.IsNullOrEmpty(result.v1))
            {
                result.v1 = "YOUR_BAIDU_MAP_KEY";
            }

            if (string.IsNullOrEmpty(result.v2))
            {
                result.v2 = "YOUR_GOOGLE_MAP_KEY";
            }
            return result;
        }

        /// <summary>
        /// 获得地图帐户信息（用于API访问）
        /// </summary>
        /// <returns></returns>
        public static ComboxClass<string, string, string, string> GetMapAccountKey()
        {
            // Same fallback rule as GetMapKey over four attributes; the first two results equal
            // GetMapKey's.
            XElement mapKeyElement = GetConfigXElement().Element("MapKey");
            ComboxClass<string, string, string, string> result = new ComboxClass<string, string, string, string>();
            if (mapKeyElement != null)
            {
                if (mapKeyElement.Attribute("baidu") != null)
                {
                    result.v1 = mapKeyElement.Attribute("baidu").Value;
                }

                if (mapKeyElement.Attribute("google") != null)
                {
                    result.v2 = mapKeyElement.Attribute("google").Value;
                }

                if (mapKeyElement.Attribute("amap") != null)
                {
                    result.v3 = mapKeyElement.Attribute("amap").Value;
                }

                if (mapKeyElement.Attribute("amapSecurityKey") != null)
                {
                    result.v4 = mapKeyElement.Attribute("amapSecurityKey").Value;
                }
            }
            if (string.IsNullOrEmpty(result.v1))
            {
                result.v1 = "YOUR_BAIDU_MAP_KEY";
            }

            if (string.IsNullOrEmpty(result.v2))
            {
                result.v2 = "YOUR_GOOGLE_MAP_KEY";
            }
            if (string.IsNullOrEmpty(result.v3))
            {
                result.v3 = "YOUR_AMAP_KEY_1,YOUR_AMAP_KEY_2";
            }
            if (string.IsNullOrEmpty(result.v4))
            {
                result.v4 = "YOUR_AMAP_SECURITY_KEY";
            }
            return result;
        }

        /// <summary>
        /// 根据语言获取地图KEY
        /// </summary>
        /// <returns></returns>
        public static string GetMapKeyByLg()
        {
            // Only the exact lowercase "zh-cn" selects the first key; any other language,
            // including null, gets the second.
            string userLg = UserContext.GetUserLanguages();
            var result = GetMapAccountKey();
            if (userLg == "zh-cn")
            {
                return result.v1;
            }
            return result.v2;
        }

        public static string GetSSOLoginUrl()
        {
            XElement xml = GetConfigXElement();
            // Null when the element or its Value attribute is missing.
            if (xml.Element("SSOLoginUrl") != null)
            {
                XElement ssoUrlConfig = xml.Element("SSOLoginUrl");
                if (ssoUrlConfig.Attribute("Value") != null)
                {
                    return ssoUrlConfig.Attribute("Value").Value;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取DB Slave 配置
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetDbSlaveConfigInXml()
        {
            try
            {
                XElement xml = GetConfigXElement();
                Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
                // Each DBSlave becomes one entry keyed "Name,DBType,MasterIP". For example,
                // Name="main", DBType="mysql", MasterIP="m1", SlaveIP="s1" gives key
                // "main,mysql,m1" mapped to ["s1"].
                if (xml.Element("DBSlaveConfig") != null && xml.Element("DBSlaveConfig").Elements("DBSlave") != null)
                {
                    List<XElement> dbSlaves = xml.Element("DBSlaveConfig").Elements("DBSlave").ToList();
                    foreach (XElement dbSlave in dbSlaves)
                    {
                        // Rejecting commas means the split below always yields a single slave. A
                        // missing attribute, or two entries producing the same key (Dictionary.Add
                        // throws), ends in an exception. That exception is written through
                        // LogErrorLocalFile and rethrown.
                        if (dbSlave.Attribute("SlaveIP").Value.Contains(","))
                        {
                            throw new BusinessException("Not Support More than one slave Database");
                        }

                        result.Add(dbSlave.Attribute("Name").Value + "," + dbSlave.Attribute("DBType").Value + "," + dbSlave.Attribute("MasterIP").Value, dbSlave.Attribute("SlaveIP").Value.Split(',').ToList());
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml", ex);
                throw ex;
            }
        }

        /// <summary>
        /// 从Core config 获取TMS API 地址
        /// </summary>
        /// <returns></returns>
        public static string GetTMSApiUrl()
        {
            return GetApiUrl("TMS");
        }

        public static string GetApps()
        {
            return null;
        }

        public static bool WebWorkIsConfig()
        {
            XElement xml = GetConfigXElement();
            // Elements returns an empty sequence rather than null, so this is true whenever a
            // WebWorkServer element exists, even with no WebWork children. The chosen mode is
            // logged on every call.
            if (xml.Element("WebWorkServer") != null && xml.Element("WebWorkServer").Elements("WebWork") != null)
            {
                LogEx.LogInfo("WebWork使用集中配置");
                return true;
            }
            else
            {
                LogEx.LogInfo("WebWork使用本地配置");
                return false;
            }
        }

        public static bool MessageIsConfig()
        {
            XElement xml = GetConfigXElement();
            // Same rule as WebWorkIsConfig, applied to MessageServer.
            if (xml.Element("MessageServer") != null && xml.Element("MessageServer").Elements("Message") != null)
            {
                LogEx.LogInfo("Message使用集中配置");
                return true;
            }
            else
            {
                LogEx.LogInfo("Message使用本地配置");
                return false;
            }
        }

        public static ComboxClass<long, long> GetLoginSettings()
        {
            // The result is cached even when the node is missing or loading failed, so the -1
            // values then persist for the life of the process; HotReloadConfig does not clear it.
            if (_loginSettings != null)
            {
                return _loginSettings;
            }
            // -1 in either slot means not configured.
            _loginSettings = new ComboxClass<long, long>()
            {
                v1 = -1,
                v2 = -1
            };
            try
            {
                XmlNode node = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode("//LoginSettings");
                if (node != null)
                {
                    long loginTimeOut = -1;
                    long activeTimeOut = -1;

                    // Hours become 100-nanosecond ticks at 60*60*1000*10000 = 36,000,000,000 per
                    // hour (TimeSpan.TicksPerHour), so LoginTimeOut="2" gives 72,000,000,000. An
                    // unparsable value leaves -1.
                    if (node.Attributes["LoginTimeOut"] != null && long.TryParse(node.Attributes["LoginTimeOut"].Value, out loginTimeOut))
                    {
                        //小时转 成 100纳秒 
                        _loginSettings.v1 = loginTimeOut * 60 * 60 * 1000 * 10000;
                    }

                    if (node.Attributes["ActiveTimeOut"] != null && long.TryParse(node.Attributes["ActiveTimeOut"].Value, out activeTimeOut))
                    {
                        //小时转 成 100纳秒 
                        _loginSettings.v2 = activeTimeOut * 60 * 60 * 1000 * 10000;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }

            return _loginSettings;
        }

        /// <summary>
        /// Cookie选项是否启用Secure
        /// </summary>
        /// <returns></returns>
        public static bool IsSecureConnection()
        {
            bool isSecure = false;
            try
            {
                // The HttpCookie Secure attribute is consulted only when HasHttpContext and
                // IsHttps both hold. Otherwise the answer is false, and it is also false when the
                // attribute is missing or unparsable.
                if (AllevikHttpContextFactory.Context.HasHttpContext() && AllevikHttpContextFactory.Context.IsHttps())
                {
                    XmlNode node = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode("//HttpCookie");


                    if (node != null && node.Attributes["Secure"] != null && bool.TryParse(node.Attributes["Secure"].Value, out isSecure))
                    {
                        return isSecure;
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return isSecure;
            }
            return isSecure;
        }

        /// <summary>
        /// Cookie是否设置RootDomain
        /// </summary>
        /// <returns></returns>
        public static bool IsCookieSetRootDomain()
        {
            // Starts true, so a missing node or attribute, or a failure before parsing, returns
            // true. An attribute that is present but not a boolean returns false, because a failed
            // TryParse overwrites isSecure with false.
            bool isSecure = true;
            try
            {
                XmlNode node = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode("//IsCookieSetRootDomain");




                if (node != null && node.Attributes["Value"] != null && bool.TryParse(node.Attributes["Value"].Value, out isSecure))
                {
                    return isSecure;
                }

            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return isSecure;
            }
            return isSecure;
        }

        public static bool IsEnableGridHtmlEncode()
        {
            // Fixed when the type was initialized; reloading the config does not change it.
            return _isEnableGridHtmlEncode;
        }

        public static List<string> GetFtpFileFilter()
        {
            string value = "";
            // The element is looked up directly under the root. The value is lowercased and split
            // on ',' with no trimming or empty removal, so "Jpg, PNG" gives ["jpg", " png"]. An
            // absent or empty value uses the built-in extension list.
            XElement xml = GetConfigXElement().Element("UploadFileFilter");
            
            if (xml != null && xml.Attribute("value") != null)
            {
                value = xml.Attribute("value").Value;
            }
            if (string.IsNullOrEmpty(value))
            {
                value = "xls,xlsx,txt,jpg,gif,rar,csv,pdf,png,jpeg,doc,docx,heic,frx,bmp,rtf,tif,tiff,mp3,mp4,m4a,amr,wav,pma,aac,wps,msg,edi,odt,dot,jfif,zip,ppt,7z,tmp,xml,ico";
            }
            return value.ToLower().Split(',').ToList();
        }


        #region 私有方法

        /// <summary>
        /// 加载Xml Element
        /// </summary>
        /// <returns></returns>
        private static XElement InitXElementFunction()
        {
            var xmlDoc = GetConfigXml();
            // CreateNavigator starts at the document node, so ReadSubtree covers the whole
            // document and XElement.Load returns its root element.
            var xml = XElement.Load(xmlDoc.CreateNavigator().ReadSubtree());
            return xml;
        }

        /// <summary>
        /// 读取XML配置文件
        /// </summary>
        /// <returns></returns>
        private static XmlDocument InitXmlDocumentFunction()
        {
            // Sources are tried in a fixed order and the first that succeeds wins: the local file,
            // then the config center under two alternative keys, then the string InitIntoCache
            // stored. If none yields content, an exception is thrown.
            try 
            {
                string configValue = "";
                // step 1 读取本地配置文件
                if (ConfigFileIsExist())
                {
                    LogEx.LogConsoleInfo($"Allevik config 从本地文件加载，地址: {configFilePath}");
                    var document = new XmlDocument();
                    document.Load(configFilePath);
                    return document;
                }

                // step 2 读取配置中心解配置文件
                if (StandardToolFactory.ToolInstanst.ReadQtConfigFromConfigCenter("scm_allevik_config", "scm_config", out configValue) ||
                    StandardToolFactory.ToolInstanst.ReadQtConfigFromConfigCenter("scm_allevik_config", "scm-config", out configValue))
                {
                    LogEx.LogConsoleInfo("Allevik config 从配置中心加载");
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(configValue.ToString());
                    return xDoc;
                }

                //step 3 读取Redis 配置文件
                var cacheValue = CacheManager.GetCache().Get<string>(cacheKeyXmlDocument,true);
                if (cacheValue != null) 
                {
                    LogEx.LogConsoleInfo("Allevik config 从Redis加载");
                    var xDoc = new XmlDocument();
                    xDoc.LoadXml(cacheValue);
                    return xDoc;
                }

                throw new Exception("无法加载 Allevik.frameworkCore.config文件,Redis Key:cacheKeyXmlDocument,内容为空");

            }
            catch (Exception ex) 
            {
                // Errors go to ILoggerFactory when a work context exists, otherwise to the
                // console. In both cases they then go to the console-error and local-file logs
                // before being rethrown, and the enclosing Lazy keeps the exception until
                // GetConfigXml replaces it.
                var _logger = Allevik.Framework.AllevikContexts.Context.CurrentWorkContext?.Resolve<Microsoft.Extensions.Logging.ILoggerFactory>();
                if (_logger != null)
                {
                    _logger.CreateLogger("InitXmlDocumentFunction").LogError(ex, "无法加载 Allevik.frameworkCore.config文件");
                }
                else
                {
                    Console.WriteLine($"警告(InitXmlDocumentFunction):AllevikContexts.Context.CurrentWorkContext为null, 无法解析ILoggerFactory对象");
                }


                LogEx.LogConsoleError("无法加载 Allevik.frameworkCore.config文件，详细错误信息参考错误文本日志");

                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetConfigXml", ex);
                throw ex;
            }

        }

        #endregion

        /// <summary>
        /// 从Core config中获取公共代理配置信息
        /// </summary>
        /// <returns></returns>
        public static AllevikHttpProxy GetHttpProxy()
        {
            XElement xml = GetConfigXElement();
            if (xml?.Element("HttpProxy") != null)
            {
                // The address is lowercased; the user name and password keep their case. Returns
                // null when no HttpProxy element exists.
                String ip = xml.Element("HttpProxy").Attribute("IPAddress")?.Value?.ToLower();
                String userName = xml.Element("HttpProxy").Attribute("UserName")?.Value;
                String pwd = xml.Element("HttpProxy").Attribute("Password")?.Value;

                // Attributes that are absent leave the matching property null.
                return new AllevikHttpProxy()
                {
                    IPAddress = ip,
                    UserName = userName,
                    Password = pwd
                };
            }
            return null;
        }
    }
}
