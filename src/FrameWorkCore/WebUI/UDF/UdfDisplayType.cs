namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// Constants are compiled into callers, so changing a value requires rebuilding dependent
    /// assemblies.
    /// </summary>
    public static class UdfDisplayType
    {
        /// <summary>
        /// 文本类型
        /// </summary>
        public const string Text = "Text";

        /// <summary>
        /// 数字类型
        /// </summary>
        public const string Number = "Number";

        /// <summary>
        /// 日期类型
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// 下拉列表类型
        /// </summary>
        public const string Dropdownlist = "Dropdownlist";
    }
}
