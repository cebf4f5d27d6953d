/*
 * Data contract for one owner rights row: its GID and id plus authorization and default flags, all
 * held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 货主权限
    /// </summary>
    [Serializable]
    [DataContract]
    public class OWNER_RIGHT
    {
        [DataMember]
        public String OWNER_GID { get; set; }
        [DataMember]
        public String OWNER_ID { get; set; }
        [DataMember]
        public String IS_AUTHORIZATION { get; set; }
        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
