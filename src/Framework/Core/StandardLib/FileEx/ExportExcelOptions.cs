/*
 * Carries the inputs of an Excel export: the source rows, a model type, the output stream, the
 * save format (Excel 97–2003 unless set), and an optional sheet name and id. CheckOptions rejects
 * an option set whose list, model type or stream is null.
 */
using Aspose.Cells;
using Allevik.FrameWorkCore.ExceptionEx;
using System;
using System.Collections.Generic;
using System.IO;

namespace Allevik.Framework.Core.StandardLib.FileEx
{
    /// <summary>
    /// 导出选项
    /// </summary>
    public class ExportExcelOptions<T>
    {
        /// <summary>
        /// 源数据
        /// </summary>
        public List<T> List { get; set; }
        /// <summary>
        /// 模板类型
        /// </summary>
        public Type ModelType { get; set; }
        /// <summary>
        /// 导出的流
        /// </summary>
        public Stream Stream { get; set; }
        /// <summary>
        /// 保存的方式
        /// </summary>
        public Aspose.Cells.SaveFormat SaveFormat { get; set; } = Aspose.Cells.SaveFormat.Excel97To2003;
        /// <summary>
        /// 指定工作名称
        /// </summary>
        public string SheetName { get => _SheetName; set => _SheetName = value; }
        /// <summary>
        /// 唯一id
        /// </summary>
        public string SysId { get => _SysId; set => _SysId = value; }



        /// <summary>
        /// Both backing fields start as empty strings, so SheetName and SysId read as empty rather
        /// than null until they are assigned.
        /// </summary>
        string _SysId = "";
        string _SheetName = "";

        /// <summary>
        /// Only presence is checked, so an empty list or a non-writable stream passes. The first
        /// null found raises a BusinessException naming that property.
        /// </summary>
        internal void CheckOptions()
        {
            if (List == null)
            {
                throw new BusinessException($"{nameof(ExportExcelOptions<T>)}.{nameof(List)}不能为null");
            }
            if (ModelType == null)
            {
                throw new BusinessException($"{nameof(ExportExcelOptions<T>)}.{nameof(ModelType)}不能为null");
            }
            if (Stream == null)
            {
                throw new BusinessException($"{nameof(ExportExcelOptions<T>)}.{nameof(Stream)}不能为null");
            }
        }
    }
}
