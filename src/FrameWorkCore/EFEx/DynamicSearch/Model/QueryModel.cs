/*
 * A serializable query description holding a list of ConditionItem conditions, with Items as its
 * data member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch.Model
{
    /// <summary>
    /// 查询模型
    /// </summary>
    [Serializable]
    [DataContract]
    public class QueryModel
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public QueryModel()
        {
           // Starts as an empty list so callers can add conditions without a null check.
           Items =new List<ConditionItem>();
        }
        
        /// <summary>
        /// 条件集合
        /// </summary>
        [DataMember]
        public List<ConditionItem> Items { get; set; }
    }
}
