/*
 * A Newtonsoft.Json converter that reads and writes plain JSON objects for classes from assemblies
 * with one of two fixed name prefixes. Those classes must carry DataContract or Serializable,
 * either on themselves or on a base class in those assemblies. Reading matches each JSON property
 * to a CLR property through several name rules and skips values it cannot place. Writing emits
 * public properties under their CLR names, filtered by the DataMember and JsonIgnore rules and the
 * two constructor flags. Nested qualifying types recurse into this converter; all other values go
 * back to the JsonSerializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Converters
{
    /// <summary>
    /// 使用DataContractJsonSerializer序列化的Json的转换类。
    /// </summary>
    public class DataContractJsonSerializerConverter : JsonConverter
    {
        

        /// <summary>
        /// Captures Name from a member name of the form &lt;Name&gt;k__BackingField, so
        /// "&lt;Code&gt;k__BackingField" yields "Code".
        /// </summary>
        private const string _FiledNamePartten = @"^<([\w_]+?)>k__BackingField$";

        /// <summary>
        /// 是否覆盖"DataContractJsonSerializer"Attribute控制规则
        /// </summary>
        bool _IgnoreRule;

        /// <summary>
        /// When true, WriteJson leaves out properties whose value is null instead of writing them
        /// as null.
        /// </summary>
        bool _jumpNullValue;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="ignoreRule">是否覆盖"DataContractJsonSerializer"Attribute控制规则，默认不覆盖</param>
        public DataContractJsonSerializerConverter(bool ignoreRule= false,bool jumpNullValue=true) {
            _IgnoreRule = ignoreRule;
            _jumpNullValue = jumpNullValue;
        }


        /// <summary>
        /// Past the assembly check, this rejects null, object, types whose TypeCode is not Object
        /// (primitives, string, DateTime, decimal), value types, abstract classes, arrays and
        /// anything enumerable. It accepts a type with DataContract or Serializable and otherwise
        /// repeats the whole test on the base type. The chain returns false once it reaches object
        /// or a base from another assembly, so an attribute on an outside base class does not
        /// count.
        /// </summary>
        private static bool IsDataContractType(System.Type type)
        {
            // Only types from assemblies whose full name starts with "SCM." or "Allevik." (any
            // case) are handled. All others go to the serializer's normal handling.
            if (type?.Assembly?.FullName?.StartsWith("SCM.", StringComparison.InvariantCultureIgnoreCase) == true
                || type?.Assembly?.FullName?.StartsWith("Allevik.", StringComparison.InvariantCultureIgnoreCase) == true)
            {

            }
            else
            {
                return false;
            }
                
            if (type == null || typeof(object) == type || System.Type.GetTypeCode(type) != System.TypeCode.Object || !type.IsClass || type.IsAbstract || type.IsArray || typeof(ICollection).IsAssignableFrom(type) || typeof(IEnumerable).IsAssignableFrom(type)) return false;

            if (type.GetCustomAttribute<DataContractAttribute>() != null)
                return true;

            if (type.GetCustomAttribute<SerializableAttribute>() != null)
                return true;

            return IsDataContractType(type.BaseType);

        }

        /// <summary>
        /// 重写是否支持跟式转化判断
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(System.Type objectType)
        {
            // Newtonsoft.Json asks this per type, so only types that pass IsDataContractType reach
            // ReadJson and WriteJson through the serializer.
            return IsDataContractType(objectType);
        }

        /// <summary>
        /// 重写序列化过程
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (IsDataContractType(objectType))
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                else if (reader.TokenType== JsonToken.StartObject)
                {
                    // Activator.CreateInstance needs a public parameterless constructor; the new
                    // instance is filled property by property as the object is read.
                    object tv = Activator.CreateInstance(objectType);
                    // Each pass starts on a property name. After its value is handled, the reader
                    // sits on that value's last token, so the next Read reaches the next name or
                    // the closing brace.
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndObject)
                        {
                            return tv;
                        }
                        else if (reader.TokenType != JsonToken.PropertyName)
                        {
                            throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                        }

                        string mPropertyName =((object) reader.Value).ToString();
                        if (string.IsNullOrWhiteSpace(mPropertyName))
                        {
                            throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                        }
                        // Lookup order is exact public property name, then DataMember Name, then
                        // JsonProperty PropertyName, then a backing-field name reduced to its
                        // property. Only when that pattern does not match is a case-insensitive
                        // name match tried; the first rule that finds a property wins.
                        PropertyInfo match = objectType.GetProperty(mPropertyName);
                        if (match == null)
                        {
                            match = objectType.GetProperties().FirstOrDefault(item => item.GetCustomAttribute<DataMemberAttribute>()?.Name == mPropertyName);
                        }
                        if (match == null)
                        {
                            match = objectType.GetProperties().FirstOrDefault(item => item.GetCustomAttribute<JsonPropertyAttribute>()?.PropertyName == mPropertyName);
                        }
                        if (match == null)
                        {
                            Match match2 = Regex.Match(mPropertyName, _FiledNamePartten, RegexOptions.IgnoreCase|RegexOptions.Compiled|RegexOptions.Singleline);
                            if (match2.Success)
                            {
                                mPropertyName = match2.Groups[1].Value;
                                // The extracted name is looked up case-sensitively, and the
                                // case-insensitive fallback is not tried for backing-field names.
                                match = objectType.GetProperty(mPropertyName);
                            }
                            else
                            {
                                match = objectType
                                    .GetProperties()
                                    .FirstOrDefault(x => x.Name.Equals(mPropertyName, StringComparison.InvariantCultureIgnoreCase));
                            }
                        }
                        // The skip loop counts expected closing tokens by kind: a start token adds
                        // one to the count of its matching end token, and an end or scalar token
                        // takes one from its own count. It stops on the value's closing token, or
                        // on the scalar itself, once no count is above zero. Example: "x":{"a":1}
                        // gives StartObject (EndObject 1), PropertyName (-1), Integer (-1),
                        // EndObject (0), then stops; "x":5 stops at once.
                        if (match==null)//不识别的属性，请忽略。忽略所有结果，直到把这个对象读到结束结束
                        {
                            JsonToken? _EndToken = null;//结束标记
                            Dictionary<JsonToken, int> _EndReaderCache = new Dictionary<JsonToken, int>();
                            Action<JsonToken, bool> fixJsonReader = (token, increment) =>
                            {
                                if (!_EndReaderCache.ContainsKey(token))
                                {
                                    _EndReaderCache[token] = 0;
                                }
                                if (increment)
                                {
                                    _EndReaderCache[token]++;
                                }
                                else
                                {
                                    _EndReaderCache[token]--;
                                }
                            };
                            Func<JsonToken, JsonToken> endToken = (token) =>
                            {
                                JsonToken r = token;
                                switch (token)
                                {
                                    case JsonToken.StartObject:
                                        r = JsonToken.EndObject;
                                        break;
                                    case JsonToken.StartArray:
                                        r = JsonToken.EndArray;
                                        break;
                                    case JsonToken.StartConstructor:
                                        r = JsonToken.EndConstructor;
                                        break;
                                    case JsonToken.Undefined:
                                    case JsonToken.Raw:
                                    case JsonToken.Integer:
                                    case JsonToken.Float:
                                    case JsonToken.String:
                                    case JsonToken.Boolean:
                                    case JsonToken.Null:
                                    case JsonToken.PropertyName:
                                    case JsonToken.Comment:
                                    case JsonToken.Date:
                                    case JsonToken.Bytes:
                                    case JsonToken.EndObject:
                                    case JsonToken.EndArray:
                                    case JsonToken.EndConstructor:
                                    default:
                                        r = reader.TokenType;
                                        break;
                                }
                                return r;
                            };

                            while (reader.Read())
                            {
                                JsonToken ct=endToken(reader.TokenType);
                                if (!_EndToken.HasValue)
                                {
                                    _EndToken = ct;
                                }
                                if (reader.TokenType== ct)
                                {
                                    fixJsonReader(ct, false);
                                }
                                else
                                {
                                    fixJsonReader(ct, true);
                                }
                                if (reader.TokenType==_EndToken && _EndReaderCache.All(item=>item.Value<=0))
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Moves from the property name onto its value before deserializing it.
                            reader.Read();
                            object mPropertyValue;
                            if (IsDataContractType(match.PropertyType))
                            {
                                // Nested qualifying types are read by this method directly rather
                                // than through the serializer.
                                mPropertyValue = ReadJson(reader, match.PropertyType, null, serializer);
                            }
                            else
                            {
                                mPropertyValue = serializer.Deserialize(reader, match.PropertyType);
                            }
                            // Values for read-only properties are still consumed from the reader
                            // and then dropped.
                            if (match.CanWrite)
                            {
                                match.SetValue(tv, mPropertyValue);
                            }
                        }
                    }

                    // Reached only when the input ends before the object's closing brace.
                    return null;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                }
                
            }
            // Reached when a type that fails IsDataContractType is passed in directly.
            throw new ArgumentOutOfRangeException(C.R("只序列化继承了自身及父类有DataContract特性的对象"));
        }

        /// <summary>
        /// 重写写出方法
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else
            {

                System.Type valueType = value.GetType();
                if (IsDataContractType(valueType))
                {
                    writer.WriteStartObject();

                    // Public properties are listed, inherited ones included.
                    foreach (PropertyInfo item in valueType.GetProperties())
                    {
                        // A property is written when the rule is overridden, when its declaring
                        // class has no DataContract, or when it carries DataMember. Example: on a
                        // DataContract class only the DataMember properties are written, but every
                        // property declared by a Serializable-only class or base class is written.
                        if (_IgnoreRule
                            || item.DeclaringType.GetCustomAttribute<DataContractAttribute>() == null
                            || item.GetCustomAttribute<DataMemberAttribute>() != null
                            )
                        {
                            var dme= item.GetCustomAttribute<JsonIgnoreAttribute>();
                            if (dme== null)
                            {
                                object pv = item.GetValue(value, null);
                                if (!_jumpNullValue|| pv != null)
                                {
                                    // The CLR property name is written, not a DataMember Name,
                                    // although ReadJson accepts either when reading back.
                                    writer.WritePropertyName(item.Name);
                                    if (IsDataContractType(item.PropertyType))
                                    {
                                        // A null value reaches this call only when nulls are not
                                        // skipped, and the recursive call writes it as null.
                                        WriteJson(writer, pv, serializer);
                                    }
                                    else
                                    {
                                        serializer.Serialize(writer, pv, item.PropertyType);
                                    }
                                }
                            }
                        }
                    }

                    writer.WriteEndObject();
                }
                else
                {
                    throw new ArgumentOutOfRangeException(C.R("只序列化继承了自身及父类有DataContract特性的对象"));
                }
            }
        }

    }
}
