/*
 * Turns a framework log entity carried by a log4net event into one compact JSON object. It
 * serializes the entity, masks secrets, adds the fixed fields a collector reads, then fits the
 * result to a byte budget. Redaction runs before those fields are added. It walks objects, arrays
 * and strings that themselves hold JSON, masking by property name, by header and key=value
 * patterns, and by an optional caller regex. Output larger than maxBytes is marked truncated, and
 * the longest non-required string is halved until it fits.
 */
using log4net.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Allevik.FrameWorkCore.Log
{
    public static class StructuredLogFormatter
    {
        /// <summary>
        /// Property names are matched whole and case-insensitively; the whole value is replaced,
        /// even an object or array.
        /// </summary>
        private static readonly HashSet<string> Sensitive = new HashSet<string>(StringComparer.OrdinalIgnoreCase){"password","passwd","pwd","authorization","cookie","set-cookie","token","access_token","refresh_token","client_secret","secret","apikey","api_key"};
        private static readonly Regex Headers = new Regex(@"(?im)\b(Authorization|Cookie|Set-Cookie)\s*:\s*[^\r\n]+", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
        /// <summary>
        /// The key is kept and the value, quoted with escapes or unquoted up to whitespace, &amp;,
        /// comma or semicolon, is masked. For example, "pwd=abc&amp;x=1" becomes
        /// "pwd=[REDACTED]&amp;x=1".
        /// </summary>
        private static readonly Regex Credentials = new Regex(@"(?i)\b(password|passwd|pwd|token|access_token|refresh_token|client_secret|secret|apikey|api_key|authorization|cookie|set-cookie)[""']?\s*[:=]\s*(""(?:\\.|[^""\\])*""|'(?:\\.|[^'\\])*'|[^\s&,;]+)", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
        /// <summary>
        /// These names are exempt from halving during truncation.
        /// </summary>
        private static readonly HashSet<string> Required = new HashSet<string>{"timestamp","severity","eventId","TTID","Ttid","TransactionId","LogType","schemaVersion"};

        public static string Format(LoggingEvent entry, int maxBytes, string filterPattern = null)
        {
            if (maxBytes < 1024 || maxBytes > 131072) throw new ArgumentOutOfRangeException(nameof(maxBytes));
            // Only the framework's own log entities are serialized.
            if (entry.MessageObject is not LogEntity && entry.MessageObject is not LogRequest && entry.MessageObject is not LogBusiness)
                throw new ArgumentException("Structured logging requires a supported log entity.");
            var serializer = new JsonSerializer { DateTimeZoneHandling = DateTimeZoneHandling.Utc };
            var jsonObject = JObject.FromObject(entry.MessageObject, serializer);
            // The caller's pattern is compiled on each call, with a 100 ms match timeout.
            var customFilter = string.IsNullOrWhiteSpace(filterPattern) ? null : new Regex(filterPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
            Redact(jsonObject, 0, customFilter);
            var dt = entry.MessageObject is LogEntity e ? e.CreatedDate : entry.MessageObject is LogRequest r ? r.CreatedDate : ((LogBusiness)entry.MessageObject).CreatedDate;
            
            // A default CreatedDate falls back to the log4net event time.
            if (dt == default) dt = entry.TimeStamp;
            // Times without a kind are treated as local time before conversion to UTC.
            if (dt.Kind == DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);

            jsonObject["timestamp"] = dt.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
            // LogBusiness is reported as INFO whatever its level. TTID is copied from Ttid and
            // EventId is renamed eventId, so both take already-redacted values.
            jsonObject["severity"] = entry.MessageObject is LogBusiness ? "INFO" : Severity(entry.Level); jsonObject["LogLevel"] = (string)jsonObject["severity"]; jsonObject["TTID"] = (string)jsonObject["Ttid"]; jsonObject["LogType"] = entry.MessageObject is LogRequest ? "log_request" : entry.MessageObject is LogBusiness ? "log_business" : "log_info"; jsonObject["eventId"] = (string)jsonObject["EventId"]; jsonObject.Remove("EventId"); jsonObject["schemaVersion"] = 1;
            // message comes from the redacted Content, so it needs no masking of its own; requests
            // get fixed text instead.
            jsonObject["message"] = entry.MessageObject is LogRequest ? "HTTP request" : (string)jsonObject["Content"] ?? "";
            // The flag is set before measuring, so output that fits carries truncated=false.
            jsonObject["truncated"] = false;
            var json = jsonObject.ToString(Formatting.None);
            var byteCount = System.Text.Encoding.UTF8.GetByteCount(json);
            // The limit counts UTF-8 bytes, not characters.
            if (byteCount <= maxBytes) return json;
            jsonObject["truncated"] = true;
            // originalBytes is the size measured with truncated=false included.
            jsonObject["originalBytes"] = byteCount;
            while ((json = jsonObject.ToString(Formatting.None)).Length != 0 &&
                System.Text.Encoding.UTF8.GetByteCount(json) > maxBytes)
            {
                // Halve the longest non-required string property, never splitting a surrogate pair.
                var candidate = jsonObject.Descendants().OfType<JValue>()
                    .Where(v => v.Type == JTokenType.String && v.Parent is JProperty property && !Required.Contains(property.Name))
                    .OrderByDescending(v => ((string)v)?.Length ?? 0)
                    .FirstOrDefault();
                var value = (string)candidate;
                // This is reached when every remaining candidate is empty; JsonConsoleAppender
                // catches it and counts a failure.
                if (string.IsNullOrEmpty(value)) throw new InvalidOperationException("Required log fields exceed byte budget.");
                var index = value.Length / 2;
                // If the cut would follow a high surrogate, it steps back one. For example, length
                // 5 with a high surrogate at index 1 cuts at 1, not 2.
                if (index > 0 && char.IsHighSurrogate(value[index - 1])) index--;
                candidate.Value = value.Substring(0, index);
            }
            return json;
        }

        private static void Redact(JToken node, int depth, Regex customFilter)
        {
            // Depth counts object, array and embedded-JSON levels, so deep nesting throws instead
            // of being logged unredacted.
            if (depth > 16) throw new InvalidOperationException("Log nesting exceeds redaction limit.");
            if (node is JObject obj)
            {
                // The loop iterates a copy of the property list while values are replaced.
                foreach (var p in obj.Properties().ToArray())
                {
                    // customFilter matches anywhere within the property name.
                    if (Sensitive.Contains(p.Name) || customFilter?.IsMatch(p.Name) == true) p.Value = "[REDACTED]"; else Redact(p.Value, depth + 1, customFilter);
                }
            }
            else if (node is JArray arr) foreach (var t in arr) Redact(t, depth + 1, customFilter);
            else if (node is JValue v && v.Type == JTokenType.String)
            {
                var text = (string)v ?? "";
                var trimmedText = text.TrimStart();
                // Leading whitespace is ignored when detecting embedded JSON.
                if (trimmedText.StartsWith("{", StringComparison.Ordinal) ||
                    trimmedText.StartsWith("[", StringComparison.Ordinal))
                {
                    try
                    {
                        // Text holding JSON is parsed so its nested values are redacted
                        // the same way as structured properties.
                        var parsed = JToken.Parse(text);
                        Redact(parsed, depth + 1, customFilter);
                        // The string is re-serialized compactly, so its original formatting is
                        // lost.
                        v.Value = parsed.ToString(Newtonsoft.Json.Formatting.None);
                    }
                    catch (JsonReaderException)
                    {
                        // Text that starts like JSON but doesn't parse is treated as plain text.
                        text = Headers.Replace(text, "$1: [REDACTED]");
                        if (customFilter?.IsMatch(text) == true) v.Value = "[REDACTED]";
                        else v.Value = Credentials.Replace(text, "$1=[REDACTED]");
                    }
                }
                else
                {
                    text = Headers.Replace(text, "$1: [REDACTED]");
                    // A custom-filter match replaces the entire string; otherwise only credential
                    // values are masked.
                    if (customFilter?.IsMatch(text) == true) v.Value = "[REDACTED]";
                    else v.Value = Credentials.Replace(text, "$1=[REDACTED]");
                }
            }
        }
        /// <summary>
        /// For example, log4net Notice (between Info and Warn) maps to INFO, and Trace maps to
        /// DEBUG.
        /// </summary>
        private static string Severity(Level l) => l >= Level.Fatal ? "CRITICAL" : l >= Level.Error ? "ERROR" : l >= Level.Warn ? "WARNING" : l >= Level.Info ? "INFO" : "DEBUG";
    }
}
