/*
 * Data contract for one warehouse rights row: its GID and id plus authorization and default flags,
 * all held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 仓库权限
    /// </summary>
    [Serializable]
    [DataContract]
    public class WAREHOUSE_RIGHT
    {
        [DataMember]
        public String WH_GID { get; set; }
        [DataMember]
        public String WH_ID { get; set; }
        [DataMember]
        public String IS_AUTHORIZATION { get; set; }
        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
