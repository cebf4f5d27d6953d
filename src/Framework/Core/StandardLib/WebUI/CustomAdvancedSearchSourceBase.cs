/*
 * Base for sources that add hand-built advanced search entries to the scanned map, with helpers to
 * create an item and to file it under a subsystem and data source key.
 */
using System.Collections.Generic;

using Allevik.FrameWorkCore.WebUI;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public abstract class CustomAdvancedSearchSourceBase: ICustomAdvancedSearchSource
    {
        public abstract Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> BuildAdnvacedSources(Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> autoComplates);

        /// <summary>
        /// Changes the given map in place, creating the subsystem dictionary and the key's list on
        /// first use; it does not look for an equal item, so adding the same item twice stores it
        /// twice.
        /// </summary>
        public void AddDataSrouce(Dictionary<string, Dictionary<string, List<AutoComplateControlItem>>> autoComplates, string subSystem, string dataSourceKey, AutoComplateControlItem item)
        {
            //处理获取子系统
            if (!autoComplates.ContainsKey(subSystem))
            {
                autoComplates.Add(subSystem, new Dictionary<string, List<AutoComplateControlItem>>());
            }
            //处理获取不同的DTO对象
            if (!autoComplates[subSystem].ContainsKey(dataSourceKey))
            {
                autoComplates[subSystem].Add(dataSourceKey, new List<AutoComplateControlItem>());
            }
            autoComplates[subSystem][dataSourceKey].Add(item);
        }

        /// <summary>
        /// Takes the type and its full name from TAdvancedSearchDTO; AssemblyName,
        /// PrimaryDtoTypePrefix and IsDefaultControlItem keep their defaults, so where the item
        /// lands depends only on the keys passed to AddDataSrouce.
        /// </summary>
        public AutoComplateControlItem BuildControlItem<TAdvancedSearchDTO>(string searchAction, string subSystem, string autoCompleteSourceUrl, string searchTypeDisplayName, string sndId,
            bool isEnabled)
        {
            return new AutoComplateControlItem()
            {
                AutoComplateAdvancedSearchAction = searchAction,
                AutoComplateAdvancedSearchType = typeof(TAdvancedSearchDTO),
                SearchTypeFullName = typeof(TAdvancedSearchDTO).FullName,
                AutoComplateSourceUrl = autoCompleteSourceUrl,
                SearchTypeDisplayName = searchTypeDisplayName,
                SndID = sndId,
                IsEnabled = isEnabled
            };
        }
    }
}
