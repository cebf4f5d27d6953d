using Newtonsoft.Json;
using System;

namespace Allevik.Framework.Core.StandardLib.JsonEx
{
    /// <summary>
    /// 动态枚举类型转换
    /// </summary>
    public class IntEnumConverter : JsonConverter
    {
        /// <summary>
        /// 写json
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is converted to the enum's underlying type, so any enum size is written as a number.
            writer.WriteValue(Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())));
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
            if (reader.TokenType == JsonToken.Integer)
            {
                // Integers go through Int64 so any enum size fits; values with no name still
                // convert.
                return Enum.ToObject(objectType, Convert.ToInt64(reader.Value));
            }
            else
            {
                // Other tokens are parsed by name, case-sensitively; a null token throws here.
                return Enum.Parse(objectType, reader.Value.ToString());
            }
        }

        /// <summary>
        /// 判断是否能转换
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsEnum;
        }
    }
}
