using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 级联数据
    /// </summary>
    public interface ICascadeData
    {
        /// <summary>
        /// 获取级联多选数据
        /// </summary>
        /// <returns></returns>
        List<CascadeMultiSelectParams> GetCascadeData();
    }
}
