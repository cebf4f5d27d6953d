/*
 * Describes one field of an import template as bound from configuration: its sheet, position and
 * the flags that mark it imported, required, primary or key.
 */
using System;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 一个导入字段的设置（IStandardTool.GetImportSetting 按导入类型给出）；标志为 "Y"/"N"
    /// </summary>
    [Serializable]
    public class QtImportSetting
    {
        public string ImportTemplateID { get; set; }

        public string ImportType { get; set; }

        public string ImportSubType { get; set; }

        public string ImportSheetName { get; set; }

        public string IsMultSheet { get; set; }

        public string ImportFieldID { get; set; }

        public string ImportFieldName { get; set; }

        public string ImportUdfDescription { get; set; }

        /// <summary>
        /// The only numeric member; it is 0 when the bound section omits it.
        /// </summary>
        public int ImportSeqNo { get; set; }

        public string IsImport { get; set; }

        public string IsImportMust { get; set; }

        public string IsImportPrimaryField { get; set; }

        public string IsImportKeyField { get; set; }
    }
}
