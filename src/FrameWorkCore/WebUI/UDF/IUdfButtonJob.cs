using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// 定制按钮对应的事件实现
    /// </summary>
    public interface IUdfButtonJob
    {
        /// <summary>
        /// 实现具体的按钮事件
        /// </summary>
        string Excute(List<string> listObject, string buttonId);
    }
}
