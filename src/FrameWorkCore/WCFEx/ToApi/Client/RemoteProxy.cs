/*
 * Turns a service contract interface into an object whose method calls are all forwarded to a
 * remote service. GetInstance caches one DispatchProxy per contract type in a process-wide
 * dictionary. Each proxy reads its RemotingConfigView once when built. On every call it fetches a
 * fresh client from FindService, invokes the method on it by reflection and closes it. Errors are
 * logged with contract, method and endpoint; all except business and fault exceptions are wrapped.
 */
using Allevik.Framework;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;
using Allevik.FrameWorkCore.Log;
using System;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi.Api;
using Allevik.FrameWorkCore.ExceptionEx;
using System.ServiceModel;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client
{
    public static class RemoteProxy
    {

        static readonly ConcurrentDictionary<Type, object> poolFactory = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// 获取Remote远程服务代理实例,只能是Generic IRemoteProxy
        /// </summary>
        /// <returns></returns>
        public static T GetInstance<T>()
        {

            Type _PorxyType = typeof(T);
            try
            {
                object proxy;
                // Two threads can both miss and build a proxy; TryAdd keeps the first, and the
                // other thread returns its own uncached one.
                if (!poolFactory.TryGetValue(_PorxyType, out proxy))
                {
                    proxy = RemoteProxyInvoke<T>.Create();//代理服务创建
                    poolFactory.TryAdd(_PorxyType,proxy);
                }

                return (T)proxy;
            }
            catch
            {
                // On failure the cached entry is dropped and one uncached proxy is built; if that
                // throws too, the exception reaches the caller.
                poolFactory.TryRemove(_PorxyType,out object _Value);
                LogEx.LogError("RemoteProxy:" + (_PorxyType?.FullName) + ",====>" + (_Value?.GetType()?.FullName));

                return RemoteProxyInvoke<T>.Create();
            }
        }
    }

    /// <summary>
    /// 远程调用服务的代理
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RemoteProxyInvoke<T> : System.Reflection.DispatchProxy
    {
        protected Type _PorxyType { get; }

        protected RemotingConfigView _Config;


        public RemoteProxyInvoke()
        {
            _PorxyType = typeof(T);
            // The config is resolved here once per proxy and reused for every call, so
            // GetConfigView throwing makes Create throw.
            _Config = FindService.GetConfigView<T>();
        }

        /// <summary>
        /// 创建调度实例
        /// </summary>
        /// <returns></returns>
        public static T Create()
        {
            return System.Reflection.DispatchProxy.Create<T, RemoteProxyInvoke<T>>();
        }


        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // This runs outside the try, so a failure while getting the client is neither logged
            // nor wrapped, and Close is not reached.
            IRemoteServiceInfo<T> info = FindService.GetServiceInfo<T>(_Config);

            try
            {

                object returnValue = targetMethod.Invoke(info.Service, args);

                return returnValue;
            }
            catch (Exception err)
            {
                string urlKey = _PorxyType.FullName + "," + targetMethod.Name + "," + (_Config.UseApi ? _Config.ApiUrl : _Config.Address);
                LogEx.LogError(ExceptionTool.GetSimpleErrorMsgByEFException(err) + "\r\n=====>[" + urlKey + "]");
                // MethodInfo.Invoke wraps exceptions thrown by the target in
                // TargetInvocationException, which is why the inner exception is checked too;
                // business and fault errors reach the caller as themselves.
                if (err is BusinessException || err is FaultException)
                {
                    throw;
                }
                else if (err.InnerException is BusinessException || err.InnerException is FaultException)
                {
                    throw err.InnerException;
                }
                throw new Exception(urlKey + "===>" + C.R("错误") + "," + C.R("错误编号") + ":" + LogEx.GetTransactionId(), err);
            }
            finally
            {
                info.Close();
               
            }
        }
    }
}
