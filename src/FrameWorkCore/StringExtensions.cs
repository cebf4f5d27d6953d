/*
 * Extension helpers for null checks, comma-separated membership, JSON validation, exception chains
 * and UTC offset text.
 */
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// 字符串与异常的常用扩展
    /// </summary>
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>
        /// 逗号分隔的列表中是否有 item 这一项（整项比较）
        /// </summary>
        public static bool CommaSpearatedContains(this string list, string item)
        {
            // Each list item is trimmed but item is not, and the match is case-sensitive: "a, b"
            // contains "b" but not " b".
            return list != null && item != null && list.Split(',').Any(a => a.Trim() == item);
        }

        public static bool IsValidJson(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }
            try
            {
                // Any JSON token counts, so a bare 42 or true is valid.
                JToken.Parse(value);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 异常及其内部异常的消息与堆栈
        /// </summary>
        public static string FullMessageAndStackTrace(this Exception ex)
        {
            var sb = new StringBuilder();
            // Follows InnerException only, so an AggregateException contributes just its first
            // inner exception.
            for (var e = ex; e != null; e = e.InnerException)
            {
                sb.AppendLine(e.GetType().FullName + ": " + e.Message).AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 时区偏移，如 +08:00
        /// </summary>
        public static string ToTimeZoneString(this TimeZoneInfo timeZone)
        {
            TimeSpan offset = timeZone.GetUtcOffset(DateTime.UtcNow);
            // The offset is taken at the current moment, so daylight saving changes it. The custom
            // hh format drops the sign, hence the prefix, e.g. -05:00.
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }
    }
}
