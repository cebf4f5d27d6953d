/*
 * Data contract for one vendor rights row: its GID and id plus authorization and default flags,
 * all held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 供应商权限
    /// </summary>
    [Serializable]
    [DataContract]
    public class VENDOR_RIGHT
    {
        [DataMember]
        public String VENDOR_GID { get; set; }
        [DataMember]
        public String VENDOR_ID { get; set; }
        [DataMember]
        public String IS_AUTHORIZATION { get; set; }
        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
