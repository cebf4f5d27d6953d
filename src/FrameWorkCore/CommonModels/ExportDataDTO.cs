using System;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// Plain class with no serialization attributes. CreatedDate is a non-nullable DateTime, so if
    /// it is never set it holds DateTime.MinValue.
    /// </summary>
    public class ExportDataDTO
    {
        /// <summary>
        /// 业务的查询action
        /// </summary>
        public String ActionName { get; set; }

        /// <summary>
        /// 业务查询的集合名，比如代码定义的集合名， 和ViewName类似
        /// </summary>
        public String TypeName { get; set; }

        /// <summary>
        /// 创建这个导出的人员，断点恢复再插入通过这个值设置
        /// </summary>
        public String CreateBy { get; set; }

        /// <summary>
        /// 创建的时间，断点恢复通过这个时间设置
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// 查询那个view, ActionName，TypeName和ViewName应该是相互对称的
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// 查询条件
        /// </summary>
        public SearchParameters SearchParameters { get; set; }

        /// <summary>
        /// 是否导出详细行, 目前没用到，是允许导出时候带detail的，目前都定位只导出head
        /// </summary>
        public Boolean NeedExportDetail { get; set; }

        /// <summary>
        /// TData_IsView
        /// </summary>
        public String IsView { get; set; }

        /// <summary>
        /// TData_RptName
        /// </summary>
        public String RptName { get; set; }

        /// <summary>
        /// TData_SqlText
        /// </summary>
        public String SqlText { get; set; }

        /// <summary>
        ///  TData_SqlWhere
        /// </summary>
        public String SqlWhere { get; set; }

        /// <summary>
        ///TData_ViewPara
        /// </summary>
        public String ViewPara { get; set; }

        public String ViewType { get; set; }

        public String SearchItem { get; set; }

        /// <summary>
        /// TData_UDF1
        /// </summary>
        public String Udf1 { get; set; }

        public String Udf2 { get; set; }


        public String ExportFormat { get; set; }

        /// <summary>
        /// ExportMaxCount is a decimal that stays 0 when it is not set.
        /// </summary>
        public decimal ExportMaxCount { get; set; }

        /// <summary>
        /// IsQuickExport and QuickExportUrl are independent properties; nothing in this class
        /// requires the URL when the flag is true.
        /// </summary>
        public Boolean IsQuickExport { get; set; }

        public String QuickExportUrl { get; set; }

        public String ShowTimeZone { get; set; }

        /// <summary>
        /// 当前导出语言
        /// </summary>
        public String Lang { get; set; }
    }
}
