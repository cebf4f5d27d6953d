using Allevik.FrameWorkCore.FileEx.Export.ColumnFormat;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    /// <summary>
    /// 定义如何构造导出文件中的数据内容(包括表头、行数据和数据格式)
    /// </summary>
    public interface IExportDataBuilder
    {
        /// <summary>
        /// 列信息集合
        /// </summary>
        IEnumerable<ExportColumnInfo> Columns { get; }
        /// <summary>
        /// 行数据集合
        /// </summary>
        IEnumerable<Object> Rows { get; }
        /// <summary>
        /// 获取行总数
        /// </summary>
        int RowCount { get; }
        /// <summary>
        /// 获取指定行(<see cref="Rows" />)中的指定列属性的数据
        /// </summary>
        /// <param name="row">行数据</param>
        /// <param name="c">指定的列属性</param>
        /// <param name="colIdx">列下标</param>
        /// <returns>value</returns>
        Object GetData(Object row, ExportColumnInfo c, Int32 colIdx);
        /// <summary>
        /// 设置日期格式的转换
        /// </summary>
        /// <param name="dateTimeColumn">日期格式转换器</param>
        void SetDateTimeColumnFormat(IDateTimeColumnFormat dateTimeColumn);
    }
}
