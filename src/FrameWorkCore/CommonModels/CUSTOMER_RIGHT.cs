/*
 * Data contract for one customer rights row: its GID and id plus authorization and default flags,
 * all held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 客户权限
    /// </summary>
    [Serializable]
    [DataContract]
    public class CUSTOMER_RIGHT
    {
        [DataMember]
        public String CUSTOMER_GID { get; set; }
        [DataMember]
        public String CUSTOMER_ID { get; set; }
        [DataMember]
        public String IS_AUTHORIZATION { get; set; }
        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
