/*
 * Shared by client and server to describe a service method as a HandlerEndMap, cached per type and
 * method, and to turn JSON-read arguments into the parameter types.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common
{
    /// <summary>
    /// 客户端与服务端共用：接口方法到 Controller/Action 的映射与参数转换
    /// </summary>
    internal static class HandlerHelper
    {
        private static readonly ConcurrentDictionary<Tuple<Type, MethodInfo>, HandlerEndMap> maps = new ConcurrentDictionary<Tuple<Type, MethodInfo>, HandlerEndMap>();

        /// <summary>
        /// Controller 为声明该方法的接口全名（客户端与服务端一致，继承的方法也一样），Action 为方法名；Task&lt;T&gt; 的返回类型取 T，void 与 Task 记为 IsVoid
        /// </summary>
        public static HandlerEndMap GetHandlerEndMap(Type type, MethodInfo method)
        {
            return maps.GetOrAdd(Tuple.Create(type, method), key =>
            {
                MethodInfo m = key.Item2;
                Type returnType = m.ReturnType;
                // Only Task<T> is unwrapped, e.g. Task<int> becomes int; a plain Task stays Task
                // and is caught by the IsVoid test.
                if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    returnType = returnType.GetGenericArguments()[0];
                }
                // ByRefIndexs lists ref and out positions: for (int a, ref string b, out int c) it
                // is [1, 2].
                var parames = m.GetParameters();
                return new HandlerEndMap
                {
                    Controller = m.DeclaringType.FullName,
                    Action = m.Name,
                    Type = type,
                    Method = m,
                    Parames = parames,
                    RetrunType = returnType,
                    IsVoid = returnType == typeof(void) || returnType == typeof(Task),
                    ByRefIndexs = parames.Where(p => p.ParameterType.IsByRef).Select(p => p.Position).ToArray()
                };
            });
        }

        /// <summary>
        /// 把 JSON 读出的值（JToken 或基本类型）转成参数类型；ref/out 参数取其元素类型
        /// </summary>
        public static object ConvertHandlerParam(Type type, object value)
        {
            if (type.IsByRef)
            {
                type = type.GetElementType();
            }
            if (value == null)
            {
                // A null value gives the type's default for value types, e.g. 0 for int.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            // A JToken is always converted, even when it is an instance of the target type.
            if (type.IsInstanceOfType(value) && !(value is Newtonsoft.Json.Linq.JToken))
            {
                return value;
            }
            // Other values round-trip through JSON, e.g. a long 5 read for an int parameter
            // becomes the int 5.
            return JsonHelper.Deserialize(JsonHelper.Serialize(value), type);
        }

        /// <summary>
        /// Used by the server to read Task&lt;T&gt;.Result when T is only known at run time.
        /// </summary>
        public static object GetPropertyValue(object instance, string name) => ReflectionTool.GetPropertyValue(name, instance);
    }
}
