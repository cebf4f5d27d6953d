/*
 * One filter condition for QueryableExtensions.Where: Field names a property path, Method picks
 * the comparison, and a null or empty Value makes Where skip the condition.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 一个查询条件；OrGroup 相同的条件之间为“或”
    /// </summary>
    [Serializable]
    [DataContract]
    public class ConditionItem
    {
        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public QueryMethod Method { get; set; }

        [DataMember]
        public object Value { get; set; }

        [DataMember]
        public string OrGroup { get; set; }
    }
}
