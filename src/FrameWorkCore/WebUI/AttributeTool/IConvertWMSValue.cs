/*
 * Returns a string-to-string dictionary for a parameter, which the method's own comment calls an
 * order type.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertWMSValue
    {
        /// <summary>
        /// 获取订单类型数据
        /// </summary>
        /// <param name="param">订单类型</param>
        /// <returns></returns>
        Dictionary<string, string> GetConvertDictionary(string param);
    }
}
