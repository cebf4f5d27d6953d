using System;
using System.Collections.Concurrent;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Api
{
    /// <summary>
    /// API 远程方式 ，线程工厂池
    /// </summary>
    internal class ApiFactoryPool
    {
        /// <summary>
        /// API 远程方式的 默认超时时间
        /// </summary>
        public static readonly TimeSpan timeout = new TimeSpan(0, 15, 0);
        /// <summary>
        /// 对象池
        /// </summary>
        static readonly ConcurrentDictionary<Type, ConcurrentDictionary<string, object>> poolFactory = new ConcurrentDictionary<Type, ConcurrentDictionary<string, object>>();
        
        /// <summary>
        /// 根据 URL 获取Api对应的工厂
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <returns></returns>
        public static T GetApiFactory<T>(string url)
        {
            // The pool is keyed by interface type, then by URL. Each URL for the same interface has
            // its own proxy instance.
            Type interfaceType = typeof(T);
            var urlPool = poolFactory.GetOrAdd(interfaceType, _ => new ConcurrentDictionary<string, object>());
            object mProxy = urlPool.GetOrAdd(url ?? string.Empty, _ => WebApiInvokeProxy<T>.Create());
            // Runs on every call; the proxy belongs to this URL only.
            SetParameter();

            return (T)mProxy;

            // 设置Proxy 参数
            void SetParameter()
            {
                WebApiInvokeProxy<T> proxy = (WebApiInvokeProxy<T>)mProxy;
                proxy.Url = url;
                // The configured AllevikServices timeout wins over the 15 minute default.
                proxy.TimeOut = RemoteConfig.TimeOut ?? timeout;
            }
        }
    }
}
