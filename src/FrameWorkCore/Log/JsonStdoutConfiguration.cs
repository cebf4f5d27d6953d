/*
 * Chooses the log output mode and edits a log4net XML configuration in place so the framework's
 * three loggers reach the JSON console appender. ResolveMode lets the environment variable
 * override the configured value and normalizes the result to Legacy, JsonStdout or Dual. Apply
 * expects exactly that spelling. Apply adds the appender if it is missing, moves the
 * JsonFilterPattern and JsonMaxBytes root attributes onto it, then links each logger to it. In
 * JsonStdout mode the loggers lose their other appender refs and unreferenced appenders are
 * dropped, while Dual only adds.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Linq;

namespace Allevik.FrameWorkCore.Log
{
    public static class JsonStdoutConfiguration
    {
        public const string EnvironmentVariable = "ALLEVIK_LOG_OUTPUT";
        public static string ResolveMode(string configuredMode)
        {
            var environmentValue = Environment.GetEnvironmentVariable(EnvironmentVariable);
            // A blank environment value falls back to the configured one. For example, with the
            // variable unset, a configured " dual " yields "Dual".
            var value = string.IsNullOrWhiteSpace(environmentValue) ? configuredMode : environmentValue;
            value = value?.Trim();
            // Empty means Legacy; any unrecognized value throws instead of defaulting.
            if (string.IsNullOrWhiteSpace(value)) return "Legacy";
            if (value.Equals("Legacy", StringComparison.OrdinalIgnoreCase)) return "Legacy";
            if (value.Equals("JsonStdout", StringComparison.OrdinalIgnoreCase)) return "JsonStdout";
            if (value.Equals("Dual", StringComparison.OrdinalIgnoreCase)) return "Dual";
            throw new ArgumentException("ALLEVIK_LOG_OUTPUT/JsonOutputMode must be Legacy, JsonStdout or Dual.");
        }

        public static void Apply(XElement config, string mode)
        {
            // The check is case-sensitive, so "dual" is rejected here; callers pass the output of
            // ResolveMode.
            if (!new[] { "Legacy", "JsonStdout", "Dual" }.Contains(mode)) throw new ArgumentException("Invalid JSON output mode.");
            // Legacy leaves the element untouched, including the JsonFilterPattern and
            // JsonMaxBytes attributes.
            if (mode == "Legacy") return;
            // An existing appender with this name is reused, so calling Apply again doesn't add a
            // duplicate.
            if (!config.Elements("appender").Any(a => (string)a.Attribute("name") == "Allevik_Gke_JsonStdout"))
                config.AddFirst(new XElement("appender", new XAttribute("name", "Allevik_Gke_JsonStdout"), new XAttribute("type", typeof(JsonConsoleAppender).AssemblyQualifiedName)));
            // Single throws if the incoming config already declared this appender name more than
            // once.
            var appender = config.Elements("appender").Single(a => (string)a.Attribute("name") == "Allevik_Gke_JsonStdout");
            var filter = (string)config.Attribute("JsonFilterPattern");
            if (!string.IsNullOrWhiteSpace(filter)) _ = new Regex(filter, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
            // Setting null removes any existing FilterPattern child before one is added in
            // log4net's value-attribute form.
            if (!string.IsNullOrWhiteSpace(filter)) appender.SetElementValue("FilterPattern", null);
            if (!string.IsNullOrWhiteSpace(filter)) appender.Add(new XElement("FilterPattern", new XAttribute("value", filter)));
            var maxBytes = (string)config.Attribute("JsonMaxBytes");
            if (!string.IsNullOrWhiteSpace(maxBytes))
            {
                // Non-numeric values and values outside the appender's accepted range are rejected
                // here, before log4net reads them.
                if (!int.TryParse(maxBytes, out var bytes) || bytes < 1024 || bytes > 131072) throw new ArgumentException("JsonMaxBytes must be 1024..131072.");
                appender.SetElementValue("MaxBytes", null);
                appender.Add(new XElement("MaxBytes", new XAttribute("value", bytes)));
            }
            // These attributes are removed from the root once their values have moved onto the
            // appender.
            config.Attribute("JsonFilterPattern")?.Remove();
            config.Attribute("JsonMaxBytes")?.Remove();
            // Keep the framework's existing query/result logger contracts intact;
            // Dual mode must remain an additive rollout without changing business behavior.
            foreach (var name in new[] { "log_info", "log_request", "log_business" })
            {
                var logger = config.Elements("logger").FirstOrDefault(l => (string)l.Attribute("name") == name);
                // A logger that is missing is created so that all three names route to the JSON
                // appender.
                if (logger == null) { logger = new XElement("logger", new XAttribute("name", name)); config.Add(logger); }
                if (mode == "JsonStdout")
                {
                    // Dropping other refs and turning additivity off stops these events from
                    // reaching root or other appenders, so JSON is their only output.
                    logger.Elements("appender-ref").Remove();
                    logger.SetAttributeValue("additivity", "false");
                }
                var refsAppender = logger.Elements("appender-ref").Any(r => (string)r.Attribute("ref") == "Allevik_Gke_JsonStdout");
                if (!refsAppender) logger.Add(new XElement("appender-ref", new XAttribute("ref", "Allevik_Gke_JsonStdout")));
            }
            if (mode == "JsonStdout")
            {
                // Refs are collected after the loggers are rewired, so an appender survives only
                // if some element still refers to it; the JSON appender does, through the three
                // loggers.
                var referenced = new HashSet<string>(config.Descendants("appender-ref").Select(r => (string)r.Attribute("ref")));
                config.Elements("appender").Where(a => !referenced.Contains((string)a.Attribute("name"))).Remove();
            }
        }
    }
}
