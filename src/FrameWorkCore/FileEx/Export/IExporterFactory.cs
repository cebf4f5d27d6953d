using Aspose.Cells;
using Allevik.FrameWorkCore.FileEx.Export.AdditionalProcessor;
using Allevik.FrameWorkCore.FileEx.Export.DataConvert;
using System.Collections.Generic;
using System.Data;

namespace Allevik.FrameWorkCore.FileEx.Export
{
    /// <summary>
    /// Each setter returns the factory, so configuration can be chained before CreateExport.
    /// CreateExport takes an Aspose.Cells SaveFormat and reads rows from an IDataReader.
    /// </summary>
    public interface IExporterFactory
    {
        /// <summary>
        /// 设置额外的处理函数
        /// </summary>
        /// <param name="additionalProcessor">额外的处理函数</param>
        /// <returns>IExporterFactory</returns>
        IExporterFactory SetAdditionalProcessor(ISavingProcessor additionalProcessor);
        /// <summary>
        /// 设置用户自定义的数据转换函数
        /// </summary>
        /// <param name="dataConvert">数据转换函数</param>
        /// <returns>IExporterFactory</returns>
        IExporterFactory SetCustomDataConvert(IDataConvert dataConvert);
        /// <summary>
        /// 设置数据转换的映射字典
        /// </summary>
        /// <param name="fieldConvertDic">数据转化的映射字典</param>
        /// <returns>IExporterFactory</returns>
        IExporterFactory SetFieldConvertDic(Dictionary<string, Dictionary<string, string>> fieldConvertDic);
        /// <summary>
        /// 创建真正的导出器实例
        /// </summary>
        /// <param name="saveFormat">导出文件的格式类型</param>
        /// <param name="dataReader">数据内容</param>
        /// <returns></returns>
        IExporter CreateExport(SaveFormat saveFormat, IDataReader dataReader);
    }
}
