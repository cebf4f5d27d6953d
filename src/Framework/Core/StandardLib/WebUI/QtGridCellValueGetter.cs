/*
 * Produces the cell data for one grid row by passing stored options to
 * QtGridStandard.GetCellInfoValue. The constructor ensures the options carry a
 * WorkBookBuildContext. Every row read through the same options therefore shares the property
 * ordering held in that context. CreatePropertyPlus gathers what is needed to format one property:
 * attributes, the UDF dropdown entry, the user's time zone and the format context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Allevik.Framework.Core.StandardLib.Utility;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    /// <summary>
    /// 按选项读取一行的单元格：UDF 布局顺序、隐藏列、保护列打星、需要时 HTML 编码。
    /// 排序后的属性在 CellInfoContext 中只算一次，供多行共用。
    /// </summary>
    public class QtGridCellValueGetter
    {
        private readonly QtGridCellValueGetterOptions options;

        public QtGridCellValueGetter(QtGridCellValueGetterOptions options, DTO_LOGIN_USER_INFO loginUser)
        {
            this.options = options;
            LoginUser = loginUser;
            // A context is created only when missing, and it is written back into the shared
            // options object, so other getters built from the same options reuse it.
            if (options.CellInfoContext == null)
            {
                options.CellInfoContext = new WorkBookBuildContext(options.ModelType);
            }
        }

        public Type ModelType => options.ModelType;

        public DTO_LOGIN_USER_INFO LoginUser { get; }

        public List<QtGridStandard.CellInfo> GetCellInfoValue(object obj)
        {
            // Every call passes the same CellInfoContext, so the ordering work is reused across
            // rows.
            return QtGridStandard.GetCellInfoValue(ModelType, obj, options.IncludeHidden, options.TemplateSet, options.UdfDisplayForqueryGuid, options.CellInfoContext, options.MaskForGrid);
        }

        /// <summary>
        /// 一个属性格式化所需的特性、下拉源（UDF 编辑布局中的下拉列）、用户时区与列格式
        /// </summary>
        internal static ValueGetterPropertyPlus CreatePropertyPlus(PropertyInfo p, Type modelType, DTO_LOGIN_USER_INFO user)
        {
            // Uses the same type name as the UDF caches in Base and takes the first entry for this
            // property whose display type is a dropdown; it is null if there is none.
            UdfDisplayForEdit edit = UdfDisplayForEditSet.GetUdfEditInCache(Base.GetOraModelAssemblyByShort(modelType))
                .FirstOrDefault(a => a.PropName == p.Name && UdfDisplayForEditSet.IsDrowndownType(a.DisplayType));
            return new ValueGetterPropertyPlus
            {
                PropertyInfo = p,
                DTOQueryAttribute = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p),
                ConvertValueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(p),
                ConvertLanguageValueAttribute = ReflectionTool.GetCustomAttributeEx<ConvertLanguageValueAttribute>(p),
                UdfDisplayForEdit = edit,
                LoginUser = user,
                ShowTimeZone = string.IsNullOrWhiteSpace(user?.SHOW_TIME_ZONE) ? null : TimeZoneHelper.FindSystemTimeZoneByAnyId(user.SHOW_TIME_ZONE),
                PropertyFormatContext = p.GetFormatContextInfo()
            };
        }
    }
}
