using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 金额数字表格
    /// </summary>
    public interface IConvertValue
    {
        /// <summary>
        /// 获取金额取字典表的数据
        /// </summary>
        /// <param name="param">转换类型，各实现类型自己先定义好</param>
        /// <returns></returns>
        Dictionary<string, string> GetConvertDictionary(string param);
    }
}
