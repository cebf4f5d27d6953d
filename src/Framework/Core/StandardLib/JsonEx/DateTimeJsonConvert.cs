/*
 * A Newtonsoft date converter that reads dates leniently and always writes them as "yyyy-MM-dd
 * HH:mm:ss" through one shared IsoDateTimeConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Allevik.Framework.Core.StandardLib.JsonEx
{
    public class DateTimeJsonConvert : DateTimeConverterBase
    {
        /// <summary>
        /// 时间转换
        /// </summary>
        public static IsoDateTimeConverter dtConverter = new IsoDateTimeConverter
        {
            DateTimeFormat = "yyyy-MM-dd HH:mm:ss"
        };

        /// <summary>
        /// 读取json做转换
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // Whatever DateTime.TryParse accepts from the token's text, under the current culture,
            // is returned directly. Only values it rejects reach the ISO converter below.
            if (DateTime.TryParse($"{reader.Value}", out var dateTime))
                return dateTime;
            return dtConverter.ReadJson(reader, objectType, existingValue, serializer);
        }

        /// <summary>
        /// 写到json文件中
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writing drops fractional seconds. Because dtConverter is a public static field,
            // changing its format changes the output of every use of this converter.
            dtConverter.WriteJson(writer, value, serializer);
        }
    }
}
