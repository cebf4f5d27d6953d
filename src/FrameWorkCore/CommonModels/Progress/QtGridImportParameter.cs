using Allevik.FrameWorkCore.EFEx.DynamicSearch;

namespace Allevik.FrameWorkCore.CommonModels.Progress
{
    /// <summary>
    /// grid表格导入参数
    /// </summary>
    [System.Serializable]
    public class QtGridImportParameter
    {
        /// <summary>
        /// 导入的实体Type
        /// </summary>
        public string TypeName { get; set; }

        /// <summary>
        /// 导入数据列表
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 导出设置初始值列表
        /// </summary>
        public object InitData { get; set; }

        /// <summary>
        /// Data and InitData are typed as object, so their concrete shape is set by the caller and
        /// the deserializer.
        /// </summary>
        public string CheckMsg { get; set; }
    }
}
