/*
 * BindServiceTypes fills a routing table keyed by each HandlerEndMap's ToString, holding the map
 * and the type to instantiate. ProcessApiRequest reads an ApiRequest from the JSON body and looks
 * up its handler. It then starts the request context from the request's headers, converts the
 * parameters, invokes the method and writes an ApiResonse as JSON. Any failure, an unknown method
 * included, is logged and serialized into the same response shape.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework.WebApp;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;
using Allevik.FrameWorkCore.WCFEx.ToApi.Server.Handler;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Server
{
    /// <summary>
    /// /WcfApi 的服务端：按 Controller_Action 找到绑定的服务方法，转换参数并调用，回答 ApiResonse
    /// </summary>
    public static class ApiServerManager
    {
        /// <summary>
        /// Controller_Action -> (方法映射, 实现类型)
        /// </summary>
        private static readonly ConcurrentDictionary<string, Tuple<HandlerEndMap, Type>> handlers = new ConcurrentDictionary<string, Tuple<HandlerEndMap, Type>>();

        /// <summary>
        /// 绑定服务类型：实现类按其实现的每个接口登记；接口类型按自身及其基接口登记（实例从容器取）
        /// </summary>
        public static void BindServiceTypes(Type[] types)
        {
            foreach (Type type in types ?? new Type[0])
            {
                // An interface binds itself and its base interfaces; a class binds only the
                // interfaces it implements, so its other public methods are not reachable.
                foreach (Type contract in type.IsInterface ? type.GetInterfaces().Append(type) : type.GetInterfaces())
                {
                    foreach (MethodInfo method in contract.GetMethods())
                    {
                        var map = HandlerHelper.GetHandlerEndMap(contract, method);
                        // A later binding with the same key replaces the earlier one.
                        handlers[map.ToString()] = Tuple.Create(map, type);
                    }
                }
            }
        }

        public static async Task ProcessApiRequest(HttpContext context)
        {
            ApiResonse response = new ApiResonse();
            try
            {
                string body = await new System.IO.StreamReader(context.Request.Body).ReadToEndAsync();
                ApiRequest request = JsonHelper.Deserialize<ApiRequest>(body);
                if (request == null || !handlers.TryGetValue(request.ToString(), out var handler))
                {
                    throw new MissingMethodException("WcfApi: " + request);
                }
                // The context starts only after the lookup succeeds and before the service runs,
                // so the transaction id, language and ssid headers apply inside it.
                AllevikWebApplicationExtensions.BeginRequest(context.RequestServices, GetHeader(request, ApiConstant.TRANSACTIONID_KEY),
                    GetHeader(request, ApiConstant.LANGUAGE_KEY), GetHeader(request, ApiConstant.SSID_KEY));
                // Missing Params count as empty, so every argument becomes null.
                ProcessResult result = await Invoke(context.RequestServices, handler.Item1, handler.Item2, request.Params ?? new object[0]);
                response.IsSucess = true;
                response.Data = result.IsVoid ? null : result.Result;
                response.Refs = result.Refs;
            }
            catch (Exception ex)
            {
                // Method.Invoke wraps a synchronous throw in TargetInvocationException, so its
                // inner exception is reported; exceptions from an awaited task arrive unwrapped.
                Exception error = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                LogEx.LogError("WcfApi", error);
                JsonHelper.SerializeException(response, error);
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(JsonHelper.Serialize(response));
        }

        private static async Task<ProcessResult> Invoke(IServiceProvider services, HandlerEndMap map, Type implType, object[] param)
        {
            // Surplus request values are ignored, and missing ones become null.
            object[] args = map.Parames.Select(p => p.Position < param.Length ? HandlerHelper.ConvertHandlerParam(p.ParameterType, param[p.Position]) : null).ToArray();
            // Resolved from the container when registered; otherwise constructed with constructor
            // injection.
            object instance = ActivatorUtilities.GetServiceOrCreateInstance(services, implType);
            // Invoke writes ref and out results back into args, which is where Refs reads them.
            object value = map.Method.Invoke(instance, args);
            if (value is Task task)
            {
                await task;
                // Result is read by reflection because the task's result type is known only at run
                // time.
                value = map.IsVoid ? null : HandlerHelper.GetPropertyValue(task, "Result");
            }
            return new ProcessResult
            {
                IsVoid = map.IsVoid,
                Result = value,
                Refs = map.ByRefIndexs.Select(i => new ParamRefView { Index = i, Value = args[i] }).ToArray()
            };
        }

        private static string GetHeader(ApiRequest request, string key)
        {
            // Absent headers or a null header map give null.
            return request.Headers != null && request.Headers.TryGetValue(key, out object value) ? value?.ToString() : null;
        }
    }
}
