/*
 * Resolves where a remote service contract is hosted and builds a client for it. GetConfigView
 * finds a RemotingConfigView for contract type T through a chain of sources and throws if none has
 * one. GetServiceInfo turns that config into an HTTP API client or a WCF channel, chosen by
 * UseApi. Factories come from pools, but each GetServiceInfo call returns a new info object.
 */
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Linq;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Api;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Wcf;
using System.ServiceModel;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client
{
    class FindService
    {

        public static RemotingConfigView GetConfigView<T>()
        {
            string _TypeName = typeof(T).FullName;
            string _TN = typeof(T).Name;

            RemotingConfigView config = null;

            // The config center is queried by namespace, so every contract in one namespace gets
            // the same answer, and a hit skips all the local lookups below.
            config = Allevik.Framework.Core.StandardLib.InternalIOC.StandardToolFactory.ToolInstanst.GetApisUrlFromConfigCenter(typeof(T).Namespace);

            if (config != null)
            {
                return config;
            }
            // Local lookups go from full type name to bare type name, then to
            // GetRemotingConfigOnlyApi<T> when neither name is registered.
            if (RemoteConfig.IsExists(_TypeName))
            {
                config = RemoteConfig.GetRemotingConfig(_TypeName);
            }
            else if (RemoteConfig.IsExists(_TN))
            {
                config = RemoteConfig.GetRemotingConfig(_TN);
            }
            else
            {
                config = RemoteConfig.GetRemotingConfigOnlyApi<T>();
            }

            if (config == null)
            {
                string _OtherUrl = getOtherUrl(_TypeName);
                if (RemoteConfig.IsExists(_OtherUrl))
                {
                    config = RemoteConfig.GetRemotingConfig(_OtherUrl);
                }
            }


            if (config == null)
            {
                throw new Exception(C.R("找不到地址，请检查配置中是否有:") + _TypeName);
            }
            return config;
        }
        /// <summary>
        /// 获取远程服务信息：配置为API时返回ApiServerInfo，否则返回WcfServerInfo
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="config"></param>
        /// <returns></returns>
        public static IRemoteServiceInfo<T> GetServiceInfo<T>(RemotingConfigView config = null)
        {
            config = config ?? GetConfigView<T>();
            IRemoteServiceInfo<T> info = null;
            if (config.UseApi)
            {
                ApiServerInfo<T> api = new ApiServerInfo<T>(config.ApiUrl);
                api.Service = ApiFactoryPool.GetApiFactory<T>(config.ApiUrl);
                info = api;
            }
            else
            {
                ChannelFactory<T> cf = ChannelFactoryPool<T>.GetChannelFactory(config.Address);
                WcfServerInfo<T> si = new WcfServerInfo<T>(cf, config.Address);
                // The factory is pooled, but a new channel is opened for every call.
                si.Service = cf.CreateChannel();
                info = si;
            }

            return info;
        }


        /// <summary>
        /// Splits on '.', drops empty segments and trims every leading 'I' or 'i' from the
        /// second-to-last segment, so "A.IFoo.Bar" becomes "A.Foo.Bar". Null or single-segment
        /// input is returned as is.
        /// </summary>
        private static string getOtherUrl(string fullName)
        {
            string[] _Paths = fullName?.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            if (_Paths == null
                || _Paths.Length < 2)
            {
                return fullName;
            }
            _Paths[_Paths.Length - 2] = _Paths[_Paths.Length - 2].TrimStart("Ii".ToCharArray());

            return string.Join(".", _Paths);
        }
    }
}
