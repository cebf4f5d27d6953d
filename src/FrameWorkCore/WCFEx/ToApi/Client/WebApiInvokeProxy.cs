/*
 * Turns calls on interface T into JSON POST requests through a DispatchProxy. Invoke maps the
 * called method to a controller and action, gets the result from GetWcfApiResultUseCache, and
 * wraps it in a completed Task for async methods. Methods marked WcfApiLocalCache, on themselves
 * or on the handler type, are answered from copies kept in a static dictionary or in the logical
 * call context. Otherwise GetWcfApiResult posts the request through a named HttpClient, unwraps
 * the ApiResonse envelope, writes ref values back into the arguments and returns Data. Url and
 * TimeOut are set by ApiFactoryPool before the proxy is handed out.
 */
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client;
using Allevik.Framework.Core.StandardLib.WCFEx.ToApi.Client.Attributes;
using static Allevik.Framework.AllevikContexts;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Client
{
    /// <summary>
    /// 远程Api调用的Proxy，在远程数据驻留期间，用于代理执行当前调用的处理方法
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class WebApiInvokeProxy<T> : DispatchProxy
    {
        /// <summary>
        /// 代理对象
        /// </summary>
        protected Type _PorxyType { get; }


        /// <summary>
        /// 请求的Url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 请求超时
        /// </summary>
        public TimeSpan? TimeOut { get; set; }

        /// <summary>
        /// Static in a generic class, so every proxy for the same T shares it. Keys are the MD5
        /// hashes built in GetWcfApiResultUseCache.
        /// </summary>
        private static ConcurrentDictionary<string, WcfApiLocalCacheInfo> _HandlerResultCahce = new ConcurrentDictionary<string, WcfApiLocalCacheInfo>();

        private readonly ApiContextSender _ContextSender;

        /// <summary>
        /// 构造函数
        /// </summary>
        public WebApiInvokeProxy()
        {
            _PorxyType = typeof(T);
            _ContextSender = new ApiContextSender();
        }

        /// <summary>
        /// 创建Proxy代理对象
        /// </summary>
        /// <returns></returns>
        public static object Create()
        {
            // The object implements T and derives from WebApiInvokeProxy<T>, which is why
            // ApiFactoryPool can cast it to both.
            object proxy = System.Reflection.DispatchProxy.Create<T, WebApiInvokeProxy<T>>();
            return proxy;
        }

        /// <summary>
        /// Proxy模式 关键功能 . 
        /// 最终的处理方法，如果目标是WebApi  分析出Action和参数，然后发送至目的地址
        /// </summary>
        /// <param name="targetMethod"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            //获取方法 的【接口】和【Action】名称 
            var handlerMap = HandlerHelper.GetHandlerEndMap(_PorxyType, targetMethod);
            var request = new ApiRequest()
            {
                //WCF 没有Controller的概念  主要是WebApi 的一个概念 接口请求时 Controller/Action
                ControllerName = handlerMap.Controller,
                ActionName = handlerMap.Action,
                Params = args
            };
            var result = GetWcfApiResultUseCache(handlerMap, request, args);
            Type returnType = targetMethod.ReturnType;
            if (returnType == typeof(Task))
            {
                // The remote call has already finished synchronously here, so a plain Task is
                // returned as one already completed.
                return Task.CompletedTask;
            }
            else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // The remote call has already run synchronously, so any failure is thrown from
                // Invoke itself and not placed in a faulted task. Here the result is set on a
                // TaskCompletionSource of the map's RetrunType; for a Task<int> method that
                // returns 5, the caller gets a completed task holding 5.
                Type newTType = typeof(TaskCompletionSource<>).MakeGenericType(handlerMap.RetrunType);
                object newTInstance = Activator.CreateInstance(newTType);  //创建一个TaskCompletionSource<T>对象

                var setResultMethodInfo = newTType.GetMethod("SetResult"); //检索出TaskCompletionSource<T>对象的SetResult方法
                setResultMethodInfo.Invoke(newTInstance, new[] { result }); //调用TaskCompletionSource<T>对象的SetResult方法

                var propertyInfo = newTType.GetProperty("Task"); //检索出TaskCompletionSource<T>对象的Task属性
                var returnValue = propertyInfo.GetValue(newTInstance); ; //获取TaskCompletionSource<T>对象的Task属性的值
                return returnValue;
            }
            return result;
        }

        private static Object CloneResult(object instance,Type type)
        {
            // The JSON round trip gives a deep copy, so the cache and its callers don't hold the
            // same object.
            return JsonHelper.Deserialize(JsonHelper.Serialize(instance), type);
        }

        private object GetWcfApiResultUseCache(HandlerEndMap handlerMap, ApiRequest request, object[] args)
        {
            var wcfApiLocalCacheAttribute = GetWcfApiLocalCacheAttribute(handlerMap);
            // Void methods and methods without the attribute go to the server on every call.
            if (handlerMap.IsVoid || wcfApiLocalCacheAttribute == null)
            {
                return GetWcfApiResult(handlerMap, request, args);
            }
            // The key joins the handler type's full name, the user's TTID or GUEST, and the
            // serialized request, which holds the controller, the action and the arguments. The
            // same call by the same user therefore hits the same entry.
            var cacheKey = Md5Encrypt.Md5EncryptString(string.Join("_@_", handlerMap.Type.FullName, UserContext.IsLogin() ? UserContext.GetLoginUser().TTID : "GUEST", JsonHelper.Serialize(request)));
            WcfApiLocalCacheInfo info = null;
            if (wcfApiLocalCacheAttribute.Policy == WcfApiLocalCachePolicy.CALLCONTEXT)
            {
                //上下文策略
                info = CallContext.LogicalGetData(cacheKey) as WcfApiLocalCacheInfo;
            }
            else
            {
                _HandlerResultCahce.TryGetValue(cacheKey, out info);
            }
            object result = null;
            // The stored Value is a JSON copy made as RetrunType, so the exact-type check below
            // normally passes for a live entry.
            if (info != null && info.ExpireTime > DateTime.Now)
            {
                result = info.Value;
                if (result != null && result.GetType() == handlerMap.RetrunType)
                {
                    if (info.Attribute.Policy == WcfApiLocalCachePolicy.SLIDINGEXPIRATION)
                    {
                        // Sliding expiry resets from now on each hit. With TimeOut 60, a hit 50 s
                        // after storing moves the expiry to 110 s.
                        info.ExpireTime = DateTime.Now.AddSeconds(info.Attribute.TimeOut);
                    }
                    // info.Args is the array of the call that filled the entry, already updated
                    // with ref values. Copying it over the caller's array gives ref parameters the
                    // same values a real call would, but only when the lengths match.
                    if (info.Args != null && info.Args.Length > 0)
                    {
                        //因为将结果缓存在本地 并且带[Ref]的参数 需要被修改
                        if (args?.Length == info.Args.Length)
                        {
                            for (int i = 0, l = info.Args.Length; i < l; i++)
                            {
                                args[i] = info.Args[i];
                            }
                        }
                    }
                    return CloneResult(result, handlerMap.RetrunType);
                }
            }

            //将所有过期的缓存清空
            foreach (var key in _HandlerResultCahce.Where(item => item.Value == null || item.Value.ExpireTime <= DateTime.Now).Select(item => item.Key).ToArray())
            {
                // Each cache miss scans the whole static dictionary for expired or null entries.
                // Entries held in the call context are untouched.
                _HandlerResultCahce.TryRemove(key, out info);
            }
            result = this.GetWcfApiResult(handlerMap, request, args);
            // Null results are not cached, so a method returning null reaches the server every
            // time.
            if (result != null)
            {
                info = new WcfApiLocalCacheInfo()
                {
                    Attribute = wcfApiLocalCacheAttribute,
                    Args = args,
                    Value = CloneResult(result, handlerMap.RetrunType),
                    ExpireTime = DateTime.Now.AddSeconds(wcfApiLocalCacheAttribute.TimeOut)
                };
                if (wcfApiLocalCacheAttribute.Policy == WcfApiLocalCachePolicy.CALLCONTEXT)
                {
                    //上下文策略 前端发起的请求上下文不会跨多个控制器和多个线程，而非UI端的CTS（CallContext） 可以跨线程，所以 这里将过期时间设置为1天 清空由其他请求组成
                    info.ExpireTime = DateTime.Now.AddDays(1);
                    CallContext.LogicalSetData(cacheKey, info);
                }
                else
                {
                    WcfApiLocalCacheInfo oldInfo;
                    _HandlerResultCahce.TryRemove(cacheKey, out oldInfo);
                    // Removing and then adding replaces any stale entry. If another thread adds
                    // the key in between, TryAdd keeps that thread's entry.
                    _HandlerResultCahce.TryAdd(cacheKey, info);
                }
            }
            return result;
        }

        private WcfApiLocalCacheAttribute GetWcfApiLocalCacheAttribute(HandlerEndMap handlerMap)
        {
            // An attribute on the method takes precedence over one on the handler type.
            var wcfApiLocalCacheAttribute = handlerMap.Method?.GetCustomAttribute<WcfApiLocalCacheAttribute>();
            if (wcfApiLocalCacheAttribute == null)
            {
                wcfApiLocalCacheAttribute = handlerMap.Type?.GetCustomAttribute<WcfApiLocalCacheAttribute>();
            }
            return wcfApiLocalCacheAttribute;
        }

        /// <summary>
        /// 调用WebApi或者WCF接口
        /// </summary>
        /// <param name="handlerMap"></param>
        /// <param name="request"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private object GetWcfApiResult(HandlerEndMap handlerMap, ApiRequest request, object[] args)
        {
            // The request returned here is the one sent and logged. The cache key was computed
            // before this step.
            request = _ContextSender.BeforeSendRequest(request);
            var content = ""; //WCF 内容
            var resourceResultStatusCode = System.Net.HttpStatusCode.OK;
            string requestContent = JsonHelper.Serialize(request);
            try
            {
                var lang = UserContext.GetUserLanguages();

                // The client comes from IHttpClientFactory under the name ScmInternal. Disposing
                // it is fine because the factory owns the underlying handlers.
                using (var httpClient = Context.RootServiceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("ScmInternal"))
                {
                    if (TimeOut.HasValue)
                    {
                        httpClient.Timeout = TimeOut.Value;
                    }

                    // request
                    var req = new HttpRequestMessage(HttpMethod.Post, Url) 
                    {
                        Content = new StringContent(requestContent, Encoding.UTF8, "application/json"),
                    };
                    req.Headers.AcceptLanguage.TryParseAdd(lang);

                    // response
                    var resourceResult = httpClient.SendAsync(req).GetAwaiter().GetResult();

                    // A non-success status does not throw. The body is still read and judged by
                    // the envelope, and the code only appears in error text.
                    resourceResultStatusCode = resourceResult.StatusCode;
                    content = resourceResult.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            catch (HttpRequestException httpex)
            {
                // Transport failures become a BusinessException naming the URL, service and
                // action. An HttpClient timeout raises TaskCanceledException instead and takes the
                // next branch, which logs and rethrows it.
                var error = new StringBuilder();
                error.Append("Url: " + Url);
                error.Append(", Service:" + handlerMap.Controller + ", Action:" + handlerMap.Action + ", Message:" + httpex.Message);
                throw new BusinessException(error.ToString());
            }
            catch (Exception ex)
            {
                LogEx.LogError("WCFApi:请求未知异常", ex);
                throw;
            }

            var type = handlerMap.RetrunType; //真实返回值类型
            if (handlerMap.IsVoid)
            {
                // Void methods are decoded as ApiResonse<string>, and Invoke's caller discards the
                // value.
                type = typeof(string); //void 类型
            }

            // JSON body with ApiResonse
            var resultType = typeof(ApiResonse<>).MakeGenericType(type);
            // The as cast yields null when nothing usable was deserialized, and the check below
            // turns that into an error.
            var response = JsonHelper.Deserialize(content, resultType) as ApiResonseBase;

            // add log
            // trim params, remove spaces
            var replacedRequestContent = JsonHelper.Serialize(request);
            // Removes UserPass fields and ListApps arrays from the logged copy of the request. For
            // example, {"A":1,"UserPass":"x"} becomes {"A":1}.
            replacedRequestContent = Regex.Replace(replacedRequestContent, @",?\s*""UserPass""\s*:\s*""[^""]*""\s*?", "", RegexOptions.Multiline);
            replacedRequestContent = Regex.Replace(replacedRequestContent, @",?\s*""ListApps""\s*:\s*\[[\s\S]*?\]", "", RegexOptions.Multiline);
            replacedRequestContent = Regex.Replace(replacedRequestContent, @",(\s*[}\]])", "$1");  // fix end comma (both object and array)
            // A removed first member leaves a leading comma, as in {,"A":1}, which this turns back
            // into {"A":1}.
            replacedRequestContent = Regex.Replace(replacedRequestContent, @"([{\[]\s*),", "$1");  // fix head comma

            // Built on every call, but used only in the error messages below, together with the
            // raw body and the status code.
            var requestAddress = string.Format("{0},{1},TYPE: {2}, Content:{3},HttpStatusCode:{4}.", this.Url, replacedRequestContent, type.FullName, content, (int)resourceResultStatusCode);
            if (response == null)
            {
                throw new HttpRequestException(C.R("远程服务器返回信息错误,不能被正确的格式化！！！") + requestAddress);
            }

            if (!response.IsSucess)
            {
                // Rethrows the server's own exception when DeserializeException can rebuild it,
                // and otherwise throws a generic error carrying the request details.
                throw JsonHelper.DeserializeException(response) ?? new HttpRequestException(C.R("远程服务器返回错误！！！") + requestAddress);
            }

            if (response.Refs?.Length > 0)
            {
                foreach (var item in response.Refs)
                {
                    // Each returned ref value is converted to its declared parameter type and
                    // written into args at its index. This is how ref parameters reach the caller
                    // and the cached Args.
                    args[item.Index] = HandlerHelper.ConvertHandlerParam(handlerMap.Parames[item.Index].ParameterType, item.Value);
                }
            }
            // Data is read by reflection because the envelope's generic type is known only at
            // runtime.
            return HandlerHelper.GetPropertyValue(response, "Data");
        }
    }
}
