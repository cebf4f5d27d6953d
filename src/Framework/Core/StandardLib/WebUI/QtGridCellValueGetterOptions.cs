/*
 * Holds the settings for reading grid cell values: the model type, template set, query display id,
 * hidden-field inclusion, a workbook build context and a masking flag.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Reflection;
using System;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class QtGridCellValueGetterOptions
    {
        public Type ModelType { get; set; }
        public TemplateSet TemplateSet { get; set; }
        public string UdfDisplayForqueryGuid { get; set; }
        /// <summary>
        /// Defaults to true, so hidden fields are included unless a caller sets this to false.
        /// </summary>
        public bool IncludeHidden { get; set; } = true;

        public WorkBookBuildContext CellInfoContext { get; set; }

        /// <summary>
        /// 是否对是否启用数值保密,以及敏感字段进行加密
        /// </summary>
        public bool MaskForGrid { get; set; }
    }
}
