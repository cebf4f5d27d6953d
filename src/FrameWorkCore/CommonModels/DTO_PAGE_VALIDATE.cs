/*
 * Data contract for a page validation row keyed by GUID, system, controller and action; both dates
 * are non-nullable, so unset ones serialize as DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable]
    [DataContract]
    public class DTO_PAGE_VALIDATE
    {
        [DataMember]
        public String GUID { get; set; }

        [DataMember]
        public String SYS_ID { get; set; }

        [DataMember]
        public String CONTROLLER_NAME { get; set; }

        [DataMember]
        public String ACTION_NAME { get; set; }

        [DataMember]
        public DateTime CREATED_DATE { get; set; }

        [DataMember]
        public DateTime START_DATE { get; set; } 
    }
}
