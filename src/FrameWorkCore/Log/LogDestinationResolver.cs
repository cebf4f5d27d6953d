/*
 * Decides, once per process, where logs are written and which provider answers log queries. The
 * inputs are the logConfiguration or log4net section and ALLEVIK_LOG_OUTPUT. Resolve checks the
 * combinations and returns immutable options holding a deep copy of both sections. GetCurrent
 * caches the first successful result under a lock and prints its warnings. Later calls compare the
 * current sections and variable with that snapshot and report a change once, but keep the cached
 * settings until restart. A rejected configuration is not cached, so the next call resolves again.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Allevik.FrameWorkCore.Log
{
    public sealed class LogDestinationOptions
    {
        /// <summary>
        /// This is a private copy used for change detection, so callers can't alter it.
        /// </summary>
        private readonly XElement _configuration;
        internal LogDestinationOptions(string appenderType, string outputMode, string queryProvider, List<string> warnings, XElement configuration)
        {
            // A null configuration becomes an empty root element, so DeepEquals comparisons still
            // work.
            _configuration = configuration == null ? new XElement("root") : new XElement(configuration);
            AppenderType = appenderType; OutputMode = outputMode; QueryProvider = queryProvider; Warnings = warnings.AsReadOnly();
        }
        public string AppenderType { get; }
        public string OutputMode { get; }
        public string QueryProvider { get; }
        public bool IsCloudLogging => AppenderType == "CloudLogging";
        public bool UsesCloudQuery => QueryProvider == "CloudLogging";
        public IReadOnlyList<string> Warnings { get; }
        /// <summary>
        /// A new copy is returned on every call, so the stored element never changes.
        /// </summary>
        public XElement GetConfigurationSnapshot() => new XElement(_configuration);
    }

    public static class LogDestinationResolver
    {
        private static readonly object Sync = new object();
        private static LogDestinationOptions _current;
        /// <summary>
        /// This holds the environment value seen at the first successful resolve, for comparison on
        /// later calls.
        /// </summary>
        private static string _environmentMode;
        /// <summary>
        /// This makes the restart notice print at most once per process.
        /// </summary>
        private static bool _restartReported;

        public static LogDestinationOptions GetCurrent(XElement root)
        {
            lock (Sync)
            {
                if (_current == null)
                {
                    try
                    {
                        _current = Resolve(root);
                    }
                    catch (ArgumentException)
                    {
                        Console.Error.WriteLine("Allevik logging configuration is invalid; initialization was rejected. Check destination and output settings.");
                        // _current stays null here, so the exception propagates and a later call
                        // retries resolution.
                        throw;
                    }
                    _environmentMode = Environment.GetEnvironmentVariable(JsonStdoutConfiguration.EnvironmentVariable);
                    foreach (var warning in _current.Warnings) Console.Error.WriteLine("Allevik logging: " + warning);
                    return _current;
                }
                // Any change to either copied section, or setting, clearing or altering the
                // variable, triggers the notice. The cached options are still returned.
                if (!_restartReported && (!XNode.DeepEquals(_current.GetConfigurationSnapshot(), LoggingConfiguration(root)) || _environmentMode != Environment.GetEnvironmentVariable(JsonStdoutConfiguration.EnvironmentVariable)))
                {
                    _restartReported = true;
                    Console.Error.WriteLine("Allevik logging configuration changed; effective destination and query settings are retained. A rolling restart is required.");
                }
                return _current;
            }
        }

        /// <summary>
        /// Missing sections are left out, because null content is ignored by the XElement
        /// constructor.
        /// </summary>
        private static XElement LoggingConfiguration(XElement root) => new XElement("root",
            root?.Element("logConfiguration") == null ? null : new XElement(root.Element("logConfiguration")),
            root?.Element("log4net") == null ? null : new XElement(root.Element("log4net")));

        public static LogDestinationOptions Resolve(XElement root)
        {
            // logConfiguration wins; the log4net section supplies attributes only when
            // logConfiguration is absent.
            var configSection = root?.Element("logConfiguration") ?? root?.Element("log4net");
            var appenderType = ((string)configSection?.Attribute("AppenderType"))?.Trim();
            var configuredOutputMode = (string)configSection?.Attribute("JsonOutputMode");
            var environmentOutputMode = Environment.GetEnvironmentVariable(JsonStdoutConfiguration.EnvironmentVariable);
            // ResolveMode runs before the CloudLogging branch, so an unknown mode throws its
            // generic message even when CloudLogging is selected.
            var outputMode = JsonStdoutConfiguration.ResolveMode(configuredOutputMode);
            var configuredQueryProvider = ((string)configSection?.Attribute("CloudQueryProvider"))?.Trim();
            var warnings = new List<string>();

            // A missing or empty provider is allowed and becomes Legacy below.
            if (!string.IsNullOrEmpty(configuredQueryProvider) && !EqualsValue(configuredQueryProvider, "Legacy") && !EqualsValue(configuredQueryProvider, "CloudLogging"))
                throw new ArgumentException("CloudQueryProvider must be Legacy or CloudLogging.");

            if (EqualsValue(appenderType, "CloudLogging"))
            {
                // CloudLogging requires that no log4net section exists at all.
                if (root?.Element("log4net") != null) throw new ArgumentException("CloudLogging cannot be combined with custom log4net configuration.");
                // Both sources are checked separately. For example, env JsonStdout with configured
                // Dual still throws, even though ResolveMode would pick the environment value.
                foreach (var explicitOutputMode in new[] { configuredOutputMode, environmentOutputMode })
                    if (!string.IsNullOrWhiteSpace(explicitOutputMode) && !EqualsValue(explicitOutputMode.Trim(), "JsonStdout"))
                        throw new ArgumentException("CloudLogging conflicts with ALLEVIK_LOG_OUTPUT/JsonOutputMode; remove the legacy output switch.");
                if (EqualsValue(configuredQueryProvider, "Legacy")) throw new ArgumentException("CloudLogging conflicts with CloudQueryProvider=Legacy.");
                var writeDatabase = (string)configSection?.Attribute("WriteDatabase");
                // Only an absent, blank or "false" WriteDatabase is accepted; "true" or "yes"
                // throws.
                if (!string.IsNullOrWhiteSpace(writeDatabase) && !EqualsValue(writeDatabase.Trim(), "false"))
                    throw new ArgumentException("CloudLogging requires removal of WriteDatabase=true or invalid WriteDatabase.");
                if (!string.IsNullOrWhiteSpace((string)configSection?.Attribute("DBType")) || !string.IsNullOrWhiteSpace((string)configSection?.Attribute("ConnStr")))
                    throw new ArgumentException("CloudLogging conflicts with DBType/ConnStr; remove the legacy storage fields.");
                // The writeDatabase != null test also catches a blank attribute, which the earlier
                // check let through.
                if (!string.IsNullOrWhiteSpace(configuredOutputMode) || !string.IsNullOrWhiteSpace(environmentOutputMode) || !string.IsNullOrWhiteSpace(configuredQueryProvider) || writeDatabase != null)
                    warnings.Add("CloudLogging: remove redundant JSON output, CloudQueryProvider and WriteDatabase=false settings.");
                // Mode and query provider are forced to their cloud values whatever was
                // configured.
                return new LogDestinationOptions("CloudLogging", "JsonStdout", "CloudLogging", warnings, LoggingConfiguration(root));
            }
            // Any provider other than CloudLogging, including none, means Legacy.
            var queryProvider = EqualsValue(configuredQueryProvider, "CloudLogging") ? "CloudLogging" : "Legacy";
            // A warning is added when either setting differs from the Legacy defaults. For
            // example, Dual with no provider gives "output=Dual; query=Legacy.".
            if (outputMode != "Legacy" || EqualsValue(configuredQueryProvider, "CloudLogging"))
                warnings.Add("Transitional logging configuration: output=" + outputMode + "; query=" + (EqualsValue(configuredQueryProvider, "CloudLogging") ? "CloudLogging" : "Legacy") + ".");
            // appenderType goes through trimmed and may be null or any other string.
            return new LogDestinationOptions(appenderType, outputMode, queryProvider, warnings, LoggingConfiguration(root));
        }
        private static bool EqualsValue(string left, string right) => string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
    }
}
