/*
 * Base node of a converter chain for cell values. Each node transforms the value, then either ends
 * the chain by setting IsConverted or passes its output to the next node.
 */
using System;
using System.Text;

namespace Allevik.FrameWorkCore.FileEx.Export.DataConvert
{
    public abstract class DataConvertChain : IDataConvert
    {
        protected bool IsConverted { get; set; }
        private IDataConvert next;
        public void SetNext(IDataConvert next)
        {
            this.next = next;
        }

        public object Convert(ExportColumnInfo c, object orgData, int rIdx, int cIdx)
        {
            // The flag is reset on every call because one node instance handles every cell of the
            // export.
            IsConverted = false;
            orgData = InnerConvert(c, orgData, rIdx, cIdx) ;
            if (IsConverted)
            {
                return orgData;
            }            
            // With no next node, this node's output is returned unchanged.
            return next?.Convert(c, orgData, rIdx, cIdx) ?? orgData;
        }
        protected abstract object InnerConvert(ExportColumnInfo c, object orgData, int rIdx, int cIdx);
    }
}
