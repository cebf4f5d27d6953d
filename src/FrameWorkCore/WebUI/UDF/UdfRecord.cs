/*
 * One UDF value: a RecordID, the value as a string, and the UdfRecordSetLine that defines the
 * field it belongs to.
 */
using System;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract]
    public class UdfRecord
    {
        [DataMember]
        public string RecordID { get; set; }

        [DataMember]
        public UdfRecordSetLine SetLine { get; set; }
        
        [DataMember]
        public string RecordValue { get; set; }
    }
}
