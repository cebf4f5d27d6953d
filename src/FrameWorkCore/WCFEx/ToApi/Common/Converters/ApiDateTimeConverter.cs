/*
 * Converts dates to and from JSON integers counting milliseconds since the Unix epoch in UTC.
 * Writing converts DateTime and DateTimeOffset to UTC first. Reading yields a local-time DateTime,
 * or a DateTimeOffset built from it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Runtime.Serialization.Json;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Converters
{

    /// <summary>
    /// Api的整形时间与C#时间类型转换
    /// </summary>
    public class ApiDateTimeConverter : DateTimeConverterBase
    {

        private static readonly DateTime _BaseTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            long tickets;
            // ToUniversalTime treats a DateTime of unspecified kind as local time.
            if (value is DateTime dt)
                tickets = GetDateTimeTicks(dt.ToUniversalTime());

            else if (value is DateTimeOffset offset)
                tickets = GetDateTimeTicks(offset.ToUniversalTime().UtcDateTime);

            else
                throw new JsonSerializationException("Expected date object value.");

            writer.WriteValue(tickets);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null is accepted only for nullable DateTime and DateTimeOffset targets; any
            // other target throws.
            if (reader.TokenType == JsonToken.Null)
            {
                if (objectType == typeof(DateTime?) || objectType == typeof(DateTimeOffset?))
                    return null;

                throw new ArgumentException(C.R("类型转换失败，不能为空！") + objectType.FullName);
            }
            else if (reader.TokenType == JsonToken.Integer)
            {
                DateTime date = GetDateTimeFromTicks((long)reader.Value);
                if (objectType == typeof(DateTimeOffset) || objectType == typeof(DateTimeOffset?))
                    return new DateTimeOffset(date);

                return date;
            }

            throw new ArgumentException(C.R("类型转换失败，错误的数据类型！") + objectType.FullName);
        }

        private static long GetDateTimeTicks(DateTime dateTime)
        {
            // The cast cuts off fractions of a millisecond: one second and 0.7 ms after the epoch
            // is written as 1000.
            return (long)(dateTime - _BaseTime).TotalMilliseconds;
        }

        private static DateTime GetDateTimeFromTicks(long tickets)
        {
            // Example: 1000 reads as one second past the epoch in UTC, then shifted to the
            // machine's local time zone with Kind Local.
            return _BaseTime.AddMilliseconds(tickets).ToLocalTime();
        }
    }
}
