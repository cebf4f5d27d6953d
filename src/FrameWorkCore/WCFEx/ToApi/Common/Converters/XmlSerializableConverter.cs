/*
 * Newtonsoft.Json converter that writes any concrete IXmlSerializable value as one JSON string
 * holding its XmlSerializer output, and reads it back the same way.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Converters
{
    /// <summary>
    /// IXmlSerializable 类型（如 DataTable、DataSet）以其 XML 文本作为 JSON 字符串传输
    /// </summary>
    public class XmlSerializableConverter : JsonConverter
    {
        /// <summary>
        /// Abstract types are excluded because XmlSerializer has to create the declared type when
        /// reading.
        /// </summary>
        public override bool CanConvert(Type objectType) => typeof(IXmlSerializable).IsAssignableFrom(objectType) && !objectType.IsAbstract;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            using (var text = new StringWriter())
            {
                // The runtime type is used, so a derived type keeps its own members.
                new XmlSerializer(value.GetType()).Serialize(text, value);
                writer.WriteValue(text.ToString());
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.String)
            {
                // A JSON null reads as null; any other non-string token throws.
                return reader.TokenType == JsonToken.Null ? null : throw new JsonSerializationException("XML text expected for " + objectType.FullName);
            }
            using (var text = new StringReader((string)reader.Value))
            {
                return new XmlSerializer(objectType).Deserialize(text);
            }
        }
    }
}
