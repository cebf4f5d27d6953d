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
        static readonly ConcurrentDictionary<Type, object> poolFactory = new ConcurrentDictionary<Type, object>();
        
        /// <summary>
        /// 根据 URL 获取Api对应的工厂
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="url"></param>
        /// <returns></returns>
        public static T GetApiFactory<T>(string url)
        {
            // The pool is keyed by interface type only. Every URL for the same interface shares
            // one proxy instance.
            Type interfaceType = typeof(T);
            object mProxy = null;
            if (!poolFactory.TryGetValue(interfaceType, out mProxy))
            {
                mProxy = WebApiInvokeProxy<T>.Create();
                poolFactory.TryAdd(interfaceType, mProxy);
            }
            // Runs on every call, so the shared proxy takes the URL of the latest caller.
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
