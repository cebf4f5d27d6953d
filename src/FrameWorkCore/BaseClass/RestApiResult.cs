/*
 * Defines the response envelopes returned by REST endpoints. ApiBaseResult carries the status,
 * messages and session context. ApiResult and ApiResult<T> add a data payload and stamp a
 * transaction id from LogEx when they are constructed. PageOf<T> wraps one page of a list together
 * with paging figures read from SearchParameters.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
namespace Allevik.FrameWorkCore.BaseClass
{
    public class PageOf<T>
    {
        /// <summary>
        /// 总页数
        /// </summary>
        [DataMember]
        public int pageCount;
        /// <summary>
        /// 当前第几页
        /// </summary>
        [DataMember]
        public int pageIndex;
        /// <summary>
        /// 数据
        /// </summary>
        [DataMember]
        public IEnumerable<T> list;
        [DataMember]
        public int total;

        public PageOf()
        {
        }

        /// <summary>
        /// Takes the page contents and the paging state already filled in
        /// SearchParameters.PageInfo; the list is stored as given.
        /// </summary>
        public PageOf(List<T> list, SearchParameters SearchParameters)
        {
            // Ceiling division: TotalCount 45 with PageSize 10 gives (45 + 9) / 10 = 5 pages, and
            // a PageSize of 0 or less yields 0 pages instead of dividing by zero.
            this.pageCount = SearchParameters.PageInfo.PageSize > 0 ? (SearchParameters.PageInfo.TotalCount + SearchParameters.PageInfo.PageSize - 1) / SearchParameters.PageInfo.PageSize : 0;
            this.list = list;
            this.pageIndex = SearchParameters.PageInfo.CurrentPage;
            this.total = SearchParameters.PageInfo.TotalCount;
        }
    }
    /// <summary>
    /// Rest Api统一返回值
    /// </summary>
    public class ApiBaseResult
    {
        /// <summary>
        /// 返回代码：
        /// 0：成功，
        /// 99：未知错误
        /// </summary>
        [DataMember]
        public int resultCode
        {
            // -1 in the backing field means no code was assigned, so the code is derived from
            // flag: 0 when true, 99 when false. Any other assigned value is returned as is, and
            // assigning -1 brings back the derived behaviour.
            get =>  _resultCode != -1 ? _resultCode : flag ? 0 : 99;
            set => _resultCode = value;
        }
        /// <summary>
        /// Starts at the -1 sentinel that the getter checks.
        /// </summary>
        private int _resultCode = -1;
        /// <summary>
        /// 成功与失败标志
        /// </summary>
        [DataMember]
        public bool flag { get; set; }
        /// <summary>
        /// msgCode For Relate the front for translate 
        /// </summary>
        [DataMember]
        public string msgCode { get; set; }
        /// <summary>
        /// 消息提示
        /// </summary>
        [DataMember]
        public string msg { get; set; }
        /// <summary>
        /// TOKEN值
        /// </summary>
        [DataMember]
        public string token { get; set; }
        /// <summary>
        /// 当前用户的租户编码
        /// </summary>
        [DataMember]
        public string ttid { get; set; }
        /// <summary>
        /// 当前域名
        /// </summary>
        [DataMember]
        public string domain { get; set; }
        /// <summary>
        /// 用于建立事务机制的唯一ID
        /// </summary>
        [DataMember]
        public string transactionId { get; set; }
    }
    /// <summary>
    /// 用于报表等数据没有指定返回对象的渠道(对象匿名化)
    /// </summary>
    public class ApiResult : ApiBaseResult
    {
        public ApiResult()
        {
            // Each new result is tagged with the id that LogEx.GetTransactionId returns at
            // construction time.
            transactionId = LogEx.GetTransactionId();
        }
        [DataMember]
        public object data { get; set; }
    }
    /// <summary>
    /// Rest Api统一返回值[泛型结果]
    /// </summary>
    public class ApiResult<T> : ApiBaseResult
    {
        public ApiResult()
        {
            // Each new generic result is tagged with the id that LogEx.GetTransactionId returns at
            // construction time.
            transactionId = LogEx.GetTransactionId();
        }
        [DataMember]
        public T data { get; set; }
    }
}
