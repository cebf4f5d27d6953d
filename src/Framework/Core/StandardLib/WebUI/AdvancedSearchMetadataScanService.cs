/*
 * Builds, by reflection over contract assemblies, a cached two-level map of autocomplete controls
 * that offer an advanced search, keyed first by subsystem name and then by search type full name.
 * Scan reads DTOEditAttribute from DTO properties and AdvancedSearchDtoModelAttribute from the
 * referenced search type, and turns each match into an AutoComplateControlItem. It then removes
 * duplicates and groups the items, and the injected ICustomAdvancedSearchSource may add to or
 * replace the map before it is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Microsoft.Extensions.Caching.Memory;

using Allevik.Framework.DependencyManagements;
using Allevik.Framework.Infrastructure.TypeFinders;

using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class AdvancedSearchMetadataScanService : ISingleton
    {
        private readonly ITypeFinder _typeFinder;
        private readonly IMemoryCache _memoryCache;
        private readonly ICustomAdvancedSearchSource _customAdvancedSearchSource;
        public AdvancedSearchMetadataScanService(ITypeFinder typeFinder,
            IMemoryCache memoryCache,
            ICustomAdvancedSearchSource customAdvancedSearchSource)
        {
            _typeFinder = typeFinder;
            _memoryCache = memoryCache;
            _customAdvancedSearchSource = customAdvancedSearchSource;
        }

        public Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> Scan(bool isIncludeAll = false)
        {
            // The cache key varies by isIncludeAll and by the text of the user's languages, so
            // each combination is built once; later callers get the same dictionary instance, so
            // changing it changes what they all see.
            return _memoryCache.GetOrCreate($"{GetType().FullName}:AutoCompleteControlItems:{isIncludeAll}:{Allevik.FrameWorkCore.UserSession.UserContext.GetUserLanguages()}", options =>
            {
                // A sliding expiration of TimeSpan.MaxValue keeps the entry from expiring through
                // inactivity, so a rescan happens only after the cache evicts it.
                options.SlidingExpiration = TimeSpan.MaxValue;
                // Accepts assembly names starting with SCM.Contract, except those ending in
                // IService.
                var assemblyRegexPattern = new Regex(@"^SCM\.Contract(?!.*IService$).*$");
                // Only properties declared on types whose full name starts with SCM. followed by
                // one of these four segments are considered.
                var advancedSearchUsedInTypeRegexPattern = new Regex(@"^SCM\.(Configration|TMS7|WMS7|RoleManage)");
                // Disabled items are dropped unless isIncludeAll is set; Distinct then uses
                // AutoComplateControlItem equality, so properties sharing search type, action,
                // source URL and prefix collapse to one item before grouping by AssemblyName and
                // SearchTypeFullName, with null keys stored as an empty string.
                var autoComplates = _typeFinder.GetAssemblies(true)
                    .Where(x => assemblyRegexPattern.IsMatch(x.GetName().Name))
                    .SelectMany(x => x.ExportedTypes)
                    .SelectMany(x => x.GetProperties())
                    .ToList()
                    .Where(x => advancedSearchUsedInTypeRegexPattern
                        .IsMatch(x.DeclaringType?.FullName ?? string.Empty) &&
                        x.GetCustomAttribute<DTOEditAttribute>()?.CType ==
                        DTOEditAttribute.ControlType.AutoComplate)
                    .Select(x => new
                    {
                        PrimaryDtoTypePrefix = x.DeclaringType.FullName.Substring(0, x.DeclaringType.FullName.IndexOf('.', 4)),
                        DtoEditAttribute = x.GetCustomAttribute<DTOEditAttribute>()
                    })
                    .Where(x => x != null && x.DtoEditAttribute != null && x.DtoEditAttribute.AutoComplateAdvancedSearchType != null)
                    .Select(item =>
                    {
                        // PrimaryDtoTypePrefix was cut at the first dot found from index 4 on, so
                        // a declaring type SCM.TMS7.Dto.OrderDto gives SCM.TMS7; only properties
                        // whose attribute names an advanced search type reach this point.
                        var dtoAttr = item.DtoEditAttribute;
                        var searchTypeName = dtoAttr.AutoComplateAdvancedSearchType.FullName;
                        var dynamicAdvancedSearchAttribute =
                            dtoAttr.AutoComplateAdvancedSearchType.GetCustomAttribute<AdvancedSearchDtoModelAttribute>();
                        // The attribute's Name takes precedence over the type's short name, and
                        // either one is passed through R.
                        var searchTypeDisplayName = (dynamicAdvancedSearchAttribute?.Name ?? dtoAttr.AutoComplateAdvancedSearchType.Name).R();
                        // AssemblyName keeps the first two segments of the search type's full
                        // name, e.g. SCM.Wms.Dto.SkuSearchDto gives SCM.Wms, and becomes the outer
                        // key; IsEnabled is false when the search type has no
                        // AdvancedSearchDtoModelAttribute.
                        var autoComplateControlItem = new AutoComplateControlItem()
                        {
                            AssemblyName = string.Join('.', searchTypeName.Split('.').Take(2)),
                            AutoComplateAdvancedSearchAction = dtoAttr.AutoComplateAdvancedSearchAction,
                            AutoComplateAdvancedSearchType = dtoAttr.AutoComplateAdvancedSearchType,
                            PrimaryDtoTypePrefix = item.PrimaryDtoTypePrefix,
                            SearchTypeFullName = searchTypeName,
                            SearchTypeDisplayName = searchTypeDisplayName,
                            IsEnabled = dynamicAdvancedSearchAttribute?.IsEnableDynamicAdvancedSearch??false,
                            AutoComplateSourceUrl = dtoAttr.AutoComplateSourceUrl,
                            SndID = dtoAttr.AutoComplateSndID
                        };
                        // With no prefix, the item is the default when its action equals
                        // DefaultSearchAction; if the search type has no attribute, this compares
                        // against null, so only an item with a null action becomes default.
                        if (string.IsNullOrEmpty(dynamicAdvancedSearchAttribute?.PrimaryDtoTypePrefix))
                        {
                            autoComplateControlItem.IsDefaultControlItem = dtoAttr.AutoComplateAdvancedSearchAction==dynamicAdvancedSearchAttribute?.DefaultSearchAction;
                        }
                        else
                        {
                            // A prefix confines the default to controls declared under that
                            // subsystem, e.g. prefix SCM.WMS7 makes the action default only for
                            // properties on SCM.WMS7 types.
                            autoComplateControlItem.IsDefaultControlItem = dtoAttr.AutoComplateAdvancedSearchAction==dynamicAdvancedSearchAttribute?.DefaultSearchAction 
                                && item.PrimaryDtoTypePrefix== dynamicAdvancedSearchAttribute?.PrimaryDtoTypePrefix;
                        }
                        return autoComplateControlItem;
                    })
                    .Where(x => isIncludeAll || x.IsEnabled)
                    .Distinct()
                    .GroupBy(x => x.AssemblyName).ToDictionary(key => key.Key ?? "",
                        value => value.GroupBy(x => x.SearchTypeFullName).ToDictionary(a => a.Key ?? "", b => b.ToList()));
                // The custom source runs inside the cache factory, so it is called once per cache
                // key and its return value is what gets cached.
                autoComplates = _customAdvancedSearchSource.BuildAdnvacedSources(autoComplates);
                return autoComplates;
            });
        }
    }
}
