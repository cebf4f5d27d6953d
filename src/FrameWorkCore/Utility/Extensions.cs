/*
 * Static extension helpers for end-of-day date adjustment, null-to-default filling, XML and JSON
 * conversion, string and SQL checks, check-digit arithmetic, DataTable row expansion and time-zone
 * conversion. The largest part walks an object graph by reflection: ToConvertValue and ToValidate
 * both use FindIEnumerable to tell sequences from plain objects and IsSimpleType to pick leaf
 * properties, then recurse into nested objects and collection items. ToConvertValue rewrites
 * comma-separated string values in place through each ConvertValueAttribute's key/name dictionary.
 * ToValidate gathers ValidatorFieldMessage entries whose Field is a path such as Items[0].Name,
 * built during the walk. The only shared state is the read-only WriteTypes array, and apart from
 * login state read through UserContext the methods need no call order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Allevik.FrameWorkCore.JsonEx;
using System.Security.Cryptography;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using Allevik.Framework.Core.StandardLib.Utility;

namespace Allevik.FrameWorkCore.Utility
{
    public static class Extensions
    {
        /// <summary>
        /// Treats an exact midnight as a date with no time part and moves it to 23:59:00 of the
        /// same day; any other time is returned unchanged, e.g. 00:00:00 becomes 23:59:00 while
        /// 00:00:01 stays as it is.
        /// </summary>
        public static DateTime AppendSpecialTime(this DateTime dt)
        {
            if (dt.ToString("HHmmss") == "000000")
                return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 00);
            else
                return dt;

        }

        /// <summary>
        /// Chooses the adjustment from the property's COL_FORMAT split on spaces. A single part
        /// with a midnight value becomes 23:59:59. Two parts whose second is exactly "HH:mm" get
        /// their seconds set to 59 when they are zero, e.g. 10:30:00 becomes 10:30:59. With no
        /// format, or any other shape, the value comes back unchanged.
        /// </summary>
        public static DateTime AppendSpecialTime(this DateTime dt, PropertyInfo pi)
        {
            var format = pi.GetFormatContextInfo();
            string dateFormat = format.udfSysFormatSet?.COL_FORMAT;
            if (string.IsNullOrEmpty(dateFormat))
                return dt;

            string[] info = dateFormat.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (info.Length == 1 && dt.Minute == 0 && dt.Hour == 0 && dt.Second == 0)
                return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
            if (info.Length == 2 && info[1] == "HH:mm" && dt.Second == 0)
                return new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 59);

            return dt;
        }

        /// <summary>
        /// Null passes through; otherwise the value is adjusted by the non-nullable overload.
        /// </summary>
        public static DateTime? AppendSpecialTime(this DateTime? dateTime)
        {
            if (dateTime != null)
                return ((DateTime)dateTime).AppendSpecialTime();
            return dateTime;
        }

        /// <summary>
        /// Null passes through; otherwise the format-driven non-nullable overload decides the
        /// adjustment.
        /// </summary>
        public static DateTime? AppendSpecialTime(this DateTime? dateTime, PropertyInfo propertyInfo)
        {
            if (dateTime != null)
                return ((DateTime)dateTime).AppendSpecialTime(propertyInfo);
            return dateTime;
        }

        /// <summary>
        /// Fills null properties in place by reflection: null strings become empty, and null int?,
        /// decimal? and double? values become zero; the same instance is returned. Non-nullable
        /// value properties never read as null, so only reference and nullable types reach a
        /// branch. A null of any other type is written back as null, so every public property that
        /// can read null must have a setter or SetValue throws. A null entity is returned as is.
        /// </summary>
        public static T ConvertNullToEmpty<T>(this T entity)
        {
            if (entity != null)
            {
                Type type = entity.GetType();

                PropertyInfo[] props = type.GetProperties();

                foreach (PropertyInfo prop in props)
                {
                    object val = prop.GetValue(entity);

                    if (val == null)
                    {
                        if (prop.PropertyType == typeof(string))
                        {
                            val = string.Empty;
                        }
                        else if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(int?))
                        {
                            val = 0;
                        }
                        else if (prop.PropertyType == typeof(decimal) || prop.PropertyType == typeof(decimal?))
                        {
                            val = Convert.ToDecimal(0);
                        }
                        else if (prop.PropertyType == typeof(double) || prop.PropertyType == typeof(double?))
                        {
                            val = Convert.ToDouble(0);
                        }
                        prop.SetValue(entity, val);
                    }
                }
            }
            return entity;
        }

        /// <summary>
        /// Applies ConvertNullToEmpty to each element; the returned list is new but holds the same,
        /// now mutated, instances. A null input gives null, not an empty list.
        /// </summary>
        public static List<T> ObjectConvertNullToEmpty<T>(this IEnumerable<T> list)
        {
            if (list == null)
                return null;
            List<T> newList = new List<T>();
            foreach (T entity in list.ToList())
            {
                newList.Add(entity.ConvertNullToEmpty());
            }
            return newList;
        }



        /// <summary>
        /// Returns the character at index as a one-character string, or an empty string when index
        /// is negative or past the end rather than throwing; a null s still throws.
        /// </summary>
        public static string CharAt(this string s, int index)
        {
            if (index >= s.Length || index < 0)
                return "";
            return s.Substring(index, 1);
        }
        /// <summary>
        /// Serializes through ToXml and calls ToString on its result, which is an XElement for a
        /// single object.
        /// </summary>
        public static string ToXML(this object obj)
        {
            return obj.ToXml().ToString();
        }
        /// <summary>
        /// Builds XML by reflection. A null input gives null, and a non-simple sequence gives an
        /// object array with one result per item, each named after element. Anything else gives an
        /// XElement with one child per public instance property. Names go through
        /// XmlConvert.EncodeName so property names with characters not allowed in XML still form
        /// legal element names, and an empty element name falls back to ROOT.
        /// </summary>
        public static object ToXml(this object input, string element = "ROOT")
        {
            if (input == null)
                return null;
            element = string.IsNullOrEmpty(element) ? "ROOT" : element;
            element = XmlConvert.EncodeName(element);
            var xml = new XElement(element);
            if (input != null)
            {
                var type = input.GetType();
                // A string is an IEnumerable of chars, but CheckIsSimpleType excludes it, so it is
                // never split into characters here.
                if (input is IEnumerable && !CheckIsSimpleType(type))
                {
                    // Cast boxes each element, so sequences of value types are handled as well.
                    return (input as IEnumerable).Cast<object>().Select(m =>
                    {

                        return ToXml(m, element);
                    }).ToArray();
                }
                else
                {
                    // Simple-typed properties become leaf elements holding the value, so a null
                    // one still appears as an empty element. Other properties recurse with the
                    // property name as the element name, and a null nested value yields null and
                    // is removed by the Where.
                    var s = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Select(prop => new
                        {
                            prop,
                            name = XmlConvert.EncodeName(prop.Name)
                        })
                        .Select(a => new
                        {
                            a,
                            val = a.prop.GetValue(input, null)
                        })
                        .Select(a => new
                        {
                            a,
                            value = CheckIsSimpleType(a.a.prop.PropertyType) ? new XElement(a.a.name, a.val) : ToXml(a.val, a.a.name)
                        })
                        .Where(a => a.value != null)
                        .Select(a => a.value);
                    xml.Add(s);
                }
            }
            return xml;
        }

        /// <summary>
        /// Non-primitive types that CheckIsSimpleType treats as XML leaves; matching is by exact
        /// type, so a type that is neither primitive nor listed here is walked as a nested object.
        /// </summary>
        static Type[] WriteTypes = new[]{
            typeof(string),
            typeof(DateTime),
            typeof(Enum),
            typeof(decimal?),
            typeof(Guid),
            typeof(Nullable<int>)
            };

        public static bool CheckIsSimpleType(this Type type)
        {
            return
                type.IsPrimitive ||
                (WriteTypes.Contains(type));
        }

        /// <summary>
        /// Joins the items with separator. When size is nonzero and the text is longer, it cuts the
        /// text so the result, including appendChar, is exactly size long. For example items 1 to 5
        /// with "," give "1,2,3,4,5" (9 chars); with size 6 that becomes "1,2" plus "...", six
        /// characters. An empty list gives an empty string, and the sequence is enumerated twice,
        /// by Count and by ToArray.
        /// </summary>
        public static string ToSplit<T>(this IEnumerable<T> list, string separator, int size = 0, string appendChar = "...")
        {
            string resutlt = string.Empty;
            if (list.Count() > 0)
            {
                resutlt = string.Join(separator, list.ToArray());
                if (resutlt.Length > size && size != 0)
                {
                    resutlt = resutlt.Substring(0, size - appendChar.Length) + appendChar;
                }
            }
            return resutlt;
        }

        /// <summary>
        /// Keeps the first size pieces of str split on split and rejoins them, e.g. "a.b.c" with
        /// '.' and 2 gives "a.b". If str has fewer pieces than size, or is null or empty, the
        /// result is an empty string rather than the whole input.
        /// </summary>
        public static string ToSplit(this string str, char split, int size)
        {
            if (!string.IsNullOrEmpty(str))
            {
                string[] lst = str.Split(split);
                if (lst.Length >= size)
                {
                    string[] reArr = new string[size];
                    for (var i = 0; i < size; i++)
                    {
                        reArr[i] = lst[i];
                    }
                    return string.Join(split.ToString(), reArr);
                }
            }
            return "";
        }

        /// <summary>
        /// A null object gives an empty string, not the JSON literal null.
        /// </summary>
        public static string ToJson(this object obj)
        {
            if (obj == null)
                return "";
            return JsonEx.JsonConvert.JsonSerializer(obj, false);
        }

        /// <summary>
        /// Copies by serializing to JSON and deserializing as T, so the result is a new object
        /// built only from what survives the round trip; null gives default(T).
        /// </summary>
        public static T QtCopy<T>(this T obj)
        {
            if (obj == null)
                return default(T);
            return JsonEx.JsonConvert.DeserializeObject<T>(JsonEx.JsonConvert.JsonSerializer(obj, false));
        }

        /// <summary>
        /// Lazily yields only the strings that are neither null nor empty; whitespace-only strings
        /// pass through. The list is not read until enumeration, so a null list throws only then.
        /// </summary>
        public static IEnumerable<string> RemoveNull(this IEnumerable<string> list)
        {
            foreach (string s in list)
            {
                if (!string.IsNullOrEmpty(s))
                    yield return s;
            }
        }


        /// <summary>
        /// true=代码转中文，false中文转代码
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isRead"></param>
        /// <param name="depth"></param>
        /// <returns></returns>
        public static T ToConvertValue<T>(this object obj, bool isRead = true, int depth = 5) where T: class
        {

            // Mutates obj in place through ConvertValue and returns it cast with as, so a result
            // that is not a T comes back as null even though the conversion has already run.
            return ConvertValue(obj, isRead, depth) as T;
        }


        /// <summary>
        /// Starts the recursive Validate walk with an empty path; an empty Validators list means no
        /// field failed.
        /// </summary>
        public static ValidatorResult ToValidate(this object obj, bool isRead = true, int depth = 3)
        {
            List<ValidatorFieldMessage> messageList = Validate(obj, isRead, "", depth);
            return new ValidatorResult { Validators = messageList };
        }

        /// <summary>
        /// Walks obj recursively and rewrites, in place, every string property marked with
        /// ConvertValueAttribute; other simple properties are left alone. Sequences are found with
        /// FindIEnumerable and their items visited one by one, and non-simple properties are
        /// followed into nested objects. The same instance is returned.
        /// </summary>
        private static object ConvertValue(object obj, bool isRead, int depth)
        {
            if (obj == null)
            {
                return obj;
            }
            Type objType = obj.GetType();
            Type IEnumerableType = FindIEnumerable(objType);
            if (IEnumerableType != null)
            {
                // Each collection level lowers depth before the check. A collection reached
                // through a property was already lowered once at that property, so the walk stops
                // visiting items once depth reaches zero.
                depth -= 1;
                // The as cast relies on covariance, which holds only for reference-type elements;
                // a sequence of value types such as List<int> yields null here and its items are
                // not visited.
                IEnumerable<object> objs = obj as IEnumerable<object>;
                if (depth > 0 && objs != null)
                {
                    foreach (object item in objs)
                    {
                        ConvertValue(item, isRead, depth);
                    }
                }
            }
            else
            {
                PropertyInfo[] propertyInfos = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    PropertyInfo propertyInfo = propertyInfos[i];
                    Type type = propertyInfo.PropertyType;
                    if (IsSimpleType(type))
                    {
                        ConvertValueAttribute convertValueAttribute = propertyInfo.GetCustomAttributeEx<ConvertValueAttribute>("ConvertValueAttribute");
                        if (convertValueAttribute != null)
                        {
                            if (IsRealString(type))
                            {
                                object val = propertyInfo.GetValue(obj);
                                if (val != null)
                                {
                                    Dictionary<string, string> dic = convertValueAttribute.GetKeyNameDictionary();
                                    if (dic.Any())
                                    {
                                        // Each comma-separated piece is mapped on its own. Reading
                                        // replaces a known key with its name and keeps unknown
                                        // pieces; writing maps a name back to its key and drops
                                        // unknown pieces. With {"1":"Yes","2":"No"}, reading "1,3"
                                        // gives "Yes,3" and writing "Yes,Maybe" gives "1".
                                        string[] strs = val.ToString().Split(',');
                                        List<string> results = new List<string>();
                                        foreach (string s in strs)
                                        {
                                            if (isRead)
                                                results.Add(dic.ContainsKey(s.ToString()) ? dic[s.ToString()] : s);
                                            else
                                            {
                                                if (dic.ContainsValue(s.ToString()))
                                                    results.Add(dic.First(a => a.Value.Equals(s.ToString())).Key);
                                            }
                                        }
                                        // When writing leaves no piece mapped, the original value
                                        // is kept, so "Maybe" alone stays "Maybe" instead of
                                        // becoming empty.
                                        val = results.Any() ? string.Join(",", results) : val;
                                        propertyInfo.SetValue(obj, val);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Type PairsType = FindIEnumerable(type);
                        if (PairsType != null)
                        {
                            // This lowered depth stays in effect for the rest of this object's
                            // properties, not just for this one.
                            depth -= 1;
                            object objItem = propertyInfo.GetValue(obj);
                            if (objItem != null)
                            {
                                ConvertValue(objItem, isRead, depth);
                            }
                        }
                        else
                        {

                            // Nested plain objects recurse with depth unchanged, so depth limits
                            // only collection nesting.
                            if (propertyInfo.GetValue(obj) != null)
                            {
                                ConvertValue(propertyInfo.GetValue(obj), isRead, depth);
                            }
                        }
                    }

                }
            }
            return obj;
        }

        /// <summary>
        /// 检查是否含有脚本字符
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool IsScriptCharacter(this string content)
        {
            // Returns true when the content holds none of three kinds of script markup. The
            // stripped text is thrown away; only whether any Regex.Replace changed the text
            // matters, so true means no script was found. A null content throws from
            // Regex.Replace.
            var oldContent = content;

            //去除注释
            var commentPattern = "(?'comment'<!--.*?--[ /n/r]*>)";
            //过滤包含在<script></script>内的客户端脚本
            var scriptPattern = @"(?'script'<[ /n/r]*script[^>]*>.*?<[ /n/r]*/script[^>]*>)";
            // (?s) lets . cross line breaks, so a comment or script block spanning several lines
            // is matched whole, and the lazy .*? stops at the first closing tag.
            var matchContentPattern = string.Format(@"(?s)({0}|{1})", commentPattern, scriptPattern);
            content = Regex.Replace(content, matchContentPattern, string.Empty, RegexOptions.IgnoreCase);

            //过滤href，Src属性中包含vbscript:或javascript:的内容
            matchContentPattern = @" href[ ^=]*= *[\s\S]*script *:";
            // This pattern needs a space before href, so an attribute at the very start of the
            // string does not match.
            content = Regex.Replace(content, matchContentPattern, string.Empty, RegexOptions.IgnoreCase);

            //包含客户端脚本的外部文件
            matchContentPattern = @" src *= *['""]?[^\.]+\.(js|vbs|asp|aspx|php|jsp)['""]";
            // Matches a src value naming a file with one of the listed extensions; a quote after
            // the extension is required for a match.
            content = Regex.Replace(content, matchContentPattern, string.Empty, RegexOptions.IgnoreCase);

            return oldContent == content;
        }

        /// <summary>
        /// Recursive core of ToValidate: collects messages for obj and everything below it, with
        /// logName holding the path of obj so far. A non-empty logName gets a trailing dot so child
        /// names append directly, e.g. "Order" plus property "Name" gives "Order.Name".
        /// </summary>
        private static List<ValidatorFieldMessage> Validate(object obj, bool isRead, string logName, int depth)
        {
            if (logName != "")
            {
                logName = logName + ".";
            }
            List<ValidatorFieldMessage> messageList = new List<ValidatorFieldMessage>();
            if (obj == null)
            {
                return messageList;
            }

            Type objType = obj.GetType();
            Type IEnumerableType = FindIEnumerable(objType);
            if (IEnumerableType != null)
            {
                IEnumerable<object> objs = obj as IEnumerable<object>;

                if (depth > 0 && objs != null)
                {
                    // Unlike ConvertValue, depth is checked here before it is lowered, and only
                    // collection levels lower it.
                    depth -= 1;
                    int num = 0;
                    foreach (object item in objs)
                    {
                        string objName = objType.Name;
                        if (objType.Name == "List`1")
                        {
                            objName = "";
                        }
                        // Item paths use the collection type's name, which is dropped for List<T>,
                        // and then ".[" is folded to "[". A List<T> property Items gives logName
                        // "Items.", then "Items.[0]", then "Items[0]".
                        string itemLogName = logName + objName + "[" + num + "]";
                        // Union also drops entries equal to ones already collected, using the
                        // message type's equality.
                        messageList = messageList.Union(Validate(item, isRead, itemLogName.Replace(".[", "["), depth)).ToList();
                        num += 1;
                    }
                }
            }
            else
            {
                foreach (PropertyInfo item in objType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Messages name the field by its JSON name where one is declared, so paths use
                    // the serialized property names.
                    string displayName = GetPropertyDisplayName(item);
                    Type type = item.PropertyType;

                    Type IEnumerableType2 = FindIEnumerable(type);

                    if (IEnumerableType2 != null)
                    {
                        string newLogName = logName + displayName;
                        var itemval = item.GetValue(obj);
                        if (itemval != null)
                        {
                            messageList = messageList.Union(Validate(itemval, isRead, newLogName, depth)).ToList();
                        }
                    }
                    else
                    {
                        if (IsSimpleType(type))
                        {
                            // Type is generic here only as Nullable<T>, since IsSimpleType accepts
                            // no other generic type, so type2 is the underlying type. Names
                            // outside the list, such as Single or Int16, get no checks at all.
                            Type type2 = type.IsGenericType ? Nullable.GetUnderlyingType(type) : type;
                            string tname = type2.Name;
                            if (!new string[]
                                {
                            "String",
                            "DateTime",
                            "Boolean",
                            "Int32",
                            "Double",
                            "Decimal"
                            ,"Int64"
                                }.Contains(tname))
                            {
                                continue;
                            }
                            object itemval = item.GetValue(obj);
                            RequiredAttribute requiredAttribute = item.GetCustomAttributeEx<System.ComponentModel.DataAnnotations.RequiredAttribute>("RequiredAttribute");
                            // IsNullString counts null, empty and whitespace-only values as
                            // missing, so a required " " fails; the message is the same for every
                            // type.
                            if (requiredAttribute != null && IsNullString(itemval))
                            {
                                messageList.Add(new ValidatorFieldMessage
                                {
                                    Field = logName + displayName,
                                    ErrorMessage = "不能为空"
                                });
                                continue;
                            }
                            // A required DateTime that holds default(DateTime) is treated as
                            // empty, in any culture.
                            if ((requiredAttribute != null && tname == "DateTime") && (!IsNullString(itemval) && (DateTime)itemval == default(DateTime)))
                            {
                                messageList.Add(new ValidatorFieldMessage
                                {
                                    Field = logName + displayName,
                                    ErrorMessage = "不能为空"
                                });
                                continue;
                            }

                            if (!IsNullString(itemval))
                            {
                                ConvertValueAttribute convertValueAttribute = item.GetCustomAttributeEx<ConvertValueAttribute>("ConvertValueAttribute");
                                // With ConvertValueAttribute, the value is checked piece by piece
                                // and the continue below skips all string checks. Reading accepts
                                // only keys, while writing accepts either a name or a key. Each
                                // unknown piece adds its own message quoting the whole value and
                                // up to three sample pairs, so "1,x,y" with two unknown pieces
                                // adds two messages.
                                if (convertValueAttribute != null)
                                {
                                    Dictionary<string, string> dic = convertValueAttribute.GetKeyNameDictionary();
                                    bool look = false;
                                    foreach (string s in itemval.ToString().Split(','))
                                    {
                                        if (isRead)
                                            look = dic.ContainsKey(s.ToString());
                                        else
                                        {
                                            look = dic.ContainsValue(s.ToString());
                                            if (!look)
                                            {
                                                look = dic.ContainsKey(s.ToString());
                                            }
                                        }
                                        if (!look)
                                        {
                                            var errMsg = isRead ? string.Format("'{0}'不存在,值必须为'{1}'等.", itemval, string.Join(",", dic.Take(3).Select(x => x.Key + "(" + x.Value + ")"))) : string.Format("'{0}'不存在,值必须为'{1}'等.", itemval, string.Join(",", dic.Take(3).Select(x => x.Key + "|" + x.Value)));
                                            messageList.Add(new ValidatorFieldMessage
                                            {
                                                Field = logName + displayName,
                                                ErrorMessage = errMsg
                                            });
                                        }
                                    }
                                    continue;
                                }
                            }

                            // String checks run in a fixed order and stop at the first failure:
                            // length limit, script markup, DTOEditAttribute character rules, then
                            // compositive key, so a value reports at most one string error.
                            if (type2.Name == "String" && itemval != null)
                            {
                                // A length of zero or less from AttrTool means no limit is
                                // applied.
                                int strLength = AttrTool.GetStringLengthFromAttribute(null, item, objType);
                                if (strLength > 0 && itemval.ToString().Length > strLength)
                                {
                                    messageList.Add(new ValidatorFieldMessage
                                    {
                                        Field = logName + displayName,
                                        ErrorMessage = "长度不能超过" + strLength + "个."
                                    });
                                    continue;
                                }

                                if (itemval == null || string.IsNullOrEmpty(itemval.ToString()))
                                {
                                    continue;
                                }

                                // IsScriptCharacter returns true when no script markup is found,
                                // so false here means markup was present.
                                if (!itemval.ToString().IsScriptCharacter())
                                {
                                    messageList.Add(new ValidatorFieldMessage
                                    {
                                        Field = logName + displayName,
                                        ErrorMessage = "不能包含js特殊字符"
                                    });
                                    continue;
                                }

                                DTOEditAttribute attr = item.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");
                                if (attr != null)
                                {
                                    CharacterType chaType = StringUtil.GetCharacterType(attr);
                                    if (chaType != CharacterType.None)
                                    {
                                        string result = StringUtil.GetValidateMessage(chaType, itemval.ToString());
                                        if (!string.IsNullOrEmpty(result))
                                        {
                                            messageList.Add(new ValidatorFieldMessage
                                            {
                                                Field = logName + displayName,
                                                ErrorMessage = result
                                            });
                                            continue;
                                        }
                                    }
                                    // Compositive key rules apply only while a user is logged in,
                                    // because the user's TTID is read before the switch.
                                    if (attr.CompositiveKey > 0 && UserContext.IsLogin())
                                    {
                                        string ttid = UserContext.GetLoginUser().TTID;
                                        string[] parts = itemval.ToString().Split('.');
                                        switch (attr.CompositiveKey)
                                        {
                                            case 1:
                                                if (parts.Length >= 1)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    messageList.Add(new ValidatorFieldMessage
                                                    {
                                                        Field = logName + displayName,
                                                        ErrorMessage = "格式错误，正确格式如：DBA.Test"
                                                    });
                                                    continue;
                                                }
                                            case 2:
                                                // Case 2 needs the user's TTID followed by a dot
                                                // somewhere in the value and at least two
                                                // dot-separated parts. With TTID T1, "T1.DBA.Test"
                                                // passes and "DBA.Test" fails.
                                                if (itemval.ToString().Contains(ttid + ".") && parts.Length >= 2)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    messageList.Add(new ValidatorFieldMessage
                                                    {
                                                        Field = logName + displayName,
                                                        ErrorMessage = "格式错误,正确格式如：TTID.DBA.Test"
                                                    });
                                                    continue;
                                                }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Nested objects are named by the CLR property name, not the JSON
                            // display name used elsewhere, and depth is not lowered for them.
                            string newLogName = logName + item.Name;
                            var itemval = item.GetValue(obj);
                            if (itemval != null)
                            {
                                messageList = messageList.Union(Validate(itemval, isRead, newLogName, depth)).ToList();
                            }
                        }
                    }
                }
            }
            return messageList;
        }

        /// <summary>
        /// Picks the field name for messages: the System.Text.Json JsonPropertyName first, then the
        /// Newtonsoft JsonProperty PropertyName, then the property's own name. A JsonProperty with
        /// no PropertyName falls through to the CLR name.
        /// </summary>
        private static string GetPropertyDisplayName(PropertyInfo fieldProperty)
        {
            string displayName = string.Empty;

            if (string.IsNullOrEmpty(displayName))
            {
                JsonPropertyNameAttribute removePrefixNameAttribute = fieldProperty.GetCustomAttribute<JsonPropertyNameAttribute>();
                if (removePrefixNameAttribute != null)
                {
                    displayName = removePrefixNameAttribute.Name;
                }
            }

            if (string.IsNullOrEmpty(displayName))
            {
                JsonPropertyAttribute removePrefixNameAttribute = fieldProperty.GetCustomAttribute<JsonPropertyAttribute>();
                if (removePrefixNameAttribute != null)
                {
                    displayName = removePrefixNameAttribute.PropertyName;
                }
            }

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = fieldProperty.Name;
            }
            return displayName;
        }

        /// <summary>
        /// 转换时间格式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToConvertDate(this string str)
        {
            // Replaces each timestamp shaped like digits-digits-digits T hh:mm:ss.fraction+hh:mm
            // with its Convert.ToDateTime result written as yyyy-MM-dd HH:mm:ss, dropping the
            // fraction and offset. Parsing applies the offset, so the written time is in the local
            // time zone. Timestamps with Z, a negative offset or no fraction are left as they are.
            // A null str throws.
            return str = Regex.Replace(str,
                @"\d+[\-]+\d+[\-]\d+T\d+[\:]\d+[\:]\d+[\.]\d+\+\d+[\:]\d+",
                match => Convert.ToDateTime(match.Value).ToString("yyyy-MM-dd HH:mm:ss"));
        }

        private static bool IsNullString(this object obj)
        {
            // Formats obj with "{0}", so any object whose text is blank counts as empty; a
            // DateTime or a number never does.
            return obj == null || string.IsNullOrWhiteSpace(string.Format("{0}", obj));
        }

        /// <summary>
        /// Leaf types for the reflection walks: primitives, string, decimal, DateTime and their
        /// nullable forms. This is a different set from CheckIsSimpleType, which the XML code uses.
        /// </summary>
        private static bool IsSimpleType(Type type)
        {
            bool IsNullableType(Type t) => t.GetTypeInfo().IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);

            if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
                return true;

            if (IsNullableType(type))
                return IsSimpleType(Nullable.GetUnderlyingType(type));

            return false;
        }

        /// <summary>
        /// 是否是真正的字符串
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsRealString(Type type)
        {
            // Gives true only for string; a nullable wrapper is unwrapped first, and every value
            // type then gives false.
            if (IsNullableType(type))
            {
                return IsRealString(Nullable.GetUnderlyingType(type));
            }
            else
            {
                return type == typeof(string);
            }
        }

        private static bool IsNullableType(Type type)
        {
            bool dd = type.GetTypeInfo().IsGenericType;
            return dd && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// Finds the IEnumerable&lt;X&gt; that seqType implements, or returns null. Strings are
        /// excluded so they stay scalar, arrays use their element type, and a generic type's own
        /// arguments are tried first, then each interface, then the base chain. List&lt;Foo&gt;
        /// gives IEnumerable&lt;Foo&gt;. Dictionary&lt;K,V&gt; fails on K and V and is found
        /// through an interface as IEnumerable&lt;KeyValuePair&lt;K,V&gt;&gt;. A non-generic
        /// collection such as ArrayList gives null and is walked as a plain object.
        /// </summary>
        private static Type FindIEnumerable(Type seqType)
        {
            if (seqType == null || seqType == typeof(string))
                return null;
            if (seqType.IsArray)
                return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
            if (seqType.IsGenericType)
            {
                foreach (Type arg in seqType.GetGenericArguments())
                {
                    Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
                    if (ienum.IsAssignableFrom(seqType))
                    {
                        return ienum;
                    }
                }
            }
            Type[] ifaces = seqType.GetInterfaces();
            if (ifaces != null && ifaces.Length > 0)
            {
                foreach (Type iface in ifaces)
                {
                    Type ienum = FindIEnumerable(iface);
                    if (ienum != null) return ienum;
                }
            }
            if (seqType.BaseType != null && seqType.BaseType != typeof(object))
            {
                return FindIEnumerable(seqType.BaseType);
            }
            return null;
        }

        /// <summary>
        /// 检测Sql语句中是否包含危险字符,检查delete,drop,exec,update
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static bool CheckSql(string sql)
        {
            // A keyword counts when any white space follows it, a tab or line break too, but not
            // at the end of the string. A null sql throws.
            if (Regex.IsMatch(sql.ToUpper(), @"(DELETE|DROP|EXEC|UPDATE)\s"))
            {
                // True means a listed keyword was found. The match is not tied to word starts, so
                // a name such as LAST_UPDATE followed by a space also counts.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检测字符串中是否包含特殊字符
        /// </summary>
        /// <param name="str"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static bool IsSpecialCharacter(this string str, out string error)
        {
            error = "";
            // Returns true when every character is allowed: ASCII letters and digits, CJK unified
            // ideographs, white space, and - . ( ) [ ] / _, plus full-width parentheses,
            // lenticular brackets and the em dash. The * lets an empty string pass, error is set
            // only on failure, and a null str throws.
            if (!Regex.IsMatch(str, @"^[a-zA-Z0-9\u4e00-\u9fa5\-\.\(\)\[\]\（\）\【\】\—\s\/_]*$"))
            {
                error = C.R("请输入字母数字短横线中文小数点括号");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 将字典内值进行资源转化
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ToConvertResource(this Dictionary<string, string> dict)
        {
            // A null or empty dictionary comes back as the same instance; otherwise a new
            // dictionary is built with the same keys and each value passed through C.R.
            if (dict != null && dict.Any())
            {
                return dict.ToDictionary(a => a.Key, a => C.R(a.Value));
            }
            return dict;
        }

        /// <summary>
        /// 判断用户输入类型是否为可以排序的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsNumericType(this Type type)
        {
            // Only Nullable<T> is expected among generic types. Any other generic type unwraps to
            // null, and Type.GetTypeCode(null) gives TypeCode.Empty, so the result is false. An
            // enum reports its underlying integer type code and so counts as numeric.
            type = type.IsGenericType ? Nullable.GetUnderlyingType(type) : type;
            var typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 验证检验码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static bool VerifyCheckCode(this string code)
        {
            // The code must be one or more ASCII digits: an empty string throws the exception
            // below, and null throws from Regex.IsMatch.
            if (!Regex.IsMatch(code, @"^[0-9]+$"))
                throw new Exception("编码为空或存在非数字类型字符");
            // Digits are reversed so the check digit sits at position 1. Positions 2 onward get
            // the same weights ComputeCheckCode gives the original code, since the one-place shift
            // swaps odd and even. For "1236": reversed 6,3,2,1, checkCode 6, even_sum 3+1=4,
            // odd_sum 2, (4*3+2)%10=4, expected 10-4=6, so the result is true.
            var arrCheerCode = code.ToCharArray().Select(c => int.Parse(c.ToString())).Reverse().ToList();
            int checkCode = 0;
            int odd_sum = 0, even_sum = 0;
            for (int i = 1; i <= arrCheerCode.Count; i++)
            {
                if (i == 1)
                {
                    checkCode = arrCheerCode[i - 1];
                }
                else
                {
                    if (i % 2 == 0)
                        even_sum += arrCheerCode[i - 1];//偶数
                    else
                        odd_sum += arrCheerCode[i - 1];//奇数
                }
            }

            int odd_plus1 = (even_sum * 3 + odd_sum) % 10;
            return checkCode == (odd_plus1 == 0 ? 0 : 10 - odd_plus1);
        }

        /// <summary>
        /// 计算原始编码的检验码
        /// </summary>
        /// <param name="originCode"></param>
        /// <returns></returns>
        public static string ComputeCheckCode(this string originCode)
        {
            if (!Regex.IsMatch(originCode, @"^[0-9]+$"))
                throw new Exception("编码为空或存在非数字类型字符");
            // Reversed, the last digit of the original code is position 1, and odd positions weigh
            // 3. For "123": reversed 3,2,1, odd_sum 3+1=4, even_sum 2, (4*3+2)%10=4, check digit
            // 10-4=6, so the full code "1236" passes VerifyCheckCode.
            var arrCheerCode = originCode.ToCharArray().Select(c => int.Parse(c.ToString())).Reverse().ToList();
            int odd_sum = 0, even_sum = 0;
            for (int i = 1; i <= arrCheerCode.Count; i++)
            {
                if (i % 2 == 0)
                    even_sum += arrCheerCode[i - 1];//偶数
                else
                    odd_sum += arrCheerCode[i - 1];//奇数
            }
            // A remainder of zero gives check digit 0 rather than 10, so the result is always one
            // digit.
            var remainder = (odd_sum * 3 + even_sum) % 10;
            if (remainder != 0)
                return (10 - remainder).ToString();
            else
                return "0";
        }

        /// <summary> 
        /// 按固定次数扩充Table
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="times"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public static DataTable ExpandRowsByFixTime(this DataTable dt, int times, string newTableName = null)
        {
            if (times <= 0)
            {
                throw new Exception(C.R("扩充次数必须大于") + "0");
            }
            // Clone copies the columns, constraints and primary key but no rows. The sequence
            // column is appended last, which is why its value goes into the final slot of each row
            // array. If both EXPAND_ROW_INTERNAL_SEQ and EXPAND_ROW_INTERNAL_SEQ1 already exist,
            // Columns.Add throws.
            DataTable newTable = dt.Clone();
            DataColumn sequenceColumn = null;
            if (!newTable.Columns.Contains("EXPAND_ROW_INTERNAL_SEQ"))
            {
                sequenceColumn = new DataColumn("EXPAND_ROW_INTERNAL_SEQ", typeof(int));
            }
            else
            {
                sequenceColumn = new DataColumn("EXPAND_ROW_INTERNAL_SEQ1", typeof(int));
            }
            newTable.Columns.Add(sequenceColumn);
            DataColumn[] pk = new DataColumn[newTable.PrimaryKey.Length + 1];
            for (int i = 0; i < newTable.PrimaryKey.Length; i++)
            {
                pk[i] = newTable.PrimaryKey[i];
            }
            pk[pk.Length - 1] = sequenceColumn;
            // Without a source key the sequence alone would have to be unique across all rows.
            if (pk.Length > 1) newTable.PrimaryKey = pk;
            // Each source row is emitted times times with sequence 1..times, e.g. two rows with
            // times 3 give six rows numbered 1,2,3,1,2,3. Rows.Add builds a new row from the
            // array's values, so one buffer is reused for every copy. With a source key, key plus
            // sequence stays unique.
            foreach (DataRow row in dt.Rows)
            {
                var objArr = new object[row.ItemArray.Length + 1];
                for (int i = 0; i < row.ItemArray.Length; i++)
                {
                    objArr[i] = row.ItemArray[i];
                }
                for (int i = 0; i < times; i++)
                {
                    objArr[row.ItemArray.Length] = i + 1;
                    newTable.Rows.Add(objArr);
                }
            }
            if (!string.IsNullOrEmpty(newTableName))
            {
                newTable.TableName = newTableName;
            }
            return newTable;
        }

        /// <summary> 
        /// 按特殊列的次数扩充Table，比如XX表，扩充是表中的QTY列
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="colName"></param>
        /// <param name="newTableName"></param>
        /// <returns></returns>
        public static DataTable ExpandRowsBySpecificColumn(this DataTable dt, string colName, string newTableName = null)
        {
            if (string.IsNullOrEmpty(colName) || !dt.Columns.Contains(colName))
            {
                throw new Exception("请提供正确的列名");
            }

            // Builds the result schema the same way as ExpandRowsByFixTime, including the fallback
            // sequence column name and the extended primary key.
            DataTable newTable = dt.Clone();
            DataColumn sequenceColumn = null;
            if (!newTable.Columns.Contains("EXPAND_ROW_INTERNAL_SEQ"))
            {
                sequenceColumn = new DataColumn("EXPAND_ROW_INTERNAL_SEQ", typeof(int));
            }
            else
            {
                sequenceColumn = new DataColumn("EXPAND_ROW_INTERNAL_SEQ1", typeof(int));
            }
            newTable.Columns.Add(sequenceColumn);
            DataColumn[] pk = new DataColumn[newTable.PrimaryKey.Length + 1];
            for (int i = 0; i < newTable.PrimaryKey.Length; i++)
            {
                pk[i] = newTable.PrimaryKey[i];
            }
            pk[pk.Length - 1] = sequenceColumn;
            // Without a source key the sequence alone would have to be unique across all rows.
            if (pk.Length > 1) newTable.PrimaryKey = pk;
            int times = 1;
            foreach (DataRow row in dt.Rows)
            {
                // A failed parse sets times to 0, which the check below turns into 1. So a DBNull,
                // fractional or non-numeric quantity such as "2.5" still keeps the row once, while
                // "3" gives three copies.
                int.TryParse(row[colName].ToString(), out times);
                if (times <= 0)
                {
                    times = 1;
                }
                var objArr = new object[row.ItemArray.Length + 1];
                for (int i = 0; i < row.ItemArray.Length; i++)
                {
                    objArr[i] = row.ItemArray[i];
                }
                for (int i = 0; i < times; i++)
                {
                    objArr[row.ItemArray.Length] = i + 1;
                    newTable.Rows.Add(objArr);
                }
            }
            if (!string.IsNullOrEmpty(newTableName))
            {
                newTable.TableName = newTableName;
            }
            return newTable;
        }

        /// <summary>
        /// The zone comes from the argument, otherwise from the logged-in user's SHOW_TIME_ZONE;
        /// with neither, dt is returned unchanged.
        /// </summary>
        public static DateTime TimeZoneConvert(this DateTime dt, string timeZone = null)
        {
            if (string.IsNullOrEmpty(timeZone))
            {
                if (UserContext.IsLogin())
                {
                    timeZone = UserContext.GetLoginUser()?.SHOW_TIME_ZONE;
                }
            }
            if (string.IsNullOrEmpty(timeZone))
            {
                return dt;
            }
            // dt is always read as local time: SpecifyKind resets Kind to Unspecified, because
            // ConvertTime throws when a Utc-kind value is given with Local as the source zone.
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), TimeZoneInfo.Local, TimeZoneHelper.FindSystemTimeZoneByAnyId(timeZone));
        }
    }
}
