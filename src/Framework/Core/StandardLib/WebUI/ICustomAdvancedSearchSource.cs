/*
 * Lets an implementation customise the advanced search sources. It receives them as a two-level
 * dictionary of AutoComplateControlItem lists and returns a dictionary of the same shape.
 */
namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public interface ICustomAdvancedSearchSource
    {
        /// <summary>
        /// 构建查询项的选择集合
        /// </summary>
        /// <param name="autoComplates">高级搜索数据源 GroupName CategoryName HtmlElementName SearchSource</param>
        /// <returns>自定义之后的</returns>
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Allevik.Framework.Core.StandardLib.WebUI.AutoComplateControlItem>>> BuildAdnvacedSources(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Allevik.Framework.Core.StandardLib.WebUI.AutoComplateControlItem>>> autoComplates);
    }
}
