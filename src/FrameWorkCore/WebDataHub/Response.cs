/*
 * Holds a parsed response body and reads values from it by path, for use by the templates and
 * conditions of later requests. JSON values come from JObject.SelectToken, and XML values come
 * from an XPath built by turning dots into slashes. transferrExp escapes a value to suit the
 * template it will be placed in. The name lookups all use PropertyValues, which lazily walks every
 * nested property in document order. The first-value, all-values and ref overloads differ only in
 * how they collect that sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// 一个请求的响应：解析后的 JSON（或 XML），供后续请求的模板与条件按路径取值
    /// </summary>
    public class Response
    {
        public ResponseType ResultType { get; set; }

        public JObject JsonObj { get; set; }

        public XmlDocument XmlObj { get; set; }

        public string GetJobjStrValue(string path) => GetJobjectValue(path)?.ToString();

        /// <summary>
        /// When JsonObj is null the null-conditional yields null, and SelectToken also returns null
        /// when the path matches nothing.
        /// </summary>
        public JToken GetJobjectValue(string path) => JsonObj?.SelectToken(path);

        /// <summary>
        /// A dotted path becomes an XPath, so "a.b" selects "a/b"; a null XmlObj yields null
        /// instead of an iterator.
        /// </summary>
        public XPathNodeIterator GetXmlObjValue(string path) => XmlObj?.CreateNavigator().Select(path.Replace(".", "/"));

        /// <summary>
        /// 按模板格式转义取到的值：JSON 模板按 JSON 字符串内容转义，XML 模板按 XML 转义
        /// </summary>
        public static string transferrExp(string value, string requestTemplate)
        {
            // Leading whitespace is ignored, so "  {" still counts as a JSON template; a null
            // template becomes empty and the value is returned unchanged.
            string template = requestTemplate?.TrimStart() ?? "";
            if (value == null)
            {
                return null;
            }
            if (template.StartsWith("{") || template.StartsWith("["))
            {
                string json = JsonConvert.ToString(value);
                // JsonConvert.ToString returns a quoted, escaped JSON string, and cutting off the
                // first and last characters leaves only the inner content, ready to splice between
                // quotes the template already has; for example a"b becomes "a\"b" and then a\"b.
                return json.Substring(1, json.Length - 2);
            }
            // Templates that start with "<" get XML escaping through SecurityElement.Escape; any
            // other template gets the raw value.
            return template.StartsWith("<") ? SecurityElement.Escape(value) : value;
        }

        /// <summary>
        /// 第一个名为 name 的属性的值（任意层级）
        /// </summary>
        public static JToken GetJobjectFirstValue(string name, JObject jobj) => FindToken(jobj, name);

        /// <summary>
        /// 所有名为 name 的属性的值（任意层级，按文档顺序）；数组值展开为其元素
        /// </summary>
        public static List<JToken> GetJobjectValues(string name, JObject jobj)
        {
            // Only one level of arrays is expanded: properties id = 1 and id = [2,3] give [1, 2,
            // 3], but a nested [[4]] stays as the inner array [4].
            return PropertyValues(jobj, name).SelectMany(t => t is JArray array ? array.Children() : (IEnumerable<JToken>)new[] { t }).ToList();
        }

        public static JToken FindToken(JToken token, string name) => PropertyValues(token, name).FirstOrDefault();

        public static void FindToken(JToken token, string name, ref List<JToken> result)
        {
            // A null list is replaced by a new one through ref, and matches are appended to any
            // entries already in it.
            result = result ?? new List<JToken>();
            result.AddRange(PropertyValues(token, name));
        }

        /// <summary>
        /// 名为 name 的属性的值（任意层级，按文档顺序），按需逐个读出
        /// </summary>
        private static IEnumerable<JToken> PropertyValues(JToken token, string name)
        {
            // DescendantsAndSelf includes the token itself, and names are matched by exact,
            // case-sensitive comparison; a non-container such as a JValue or null yields nothing.
            return token is JContainer container
                ? container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == name).Select(p => p.Value)
                : Enumerable.Empty<JToken>();
        }
    }
}
