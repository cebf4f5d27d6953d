/*
 * Base class for DTOs that carry UDF records, query display rows and sub-modules, all serialized
 * as data members and marked NotImport; GetModelDescribeInnerFromType checks whether a type
 * derives from it.
 */
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract]
    public class UdfDTO
    {
        [DataMember]
        [NotImport]
        public List<UdfRecord> ListUdfRecords { get; set; }

        [DataMember]
        [NotImport]
        public List<UdfDisplayForQuery> ListUdfDisplays { get; set; }

        [DataMember]
        [NotImport]
        public List<UdfDisplaySubModule> ListSubModules { get; set; }
    }
}
