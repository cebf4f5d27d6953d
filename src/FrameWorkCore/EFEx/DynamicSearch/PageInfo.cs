/*
 * Carries paging, sorting and total-count data between the caller and PagingListDataAsync, which
 * fills TotalCount.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.EFEx.DynamicSearch
{
    /// <summary>
    /// 分页信息；CurrentPage 从 1 开始，SkipCount 大于 0 时优先于页码
    /// </summary>
    [Serializable]
    [DataContract]
    public class PageInfo
    {
        [DataMember]
        public int CurrentPage { get; set; } = 1;

        [DataMember]
        public int PageSize { get; set; } = 20;

        [DataMember]
        public int SkipCount { get; set; }

        [DataMember]
        public int TotalCount { get; set; }

        [DataMember]
        public bool IsGetTotalCount { get; set; } = true;

        [DataMember]
        public string SortField { get; set; }

        [DataMember]
        public string SortDirection { get; set; }

        /// <summary>
        /// 合计列的合计值，未计算时为 -1
        /// </summary>
        [DataMember]
        public decimal SumSingleColumnData { get; set; } = -1;

        /// <summary>
        /// Page numbers below 1 count as page 1: CurrentPage 3 with PageSize 20 skips 40 rows, and
        /// CurrentPage 0 skips none.
        /// </summary>
        public int GetSkipCountByPageIndex() => Math.Max(CurrentPage - 1, 0) * PageSize;
    }
}
