/*
 * Resolves localized display names from a content key by asking a converter service for a
 * translation. The instance GetDisplayName reads a property's value as the content key and uses
 * the service type given to the attribute. The static overload instead loads the service type by a
 * fixed assembly-qualified name. Both feed internalGetDisplayName, which joins model, content key
 * and module key into a lookup key, checks per-request data first, and stores only found
 * translations there.
 */
using System;
using System.Reflection;
using Allevik.Framework.Core.StandardLib.WebUI.AttributeTool;
using Allevik.FrameWorkCore.UserSession;
 
namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{  
    /// <summary>
    /// 国际化多语言
    /// </summary>
    public class ConvertLanguageValueAttribute : Attribute
    {
        /// <summary>
        /// 服务类型
        /// </summary>
        private readonly Type _t;

        /// <summary>
        /// 模块id
        /// </summary>
        private readonly string _invokeParamsKey;

        /// <summary>
        /// 方法参数
        /// </summary>
        private readonly string _invokeParamsModel;


        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="t">类型</param>
        /// <param name="invokeParamsKey">当前模块的key,采用rptid_frpt_rptmodel</param>
        /// <param name="invokeParamsModel">反射的参数，目前支持多语言的类型有Model,field,table,view</param>
        public ConvertLanguageValueAttribute(Type t, string invokeParamsKey, string invokeParamsModel)
        {
            _invokeParamsKey = invokeParamsKey;
            _invokeParamsModel = invokeParamsModel;
            _t = t;
        }

        /// <summary>
        /// 根据属性返回多语言
        /// </summary>
        /// <param name="pi"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetDisplayName(PropertyInfo pi, object obj)
        {
            if (pi == null)
            {
                return null;
            }

            // A null property value and a blank string both end here with null; obj is passed to
            // GetValue, so it must be an instance of the property's declaring type.
            var contentKey = pi.GetValue(obj)?.ToString();
            if (string.IsNullOrWhiteSpace(contentKey))
            {
                return null;
            }

            return internalGetDisplayName(_invokeParamsKey, _invokeParamsModel, contentKey, _t);
        }


        /// <summary>
        /// 根据contentkey直接查询显示名
        /// </summary>
        /// <param name="invokeParamsKey">rptid_frptid_rptmodel</param>
        /// <param name="invokeParamsModel">Field,Table,View,Model</param>
        /// <param name="contentKey"></param>
        /// <returns></returns>
        public static string GetDisplayName(string invokeParamsKey, string invokeParamsModel, string contentKey)
        {
            // Type.GetType returns null when the type isn't found, so a missing contract assembly
            // yields null here instead of an exception.
            var t = System.Type.GetType("SCM.Contract.ConvertValue.Cloud.IConvertLanguage, SCM.Contract.ConvertValue");
            if (t == null)
            {
                return null;
            }

            return internalGetDisplayName(invokeParamsKey, invokeParamsModel, contentKey, t);
        }



        /// <summary>
        /// All three string arguments must be non-blank; any blank one returns null before the
        /// cache or the service is touched.
        /// </summary>
        private static string internalGetDisplayName(string invokeParamsKey, string invokeParamsModel, string contentKey, Type type)
        {
            if (string.IsNullOrWhiteSpace(invokeParamsModel))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(invokeParamsKey))
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(contentKey))
            {
                return null;
            }


            // Example: model "Field", content "Name", key "R1_F1_M1" give
            // "ConvertLanguage.Field.Name.R1_F1_M1".
            string cacheKey = "ConvertLanguage." + invokeParamsModel + "." + contentKey + "." + invokeParamsKey;

            // Only non-empty results are ever stored under this key, so a non-null value means a
            // hit and the service is not called.
            if (UserSession.PerRequestData.GetValue(cacheKey) != null)
            {
                return UserSession.PerRequestData.GetValue(cacheKey) as string;
            }

            // The registry is resolved with the given type; if the object does not implement
            // IConvertContentLanguage, no name can be produced and null is returned.
            var o = ConvertValueRegister.ResolveConvertValue(type);
            var conver = o as IConvertContentLanguage;

            if (conver == null)
            {
                return null;
            }


            // Same parts without the prefix, e.g. "Field.Name.R1_F1_M1"; this is the key the
            // service looks up.
            string temp_key = invokeParamsModel + "." + contentKey + "." + invokeParamsKey;
            //根据当前多语言环境解析多语言
            string result = conver.GetConvertDictionary(temp_key);

            //如果没找到，返回空
            if (result == temp_key || string.IsNullOrEmpty(result))
            {
                // The service echoing back the key it was given counts as not found, like an empty
                // result; neither is cached, so a later call asks the service again.
                return null;
            }

            // Stored under the prefixed key that the check above reads.
            UserSession.PerRequestData.SetValue(cacheKey, result);

            return result;
        }

    }

    /// <summary>
    /// Marker attribute with no members; it carries no data of its own.
    /// </summary>
    public class DecimalsAttribute : Attribute
    {

    }
}
