/*
 * One column row built by GetModelDescribeInner: the DTOQuery alias when one is set, plus its
 * UdfDisplayForQuery settings.
 */
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract]
    public class UdfListModelPropertyDescribeDTO
    {
        [DataMember]
        public string AliasName { get; set; }

        [DataMember]
        public UdfDisplayForQuery UdfDisplayForQuery { get; set; }
    }
}
