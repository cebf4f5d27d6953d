/*
 * Collects the UdfRecordSetLine field definitions for one TypeName and TTID, serializable as a
 * whole.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    public class UdfRecordSet
    {
        [System.Runtime.Serialization.DataMember]
        public string TypeName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TTID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public List<UdfRecordSetLine> ListLine { get; set; }
    }
}
