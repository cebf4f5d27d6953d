/*
 * Replaces a cell value with display text from a per-field table keyed by the value's string form,
 * and a match ends the chain.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.FileEx.Export.DataConvert
{
    public class FieldDicDataConvert : DataConvertChain
    {
        private Dictionary<string, Dictionary<string, string>> fieldConvertDic;
        public void Init(Dictionary<string, Dictionary<string, string>> fieldConvertDic)
        {
            this.fieldConvertDic = fieldConvertDic;
        }
        protected override object InnerConvert(ExportColumnInfo c, object orgData, int rIdx, int cIdx)
        {
            // Init must run first. Fields without a table pass their value on unchanged.
            if (!fieldConvertDic.ContainsKey(c.FieldName))
            {
                return orgData;
            }
            var valueDic = fieldConvertDic[c.FieldName];
            // Example: with {"Status": {"1": "Active"}}, the value 1 in Status becomes "Active"
            // and stops, while 2 goes on to the next node as 2.
            var v = System.Convert.ToString(orgData);
            if (valueDic.ContainsKey(v))
            {
                IsConverted = true;
                return valueDic[v];                
            }
            return orgData;
        }
    }
}
