/*
 * Describes one UDF field for a TypeName and TTID: its Name, a DataType code, a DisplayName,
 * whether it shows in queries, and its drop-down source, held both as a string and as a key-value
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public class UdfRecordSetLine
    {
        [System.Runtime.Serialization.DataMember]
        public string TypeName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string TTID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public decimal DataType { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DisplayName { get; set; }

        /// <summary>
        /// GetModelDescribeInner adds a column for this line only when the value equals 1.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public decimal IsShowInQuery { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string DropDownListSource { get; set; }

        [System.Runtime.Serialization.DataMember]
        public Dictionary<string, string> DdlSource { get; set; } 
    }
}
