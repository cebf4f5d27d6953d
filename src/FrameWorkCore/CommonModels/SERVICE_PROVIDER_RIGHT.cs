/*
 * Data contract for one service provider rights row: its GID and id plus authorization and default
 * flags, all held as strings.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 服务商Provider权限
    /// </summary>
    [Serializable]
    [DataContract]
    public class SERVICE_PROVIDER_RIGHT
    {
        [DataMember]
        public String SERVICE_PROVIDER_GID { get; set; }
        [DataMember]
        public String SERVICE_PROVIDER_ID { get; set; }
        [DataMember]
        public String IS_AUTHORIZATION { get; set; }
        [DataMember]
        public String IS_DEFAULT { get; set; }
    }
}
