/*
 * Marks an advanced search DTO type with a display name, an enable switch, its default search
 * action and an optional subsystem prefix that narrows which controls count as the default.
 */
using System;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class AdvancedSearchDtoModelAttribute : Attribute
    {
        public string Name { get; set; }
        public bool IsEnableDynamicAdvancedSearch { get; set; }
        public string DefaultSearchAction { get; set; }
        public string PrimaryDtoTypePrefix { get; set; }
    }
}
