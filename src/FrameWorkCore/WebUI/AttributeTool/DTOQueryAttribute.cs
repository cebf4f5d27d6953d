/*
 * Property attribute that holds the grid column options for a DTO property. Its defaults make a
 * column displayed, searchable, left-aligned, with SortID 999 and a computed width; the other
 * flags start as false.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 列表（jqGrid）列的显示设置
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DTOQueryAttribute : Attribute
    {
        public string Alias { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// 为假时，只有 UDF 布局列出它才显示
        /// </summary>
        public bool IsDisplay { get; set; } = true;

        public bool RenderWithHidden { get; set; }

        public bool IsFrozen { get; set; }

        public bool IsSum { get; set; }

        /// <summary>
        /// Columns are searchable by default, so IsSearch = false must be set to exclude one.
        /// </summary>
        public bool IsSearch { get; set; } = true;

        public bool NotSort { get; set; }

        public bool RowEditable { get; set; }

        /// <summary>
        /// Holds the alignment as plain text and defaults to "left".
        /// </summary>
        public string Align { get; set; } = "left";

        /// <summary>
        /// 搜索操作符，逗号分隔，如 "eq,ne"
        /// </summary>
        public string FilterOption { get; set; }

        /// <summary>
        /// Every column that does not set SortID shares the value 999.
        /// </summary>
        public double SortID { get; set; } = 999;

        /// <summary>
        /// 0 时按列信息计算
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// 日期列默认查询天数：负数为往前的天数，1 为当天
        /// </summary>
        public int DefaultSearchDay { get; set; }
    }
}
