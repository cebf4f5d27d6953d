using System;

namespace Allevik.FrameWorkCore.FileEx.Export.DataConvert
{
    /// <summary>
    /// 定义如何将从数据获得的数据转换为所需要的值
    /// </summary>
    public interface IDataConvert
    {
        /// <summary>
        /// 定义具体的转换方法
        /// </summary>
        /// <param name="c">列属性信息</param>
        /// <param name="orgData">原始数据</param>
        /// <param name="rIdx">行下标</param>
        /// <param name="cIdx">列下标</param>
        /// <returns>转换结果</returns>
        object Convert(ExportColumnInfo c, object orgData, int rIdx, int cIdx);
    }
}
