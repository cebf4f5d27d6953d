/*
 * Describes one autocomplete control's advanced search and defines the equality that Distinct uses
 * to merge duplicate items.
 */
using System;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    /// <summary>
    /// 自动补全控件项
    /// </summary>
    public class AutoComplateControlItem
    {
        /// <summary>
        /// 获取或设置自动补全高级搜索方法名称
        /// </summary>
        public string AutoComplateAdvancedSearchAction { get; set; }
        /// <summary>
        /// 获取或设置自动补全高级搜索类型
        /// </summary>
        public Type AutoComplateAdvancedSearchType { get; set; }
        /// <summary>
        /// 获取或设置自动补全DTO列表控件的数据源地址
        /// </summary>
        public string AutoComplateSourceUrl { get; set; }
        /// <summary>
        /// 获取或设置所属大型名称
        /// 大型如SCM.Core、SCM.Wms、、SCM.Tms
        /// </summary>
        public string AssemblyName { get; set; }
        /// <summary>
        /// 获取或设置DTO类全名
        /// </summary>
        public string SearchTypeFullName { get; set; }

        /// <summary>
        /// 获取或设置DTO显示名称
        /// </summary>
        public string SearchTypeDisplayName { get; set; }

        /// <summary>
        /// 获取或设置SndID
        /// </summary>
        public string SndID { get; set; }
        /// <summary>
        /// 获取或设置是否启用
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Set by the scan when the action matches the search type's DefaultSearchAction, and its
        /// prefix too if one is given.
        /// </summary>
        public bool IsDefaultControlItem { get; set; }

        /// <summary>
        /// Subsystem part of the declaring DTO's name, such as SCM.TMS7; it takes part in equality.
        /// </summary>
        public string PrimaryDtoTypePrefix { get; set; }

        /// <summary>
        /// Items are equal when search type, action, source URL and prefix match; display name,
        /// SndID, IsEnabled, IsDefaultControlItem and AssemblyName are ignored, so Distinct keeps
        /// the first of such items.
        /// </summary>
        public override bool Equals(object obj)
        {
            var target = obj as AutoComplateControlItem;
            return target != null && (target.AutoComplateAdvancedSearchType == this.AutoComplateAdvancedSearchType) && (target.AutoComplateAdvancedSearchAction == this.AutoComplateAdvancedSearchAction)
                   && (target.AutoComplateSourceUrl == this.AutoComplateSourceUrl) && target.PrimaryDtoTypePrefix == PrimaryDtoTypePrefix;
        }

        public override int GetHashCode()
        {
            // Hashes only the first non-null of type, action, URL and prefix, which equal items
            // always share; items with one type but different actions hash alike and are told
            // apart by Equals.
            return this.AutoComplateAdvancedSearchType?.GetHashCode() ?? (this.AutoComplateAdvancedSearchAction?.GetHashCode() ?? this.AutoComplateSourceUrl?.GetHashCode() ?? PrimaryDtoTypePrefix?.GetHashCode() ?? 0);
        }
    }
}
