/*
 * Writes dictionaries keyed by objects as JSON arrays of {"Key": ..., "Value": ...} pairs and
 * reads that shape back. Both directions use reflection on the dictionary's Keys and Item indexer.
 * They recurse into nested dictionaries of the same kind and hand every other key or value to the
 * JsonSerializer.
 */
using Newtonsoft.Json;
using Allevik.FrameWorkCore.WebUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace Allevik.FrameWorkCore.WCFEx.ToApi.Common.Converters
{
    /// <summary>
    /// Json反序列化时会隐式类型为abc.Data，实际可能是ConcurrentDictionary&lt;int,list&lt;double&gt;&gt;类型的
    /// 这种反序列时会报数组越界错误，因为它的Ienumerable类型是二维的因此做此类处理
    /// </summary>
    public class SpecialDictionaryConverter : JsonConverter
    {
        private static readonly Type _BaseType = typeof(IDictionary<,>);
        /// <summary>
        /// Accepts a generic type with exactly two type arguments that implements
        /// IDictionary&lt;,&gt;, where the first argument is a reference type other than string.
        /// Dictionary&lt;Foo,int&gt; qualifies; Dictionary&lt;string,Foo&gt;,
        /// Dictionary&lt;int,Foo&gt; and non-generic dictionaries do not. The key type is taken
        /// from the type's own first type argument.
        /// </summary>
        private static bool IsSpecialDictionary(Type typeToConvert)
        {
            if (typeToConvert.IsGenericType
                && typeToConvert.GetInterfaces().Any((interfaceType => _BaseType == (interfaceType.IsGenericType ? interfaceType.GetGenericTypeDefinition() : interfaceType))))
            {
                var genericArguments = typeToConvert.GetGenericArguments();
                if (genericArguments?.Length == 2 )
                {
                    Type _Key = genericArguments.FirstOrDefault();
                    if (_Key == null || _Key.IsValueType || _Key == typeof(string))
                    {
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }
        public override bool CanConvert(Type typeToConvert)
        {
            return IsSpecialDictionary(typeToConvert);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {


            (string key, object value) ReadKV(string key, Type readType)
            {
                reader.Read();
                if (reader.TokenType != JsonToken.PropertyName)
                {
                    throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                }

                string mPropertyName = ((object)reader.Value).ToString();
                if (string.IsNullOrWhiteSpace(mPropertyName) || mPropertyName != key)
                {
                    throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                }

                reader.Read();
                object mPropertyValue;
                if (IsSpecialDictionary(readType))
                {
                    mPropertyValue = this.ReadJson(reader, readType, null, serializer);
                }
                else
                {
                    mPropertyValue = serializer.Deserialize(reader, readType);
                }

                return ( mPropertyName, mPropertyValue);
            }

            // The type's own arguments supply the key and value types, and the Item indexer stores
            // each pair.
            Type[] _GenericTypes = objectType.GetGenericArguments();
            System.Reflection.PropertyInfo _IndexItem = objectType.GetProperty("Item");
            
            if (IsSpecialDictionary(objectType))
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                else if (reader.TokenType == JsonToken.StartArray)
                {
                    // Needs a public parameterless constructor.
                    object tv = Activator.CreateInstance(objectType);
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.EndArray)
                        {
                            return tv;
                        }
                        else if (reader.TokenType != JsonToken.StartObject)
                        {
                            throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                        }
                        else
                        {
                            var key = ReadKV("Key", _GenericTypes[0]);
                            var valueItem = ReadKV("Value", _GenericTypes[1]);
                            // Pairs are stored through the indexer rather than Add, so with
                            // Dictionary a repeated key keeps the last value instead of throwing.
                            _IndexItem.SetValue(tv, valueItem.value, new[] { key.value });
                            // After Value, the next token must close the pair object, so any third
                            // member is rejected.
                            reader.Read();
                            if (reader.TokenType!= JsonToken.EndObject)
                            {
                                throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                            }
                        }
                    }

                    // Reached only when the input ends before the closing bracket.
                    return null;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(C.R("Json格式错误！！！"));
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException(C.R("IDictionary<,>,且Key是非值类型，非String类型的"));
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes a key or value: null as null, nested qualifying dictionaries through this
            // converter, and everything else with the serializer using its runtime type.
            void WriteObject(object item)
            {
                if (item == null)
                {
                    writer.WriteNull();
                }
                else if (IsSpecialDictionary(item.GetType()))
                {
                    WriteJson(writer, item, serializer);
                }
                else
                {
                    serializer.Serialize(writer, item, item.GetType());//List<KeyValuePair<key,value>的不能直接转化可能因为泛型refect问题
                }
            }
            if (value == null)
            {
                writer.WriteNull();
            }
            else
            {
                Type valueType = value.GetType();
                if (IsSpecialDictionary(valueType))
                {
                    writer.WriteStartArray();
                    // Example: a Dictionary<Foo,int> with one pair writes as
                    // [{"Key":{...},"Value":1}]; each value is fetched by indexing with its key.
                    System.Reflection.PropertyInfo _IKeys = valueType.GetProperty("Keys");
                    System.Reflection.PropertyInfo _IndexItem = valueType.GetProperty("Item");
                    foreach (var skey in (_IKeys.GetValue(value) as System.Collections.IEnumerable))
                    {
                        writer.WriteStartObject();
                        writer.WritePropertyName("Key");
                        WriteObject(skey);
                        var _Value = _IndexItem.GetValue(value, new[] { skey });
                        writer.WritePropertyName("Value");
                        WriteObject(_Value);
                        writer.WriteEndObject();
                    }

                    writer.WriteEndArray();
                }
                else
                {
                    throw new ArgumentOutOfRangeException(C.R("IDictionary<,>,且Key是非值类型，非String类型的"));
                }
            }
        }
    }
}
