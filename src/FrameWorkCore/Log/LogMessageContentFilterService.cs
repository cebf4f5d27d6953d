/*
 * Masks the values of sensitive JSON properties inside log4net event messages before they are
 * written. FilterContent picks a regex pattern, which is the argument if one is given and
 * otherwise the log manager's FilterPattern. When the message object is exactly a LogEntity,
 * LogRequest or LogBusiness, it passes that object's string content fields through
 * FilterDangerousContent. That method parses text that is valid JSON and contains a pattern match,
 * masks the matching string properties in the token tree, and serializes the tree again. The event
 * is changed in place and then returned.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using log4net.Core;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Allevik.Framework.DependencyManagements;

namespace Allevik.FrameWorkCore.Log
{
    /// <summary>
    /// 日志内容过滤处理服务
    /// </summary>
    public class LogMessageContentFilterService : ISingleton
    {
        public LogMessageContentFilterService(IConfiguration configuration)
        {

        }

        /// <summary>
        /// 处理日志记录级别的危险信息过滤
        /// </summary>
        /// <param name="loggingEvent"></param>
        /// <param name="filterPattern"></param>
        /// <returns></returns>
        public LoggingEvent FilterContent(LoggingEvent loggingEvent, string filterPattern = null)
        {
            string sensitiveWordPattern = filterPattern;
            //若没有指定匹配，默认使用配置文件中的配置
            if (sensitiveWordPattern.IsNullOrEmpty())
            {
                sensitiveWordPattern = AllevikLogManager.GetManager().FilterPattern;
            }
            // If neither the argument nor the log manager supplies a pattern, the event passes
            // through unchanged.
            if (sensitiveWordPattern.IsNullOrEmpty())
            {
                return loggingEvent;
            }
            FilterContext context = new FilterContext { FilterPattern = sensitiveWordPattern };
            Type objectType = loggingEvent.MessageObject?.GetType();
            if (objectType != null)
            {
                // These are exact type comparisons, so subclasses of these types and all other
                // message types are returned untouched.
                if (objectType == typeof(LogEntity))
                {
                    FilterContentInternal(loggingEvent.MessageObject as LogEntity, context);
                }
                else if (objectType == typeof(LogRequest))
                {
                    FilterContentInternal(loggingEvent.MessageObject as LogRequest, context);
                }
                else if (objectType == typeof(global::LogBusiness))
                {
                    FilterContentInternal(loggingEvent.MessageObject as global::LogBusiness, context);
                }
            }
            return loggingEvent;
        }
        private void FilterContentInternal(LogEntity logEntity, FilterContext context)
        {
            logEntity.Content = FilterDangerousContent(logEntity.Content, context);
        }
        private void FilterContentInternal(LogRequest logEntity, FilterContext context)
        {

            // The request and response bodies are filtered independently with the same pattern.
            logEntity.Content.Request = FilterDangerousContent(logEntity.Content.Request, context);
            logEntity.Content.Response = FilterDangerousContent(logEntity.Content.Response, context);
        }
        private void FilterContentInternal(global::LogBusiness logEntity, FilterContext context)
        {
            logEntity.Content = FilterDangerousContent(logEntity.Content, context);
        }
        private string FilterDangerousContent(string originalContent, FilterContext filterContext)
        {
            // 如果日志内容能匹配到危险属性，则就需要对日志正文做处理
            if (originalContent != null && Regex.IsMatch(originalContent, filterContext.FilterPattern, RegexOptions.IgnoreCase) && originalContent.IsValidJson())
            {
                Newtonsoft.Json.Linq.JToken o = Newtonsoft.Json.Linq.JToken.Parse(originalContent);
                ReplaceDangerousProperties(o, filterContext);
                // JToken.ToString writes indented JSON, so filtered content can differ in layout
                // from the original even where no value changed.
                return o.ToString();
            }
            return originalContent;
        }

        /// <summary>
        /// 替换json对象中的危险属性内容
        /// </summary>
        /// <param name="token"></param>
        /// <param name="filterContext"></param>
        private void ReplaceDangerousProperties(JToken token, FilterContext filterContext)
        {
            //如果对象是JSON对象，则需要判断该节点属性是否为敏感属性
            JObject jsonObject = token as JObject;
            if (jsonObject != null)
            {
                // The loop runs over a copy of the property list so that values can be reassigned
                // while iterating.
                foreach (var p in jsonObject.Properties().ToList())
                {
                    // Only string values are masked. A matching name with an object or array value
                    // is recursed into instead, so its children are checked against their own
                    // names. A matching name with a number, such as "password": 1234, is left as
                    // is.
                    if (p.Value.Type == JTokenType.String && Regex.IsMatch(p.Name, filterContext.FilterPattern, RegexOptions.IgnoreCase))
                    {
                        //替换属性值
                        string propertyValue = p.Value.ToString();
                        string filteredValue = MaskDangerousValue(propertyValue);
                        p.Value = filteredValue;
                    }
                    else
                    {
                        ReplaceDangerousProperties(p.Value, filterContext);
                    }
                }
            }
            else
            {
                //如果对象是JSON数组，则需要遍历其中的元素节点
                JArray jsonArray = token as JArray;
                // Arrays are walked element by element. Primitive tokens that are not object
                // properties fall through both branches and are not changed.
                if (jsonArray != null)
                {
                    for (int i = 0; i < jsonArray.Count; i++)
                    {
                        ReplaceDangerousProperties(jsonArray[i], filterContext);
                    }
                }
            }
        }

        /// <summary>
        /// 遮罩掩盖相应的危险信息字符
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string MaskDangerousValue(string value)
        {
            // Values of two characters or fewer, including empty strings, are returned unmasked.
            if (value.Length <= 2)
            {
                return value;
            }
            // Keeps the first and last character and stars everything between them, so "secret"
            // becomes "s****t".
            return value[0] + new string('*', value.Length - 2) + value[value.Length - 1];
        }

        /// <summary>
        /// 过滤处理上下文，用来传递一些过滤处理的一些上下文变量
        /// </summary>
        public class FilterContext
        {
            /// <summary>
            /// 外部传入的危险属性匹配正则表达式
            /// </summary>
            public string FilterPattern { get; set; }
        }
    }
}
