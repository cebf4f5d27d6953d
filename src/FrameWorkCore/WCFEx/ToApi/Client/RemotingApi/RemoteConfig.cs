/*
 * Reads remote-service settings from the framework's configuration XML and exposes them through
 * two lazily built values. The first builds a dictionary of RemotingConfigView from the
 * AllevikService nodes, keyed by Datacontract, and IsExists, GetRemotingConfig and
 * GetRemotingConfigOnlyApi read it. The second reads the optional Timeout of the AllevikServices
 * node, which the API and WCF factory pools use. Each value is parsed on its first access, so a
 * configuration error surfaces then and not at startup.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi
{
    /// <summary>
    /// 远程连接配置
    /// </summary>
    internal static class RemoteConfig
    {
        /// <summary>
        /// 远程配置
        /// </summary>
        static readonly Lazy<ConcurrentDictionary<string, RemotingConfigView>> _Config =
            new Lazy<ConcurrentDictionary<string, RemotingConfigView>>(InitRemoteConfig);

        /// <summary>
        /// 获取配置文件连接 超时时间
        /// </summary>
        static readonly Lazy<TimeSpan?> _TimeOut = new Lazy<TimeSpan?>(InitRemoteTimeOutConfig);

        /// <summary>
        /// Reading Value for the first time runs InitRemoteConfig. After that the dictionary is
        /// never reloaded, so later edits to the XML have no effect in this process.
        /// </summary>
        private static ConcurrentDictionary<string, RemotingConfigView> Config => _Config.Value;

        /// <summary>
        /// 配置项是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool IsExists(string key) => Config != null && Config.ContainsKey(key);

        /// <summary>
        /// WCF Api 配置连接Api获取数据超时时间
        /// 未配置时返回 null，由调用方使用默认超时时间 15分钟
        /// 如果在配置文件中存在 AllevikServices节点 以配置文件中 配置为准
        /// </summary>
        public static TimeSpan? TimeOut => _TimeOut?.Value;

        /// <summary>
        /// 通过Key获获取远程配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static RemotingConfigView GetRemotingConfig(string key)
        {
            RemotingConfigView remoteConfig = null;
            // If Config were null, the comparison would be null == false, which is false, so null
            // would be returned rather than throwing. A missing key makes TryGetValue return
            // false, and the exception follows.
            if (Config?.TryGetValue(key, out remoteConfig) == false)
            {
                throw new Exception(key + "," + C.R("在数据字典中不存在"));
            }
            return remoteConfig;
        }

        /// <summary>
        /// 获取命名空间下配置为走Api接口的配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static RemotingConfigView GetRemotingConfigOnlyApi<T>()
        {
            // Matches on the namespace followed by a dot, so a T in A.B matches the key A.B.Orders
            // but not A.BX.Orders. With no match, the default pair has a null Value. Dictionary
            // order is not defined, so if several keys match, the winner is not fixed.
            var item = Config.FirstOrDefault(x => x.Key.StartsWith(typeof(T).Namespace + ".") && x.Value.UseApi);
            return item.Value;
        }

        /// <summary>
        /// 初始化配置文件超时时间
        /// </summary>
        /// <returns></returns>
        private static TimeSpan? InitRemoteTimeOutConfig()
        {
            // Only the first AllevikServices node is read. A missing node or attribute gives null,
            // so callers fall back to their own default.
            var allevikServicesNode = AllevikFrameWorkCoreConfig.GetConfigXml()
                .SelectSingleNode("//AllevikServices");
            TimeSpan? autoTimeOut = null;
            if (allevikServicesNode?.Attributes?["Timeout"] != null)
            {
                //配置文件中 进行了超时配置
                var val = allevikServicesNode.Attributes["Timeout"].Value.Split(':');
                // Needs at least three colon-separated integers and ignores any extras. For
                // example, 00:01:30 gives 90 seconds and 1:2:3:4 gives 1h 2m 3s, while 90 or 00:01
                // throws.
                if (val.Length >= 3 && int.TryParse(val[0], out int h) && int.TryParse(val[1], out int m) && int.TryParse(val[2], out int s))
                {
                    autoTimeOut = new TimeSpan(h, m, s);
                }
                else
                {
                    // This is thrown inside the Lazy factory, so it reaches whoever first reads
                    // TimeOut. With the default Lazy mode, later reads rethrow the same exception.
                    throw new BusinessException("AllevikFrameWork.Config 中 AllevikServices 中 Timeout 节点配置错误，应该为 00:01:00 此格式");
                }
            }
            return autoTimeOut;
        }

        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <returns></returns>
        private static ConcurrentDictionary<string, RemotingConfigView> InitRemoteConfig()
        {
            // The descendant axis picks up every AllevikService element anywhere in the document.
            const string xpath = "//AllevikService";
            var nodes = AllevikFrameWorkCoreConfig.GetConfigXml().SelectNodes(xpath);
            ConcurrentDictionary<string, RemotingConfigView> dic = new ConcurrentDictionary<string, RemotingConfigView>();
            if (nodes != null && nodes.Count > 0)
            {
                foreach (XmlNode node in nodes)
                {
                    // Skips a Datacontract already present, so the first of any duplicate nodes
                    // wins.
                    if (node.Attributes != null && !dic.ContainsKey(node.Attributes["Datacontract"].Value))
                    {
                        const string key_datacontract = "Datacontract";
                        const string key_address = "Address";
                        const string key_apiUrl = "ApiUrl";
                        const string key_useapi = "UseApi";
                        // A missing attribute comes back as an empty string, so Address or ApiUrl
                        // can be empty but never null.
                        string datacontract = GetNodeAttribValue(node, key_datacontract);
                        string address = GetNodeAttribValue(node, key_address);
                        string apiUrl = GetNodeAttribValue(node, key_apiUrl);
                        bool useApi = ConvertString2Boolean(GetNodeAttribValue(node, key_useapi));
                        if (!dic.TryAdd(datacontract, new RemotingConfigView()
                        {
                            Address = address,
                            ApiUrl = apiUrl,
                            Datacontract = datacontract,
                            UseApi = useApi
                        }))
                        {
                            throw new ArgumentException(datacontract + "节点已存在！！");
                        }
                    }
                }
            }
            return dic;
        }

        private static string GetNodeAttribValue(XmlNode node, string key)
        {
            if (node.Attributes?[key] == null)
            {
                return string.Empty;
            }
            return node.Attributes[key].Value;
        }

        private static bool ConvertString2Boolean(string stringValue)
        {
            stringValue = stringValue ?? "";
            string _targetValue = stringValue.ToLower();
            // Lower-cases the value and then compares it, so YES, Y and 1 give true, while false,
            // 0, on or an absent attribute give false.
            if (_targetValue == "true" || _targetValue == "y" || _targetValue == "yes" || _targetValue == "是" ||
                _targetValue == "1")
            {
                return true;
            }
            return false;
        }
    }
}
