/*
 * Data contract pairing a referrer URL and an access count with controller and action names; Count
 * is an int, so it starts at 0.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 登录判断
    /// </summary>
    [Serializable]
    [DataContract]
    public class RequestParamer
    {
        //URL
        [DataMember]
        public String UrlReferrer { get; set; }
        //访问次数
        [DataMember]
        public int Count { get; set; }
        [DataMember]
        public String ActionName { get; set; }
        [DataMember]
        public String Controller { get; set; }

    }
}
