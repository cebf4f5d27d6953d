using Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using System;
namespace Allevik.FrameWorkCore.FileEx.Export
{
    /// <summary>
    /// 导出文件
    /// </summary>
    public interface IExporter : IDisposable
    {
        /// <summary>
        /// 实际导出的数据总数
        /// </summary>
        Int32 ExportCount { get; }
        /// <summary>
        /// 初始化操作
        /// </summary>
        /// <param name="builder">定义如何构造导出文件中的数据内容(包括表头、行数据和数据格式)</param>
        void Init(IExportDataBuilder builder);
        /// <summary>
        /// 设置数据转换函数
        /// </summary>
        /// <param name="convert">数据转换函数</param>
        void SetDataConvert(IDataConvert convert);
        /// <summary>
        /// 额外的处理操作
        /// </summary>
        /// <param name="additionalProcessor">额外的处理</param>
        void SetAdditionalProcessor(ISavingProcessor additionalProcessor);
        /// <summary>
        /// 设置导出最大值，超限则报错
        /// </summary>
        /// <param name="maxCount">最大数量限制</param>
        void SetExportMaxCount(Decimal maxCount);
        /// <summary>
        /// 将构造好的内容保存到文件
        /// </summary>
        /// <param name="name">文件名</param>
        /// <param name="filePath">文件路径</param>
        void Export(String name, String filePath);
    }
}
