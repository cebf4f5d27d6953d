/*
 * Serializable request parameters for a dynamic search. Paging and query model start as fresh
 * instances, so neither is null unless set so. RuleSet and SumTotalColumn stay null until
 * assigned.
 */
using System;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 查询参数：分页、查询条件、规则集（JSON 的 RuleSetValue 列表）与合计列
    /// </summary>
    [Serializable]
    [DataContract]
    public class SearchParameters
    {
        [DataMember]
        public PageInfo PageInfo { get; set; } = new PageInfo();

        [DataMember]
        public QueryModel QueryModel { get; set; } = new QueryModel();

        [DataMember]
        public string RuleSet { get; set; }

        [DataMember]
        public string SumTotalColumn { get; set; }
    }
}
