/*
 * Converts between an ElasticSearch connection string of the form "Key=Value;Key=Value" and this
 * option object. Keys are matched to properties by name, case-insensitively, using reflection.
 * Parsing and formatting each treat fewer than three pairs as no option at all and return null.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;

namespace Allevik.Framework.Core.StandardLib.Log.ElasticSearch
{
    public class ESConnectionOption
    {
        public string Server { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
        public bool ApiKeyAuth { get; set; }
        public bool EnableDebugMode { get; set; }
        /// <summary>
        /// Lists every property as Name=Value joined by ';'. Only empty strings are skipped: a null
        /// string still yields "Name=", and both bools always appear, so the result is null only
        /// when all three strings are empty.
        /// </summary>
        public override string ToString()
        {
            var args = this.GetType().GetProperties()
                .Select(item =>
                {
                    var value = item.GetValue(this, null);
                    if (value is string strVal && string.IsNullOrEmpty(strVal))
                    {
                        return null;
                    }
                    return string.Format("{0}={1}", item.Name, value);
                })
                .Where(item => !string.IsNullOrEmpty(item))
                .ToArray();

            if (args.Length < 3)
            {
                return null;
            }

            return string.Join(";", args);
        }

        public static ESConnectionOption GetOption(string connectionString)
        {
            // A key is letters or underscores, and its value runs to the next ';', e.g.
            // "Server=s;User=u;Password=p" yields three matches.
            const string expr = @"([a-z_]+)=([^;]+)";
            const RegexOptions option = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled;
            MatchCollection listMc = System.Text.RegularExpressions.Regex.Matches(connectionString, expr, option);
            // Any recognised or unrecognised pair counts toward the three, so
            // "Server=s;ApiKeyAuth=true;X=y" still builds an option.
            if (listMc.Count >= 3)
            {
                var options = new ESConnectionOption();
                var nodeInfo = typeof(ESConnectionOption).GetProperties();
                foreach (Match mMatch in listMc)
                {
                    const int idxKey = 1;
                    const int idxVal = 2;

                    // Unknown keys are ignored, and a repeated key keeps the last value.
                    var property = nodeInfo.FirstOrDefault(x => x.Name.Equals(mMatch.Groups[idxKey].Value, StringComparison.InvariantCultureIgnoreCase)); ;
                    if (property != null)
                    {
                        // For the bool properties, "true" or "False" convert, while any other text
                        // throws FormatException.
                        property.SetValue(options, Convert.ChangeType(mMatch.Groups[idxVal].Value, property.PropertyType));
                    }

                }
                return options;
            }
            return null;
        }
    }
}
