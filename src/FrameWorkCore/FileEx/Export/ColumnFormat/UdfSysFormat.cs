/*
 * A chain link that looks up a per-field format for the current system ID. It returns COL_FORMAT
 * only when COL_TYPE is "20"; every other field falls through to the next link. Lookups are
 * memoized per field name on the instance, misses included, so each field reaches UdfSysFormatSet
 * at most once per instance.
 */
using Allevik.Framework.Core.StandardLib.InternalIOC;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.UDF;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.FileEx.Export.ColumnFormat
{
    public class UdfSysFormat:DateTimeColumnFormatChain
    {
        private Dictionary<string, Sys_FormatModel> udfSysFormatDic;

        private string sysId;
        private string SysId
        {
            get
            {
                if(sysId == null)
                {
                    // A missing SysID setting becomes an empty string, which also stops the null
                    // check from re-reading the setting on every call.
                    sysId = StandardToolFactory.ToolInstanst.GetAppSetting("SysID")??string.Empty;
                }
                return sysId;
            }
        }

        public UdfSysFormat()
        {
            udfSysFormatDic = new Dictionary<string, Sys_FormatModel>();
        }

        protected override string InnerGetFormat(ExportColumnInfo c)
        {
            Sys_FormatModel formatModel = null;
            // Null results are stored too. A field with no format is therefore never looked up
            // again and simply returns null from the dictionary.
            if (!udfSysFormatDic.ContainsKey(c.FieldName))
            {
                formatModel = UdfSysFormatSet.GetUdfSysFormatCache(SysId, c.FieldName);
                udfSysFormatDic.Add(c.FieldName, formatModel);
            }
            formatModel = udfSysFormatDic[c.FieldName];
            // For example, a model with COL_TYPE "20" returns its COL_FORMAT. A null model or any
            // other type returns null, so the chain moves on to the next link.
            if(formatModel == null || formatModel.COL_TYPE!="20")
            {
                return null;
            }
            return formatModel.COL_FORMAT;
        }
    }
}
