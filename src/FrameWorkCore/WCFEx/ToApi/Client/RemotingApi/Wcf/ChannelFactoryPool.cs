/*
 * Caches one WCF ChannelFactory per endpoint URL for each contract type T, and the static generic
 * class gives every T its own dictionary. A factory is built on first request with a
 * BasicHttpBinding whose timeouts all come from RemoteConfig.TimeOut, falling back to 15 minutes.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Wcf
{
    /// <summary>
    /// Wcf Server 连接工厂 线程池
    /// </summary>
    public static class ChannelFactoryPool<T>
    {
        /// <summary>
        /// WCF远程连接默认超时时间
        /// </summary>
        public static readonly TimeSpan timeout = new TimeSpan(0, 15, 0);
        /// <summary>
        /// 对象池
        /// </summary>
        private static ConcurrentDictionary<string, ChannelFactory<T>> poolFactory = new ConcurrentDictionary<string, ChannelFactory<T>>();

        /// <summary>
        /// 获取指定地址的WCF服务器连接
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static ChannelFactory<T> GetChannelFactory(string url)
        {
            ChannelFactory<T> channelFactory;
            // An existing factory is reused as is, so its binding settings are those in force when
            // the URL was first seen.
            if (poolFactory.TryGetValue(url, out channelFactory))
            {
                return channelFactory;
            }
            BasicHttpBinding basicHttpBinding = new BasicHttpBinding();
            basicHttpBinding.MaxBufferPoolSize = 52428800;
            // The received-message limit is int.MaxValue, so large responses don't hit the
            // binding's size quota.
            basicHttpBinding.MaxReceivedMessageSize = 2147483647;

            TimeSpan RemoteConfig_TimeOut = RemoteConfig.TimeOut ?? timeout;
            // All binding timeouts share one value: the configured AllevikServices timeout, or 15
            // minutes.
            basicHttpBinding.CloseTimeout = basicHttpBinding.CloseTimeout = basicHttpBinding.SendTimeout = basicHttpBinding.ReceiveTimeout = basicHttpBinding.OpenTimeout = RemoteConfig_TimeOut;
            EndpointAddress endpoint = new EndpointAddress(url);
            channelFactory = new ChannelFactory<T>(basicHttpBinding, endpoint);
            channelFactory.Endpoint.EndpointBehaviors.Add(new CPContentBehaver());


            // Two threads can build a factory for the same URL at once. The one whose TryAdd fails
            // drops its own factory and returns the stored one, so callers share one instance.
            if(!poolFactory.TryAdd(url,channelFactory))
            {
                poolFactory.TryGetValue(url, out channelFactory);
            }
          

            return channelFactory;
        }
    }
}
