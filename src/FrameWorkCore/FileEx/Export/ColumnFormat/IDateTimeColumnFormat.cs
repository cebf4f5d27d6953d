namespace Allevik.FrameWorkCore.FileEx.Export.ColumnFormat
{
    /// <summary>
    /// 日期格式转换
    /// </summary>
    public interface IDateTimeColumnFormat
    {
        /// <summary>
        /// 返回转换的格式
        /// </summary>
        /// <param name="c">日期列相关属性</param>
        /// <returns>日期格式</returns>
        string GetFormat(ExportColumnInfo c);
    }
}
