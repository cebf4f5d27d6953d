/*
 * Shifts DateTime cell values into the time zone given to SetShowTimeZone, but only for columns
 * that have a DateFormat. Other values pass through unchanged. IsConverted is never set, so
 * converted dates still go through the later nodes.
 */
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;

namespace Allevik.FrameWorkCore.FileEx.Export.DataConvert
{
    public class TimeZoneConvert : DataConvertChain
    {
        private string showTimeZone;
        public void SetShowTimeZone(string showTimeZone)
        {
            this.showTimeZone = showTimeZone;
        }
        protected override object InnerConvert(ExportColumnInfo c, object orgData, int rIdx, int cIdx)
        {
            if (c.DateFormat != null && orgData != null)
            {
                if (orgData is DateTime || orgData is DateTime?)
                {
                    try
                    {
                        // The timezone conversion is done by the TimeZoneConvert extension on
                        // DateTime, using the stored zone string.
                        return System.Convert.ToDateTime(orgData).TimeZoneConvert(showTimeZone);                        
                    }catch(Exception)
                    {
                        // A failed conversion is only logged, and the original value falls through
                        // to the next node.
                        LogEx.LogInfo($"导出[{orgData}]转日期失败");
                    }
                }
            }
            return orgData;
        }
    }
}
