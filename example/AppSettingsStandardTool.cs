/*
 * Supplies the framework's IStandardTool from the host's IConfiguration. Plain settings come from
 * the "AppSettings" section, while database, import and config-center values are bound from the
 * "Databases:{name}", "ImportSettings:{type}" and "ConfigCenter" paths. The static Configuration
 * must be assigned before any member runs, as ExampleHost.Build does, and every lookup reads it
 * afresh with no caching of its own. Primary-key and key lists are built by reflection over the
 * public properties of the object passed in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Allevik.Framework.Core.StandardLib.CommonModels;
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WCFEx.ToApi.Client.RemotingApi;

namespace Allevik.FrameWorkCore.Example
{
    /// <summary>
    /// The host's IStandardTool: reads the "AppSettings", "Databases", "ImportSettings" and
    /// "ConfigCenter" sections of appsettings.json.
    /// </summary>
    public class AppSettingsStandardTool : IStandardTool
    {
        /// <summary>
        /// Shared by every instance and null until the host assigns it, so any lookup made before
        /// that throws NullReferenceException.
        /// </summary>
        public static IConfiguration Configuration { get; set; }

        public string this[string name] => GetAppSetting(name);

        /// <summary>
        /// Keys are colon paths, so GetAppSetting("SysID") reads AppSettings:SysID, and a key that
        /// is not configured gives null.
        /// </summary>
        public string GetAppSetting(string name) => Configuration["AppSettings:" + name];

        public string GetCurrentSysId() => GetAppSetting("SysID");

        public bool IsDateTimeColumnType(DataColumn column) => column.DataType == typeof(DateTime) || column.DataType == typeof(DateTime?);

        /// <summary>
        /// Primary-key and key lists are built the same way by GetValues, from the dictionary's
        /// keys only.
        /// </summary>
        public List<string> GetPrimaryKeyListBySetting(object obj, Type type, string objecttype, Dictionary<string, string> dicPrimaryfield) => GetValues(obj, type, dicPrimaryfield);

        public List<string> GetKeyListBySetting(object obj, Type type, string objecttype, Dictionary<string, string> dicKeyfield) => GetValues(obj, type, dicKeyfield);

        /// <summary>
        /// The values of the named properties of obj, in the dictionary's order.
        /// </summary>
        private static List<string> GetValues(object obj, Type type, Dictionary<string, string> fields)
        {
            // A key with no matching property, or a property whose value is null, yields "" rather
            // than being dropped, so the list has one entry per key: keys {Id, Code} on an object
            // with Id = 5 and no Code property give ["5", ""].
            return fields.Keys.Select(k => type.GetProperty(k)?.GetValue(obj)?.ToString() ?? "").ToList();
        }

        /// <summary>
        /// A missing section binds to null, which becomes an empty list so callers can iterate
        /// without a check.
        /// </summary>
        public List<QtImportSetting> GetImportSetting(string importType) =>
            Configuration.GetSection("ImportSettings:" + importType).Get<List<QtImportSetting>>() ?? new List<QtImportSetting>();

        public string GetImportTemplateID() => GetAppSetting("ImportTemplateID");

        public DbInfo GetDbInfoByName(string name, bool isThrowExceptionOnNull = true)
        {
            // A missing Databases:{name} section binds to null, which either throws below or is
            // returned as is.
            var db = Configuration.GetSection("Databases:" + name).Get<DbInfo>();
            if (db == null && isThrowExceptionOnNull)
            {
                throw new ArgumentException("No database named " + name);
            }
            if (db != null)
            {
                // Overwrites any Name bound from the section with the lookup key, so the section
                // itself needs no Name entry.
                db.Name = name;
            }
            return db;
        }

        public RemotingConfigView GetApisUrlFromConfigCenter(string serverNamespace) =>
            Configuration.GetSection("ConfigCenter:Apis:" + serverNamespace).Get<RemotingConfigView>();

        public bool ReadQtConfigFromConfigCenter(string dataId, string groupName, out string configString)
        {
            // A missing key gives null; null and "" both count as not found, and configString then
            // carries that null or empty value out.
            configString = Configuration[$"ConfigCenter:{dataId}:{groupName}"];
            return !string.IsNullOrEmpty(configString);
        }
    }
}
