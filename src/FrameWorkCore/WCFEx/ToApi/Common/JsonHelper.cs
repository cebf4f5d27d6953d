/*
 * Wraps Newtonsoft.Json with one shared default settings object and with error handling that logs
 * failures and returns an empty string, default or null instead of throwing. It also moves
 * exceptions across the JSON boundary. SerializeException marks a response as failed and stores a
 * nested dictionary of the exception in Message. DeserializeException reads that dictionary back,
 * recursing through inner exceptions. Only BusinessException keeps its type; any other exception
 * comes back as a plain Exception with the same message.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Logging;
using static Allevik.Framework.AllevikContexts;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Converters;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common.Models;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common
{
    internal static class JsonHelper
    {
        /// <summary>
        /// Used by every call that passes no options. It is built once in the static constructor,
        /// and all callers share the same instance.
        /// </summary>
        private static readonly JsonSerializerSettings _DEFAULTOPTIONS;

        /// <summary>
        /// Written only for BusinessException, so its absence means "rebuild as plain Exception".
        /// </summary>
        private const string EXCEPTIONTYPEKEY = "Ex_Type";

        static JsonHelper()
        {
            _DEFAULTOPTIONS = new JsonSerializerSettings();
            // Reading JSON nested deeper than 64 levels fails, and the Deserialize methods below
            // turn that failure into a default result.
            _DEFAULTOPTIONS.MaxDepth = 64;
            // Null properties are left out of the output, so a null Message or a null MesssageCode
            // never appears in the JSON.
            _DEFAULTOPTIONS.NullValueHandling = NullValueHandling.Ignore;
            // Newtonsoft uses the first converter in this list whose CanConvert accepts a type, so
            // the order of these three sets their precedence.
            _DEFAULTOPTIONS.Converters.Add(new XmlSerializableConverter());
            _DEFAULTOPTIONS.Converters.Add(new SpecialDictionaryConverter());
            _DEFAULTOPTIONS.Converters.Add(new DataContractJsonSerializerConverter(false, true));
        }

        /// <summary>
        /// A null instance still serializes here, to the text "null". The non-generic overload
        /// below returns an empty string for null instead.
        /// </summary>
        public static string Serialize<T>(T instance, JsonSerializerSettings options = null)
        {
            try
            {
                return JsonConvert.SerializeObject(instance, options ?? _DEFAULTOPTIONS);
            }
            catch (Exception ex)
            {
                Context.BootstrapLogger.LogError(ex, "序列化类型" + typeof(T).FullName + "时出现异常");
                return string.Empty;
            }
        }

        /// <summary>
        /// On failure it returns default(T), for example null for a class or 0 for int. Callers
        /// cannot tell this apart from JSON that really held that value.
        /// </summary>
        public static T Deserialize<T>(string jsonString, JsonSerializerSettings options = null)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(jsonString, options ?? _DEFAULTOPTIONS);
            }
            catch (Exception ex)
            {
                Context.BootstrapLogger.LogError(ex, "反序列化类型" + typeof(T).FullName + "时出现异常");
                return default(T);
            }
        }

        public static string Serialize(object instance, JsonSerializerSettings options = null)
        {
            if (instance == null)
            {
                return string.Empty;
            }

            try
            {
                // Passing the runtime type makes the settings and converters see the actual type
                // rather than object.
                return JsonConvert.SerializeObject(instance, instance.GetType(), options ?? _DEFAULTOPTIONS);
            }
            catch (Exception ex)
            {
                Context.BootstrapLogger.LogError(ex, "序列化类型" + instance.GetType().FullName + "时出现异常");
                return string.Empty;
            }
        }

        public static object Deserialize(string jsonString, Type type, JsonSerializerSettings options = null)
        {
            try
            {
                return JsonConvert.DeserializeObject(jsonString, type, options ?? _DEFAULTOPTIONS);
            }
            catch (Exception ex)
            {
                Context.BootstrapLogger.LogError(ex, "反序列化类型" + type.FullName + "时出现异常");
                return null;
            }
        }

        public static T Deserialize<T>(System.IO.Stream stream, JsonSerializerSettings options = null)
        {
            try
            {
                // Disposing the StreamReader also closes the caller's stream, so the stream cannot
                // be read again after this call.
                using (StreamReader reader = new StreamReader(stream))
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    return JsonSerializer.CreateDefault(options ?? _DEFAULTOPTIONS).Deserialize<T>(jsonReader);
                }
            }
            catch (Exception ex)
            {
                Context.BootstrapLogger.LogError(ex, "反序列化类型" + typeof(T).FullName + "时出现异常");
                return default(T);
            }
        }

        

        /// <summary>
        /// Mutates and returns the same response instance. Message then holds the JSON of the
        /// exception dictionary rather than readable text.
        /// </summary>
        public static ApiResonse SerializeException(ApiResonse resonse, Exception ex)
        {
            resonse.IsSucess = false;
            resonse.Message = Serialize(SerializeException(ex));
            return resonse;
        }

        public static Exception DeserializeException(ApiResonseBase resonse)
        {
            if (resonse.IsSucess)
            {
                return null;
            }
            // If Message is not a JSON object, Deserialize returns null, and the private overload
            // then returns null as well.
            return DeserializeException(Deserialize<Dictionary<string, object>>(resonse.Message));
        }

        private static Exception DeserializeException(IDictionary<string, object> dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
            {
                return null;
            }
            Exception ex;
            var typeName = GetDictionaryValue<string>(dictionary, EXCEPTIONTYPEKEY);
            var message = GetDictionaryValue<string>(dictionary, "Message");
            var innerEx = GetDictionaryValue<object>(dictionary, "InnerException");
            Exception inner = null;
            if (innerEx != null)
            {
                // After parsing, the nested value is not necessarily a dictionary, so it is
                // serialized and parsed again into one before recursing.
                inner = DeserializeException(Deserialize<Dictionary<string, object>>(Serialize(innerEx)));
            }
            // The type is matched by full name. For example, BusinessException("x") with inner
            // InvalidOperationException("y") serializes to Message x, MesssageCode, Ex_Type and
            // InnerException {Message y}. It comes back as a BusinessException whose inner
            // exception is a plain Exception "y".
            if (!string.IsNullOrEmpty(typeName) && typeName == typeof(FrameWorkCore.ExceptionEx.BusinessException).FullName)
            {
                ex = new FrameWorkCore.ExceptionEx.BusinessException(message, inner);
                ((FrameWorkCore.ExceptionEx.BusinessException)ex).MesssageCode = GetDictionaryValue<string>(dictionary, "MesssageCode");
            }
            else
            {
                ex = new Exception(message, inner);
            }
            return ex;
        }


        private static IDictionary<string, object> SerializeException(Exception ex)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            result["Message"] = ex.Message;
            string typeName = null;
            if (ex is FrameWorkCore.ExceptionEx.BusinessException)
            {
                typeName = typeof(FrameWorkCore.ExceptionEx.BusinessException).FullName;
                result["MesssageCode"] = ((FrameWorkCore.ExceptionEx.BusinessException)ex).MesssageCode;
            }
            if (!string.IsNullOrEmpty(typeName))
            {
                result[EXCEPTIONTYPEKEY] = typeName;
            }
            if (ex.InnerException != null)
            {
                result["InnerException"] = SerializeException(ex.InnerException);
            }
            return result;
        }

        private static T GetDictionaryValue<T>(IDictionary<string, object> dictionary, string key)
        {
            if (dictionary.ContainsKey(key))
            {
                // The value is cast directly, so a stored value of another type, such as a number
                // parsed for MesssageCode, makes this throw.
                return (T)dictionary[key];
            }
            return default(T);
        }
    }
}
