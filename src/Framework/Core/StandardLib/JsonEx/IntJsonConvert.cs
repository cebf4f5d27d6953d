using Newtonsoft.Json;
using System;
using System.Linq;

namespace Allevik.Framework.Core.StandardLib.JsonEx
{
    /// <summary>
    /// int 类型转换器
    /// </summary>
    public class IntJsonConvert : JsonConverter
    {
        /// <summary>
        /// Only these exact types match; nullable forms such as int? are not handled.
        /// </summary>
        private static readonly Type[] _ConvertTypes = new[]
        {
            typeof(int),typeof(float),typeof(bool),typeof(decimal),typeof(uint),typeof(byte),typeof(long),typeof(ulong),typeof(double)
        };

        /// <summary>
        /// 指示是否可以转换为指定类型
        /// </summary>
        /// <param name="objectType">使不尝试转换的类型</param>
        /// <returns>可以转换为 <see langword="true" />，否则为 <see langword="false" />。</returns>
        public override bool CanConvert(Type objectType)
        {
            return _ConvertTypes.Any(t => t == objectType);
        }

        /// <summary>
		/// 读json
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="objectType"></param>
		/// <param name="existingValue"></param>
		/// <param name="serializer"></param>
		/// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null || (reader.TokenType == JsonToken.String && string.IsNullOrEmpty((string)reader.Value)))
                return Activator.CreateInstance(objectType);
            try
            {
                // Any value that can't convert, such as "abc" for int, also becomes the default
                // instead of failing.
                return Convert.ChangeType(reader.Value, objectType);
            }
            catch
            {
                return Activator.CreateInstance(objectType);
            }
        }

        /// <summary>
		/// 写json
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="value"></param>
		/// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(value);
        }
    }
}
