/*
 * Serializable data-contract record that holds a page size value, kept as a string, for one
 * TypeName, TTID and USERID, with its own id.
 */
using System;
using Allevik.FrameWorkCore.Cache;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract]
    public class UdfPageSize
    {
        [DataMember]
        public string UdfPageSizeID { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public string TTID { get; set; }

        [DataMember]
        public string USERID { get; set; }

        [DataMember]
        public string UdfPageSizeValue { get; set; }
    }
}
