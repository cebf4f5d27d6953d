using Allevik.FrameWorkCore.WebUI.AttributeTool;
using static Allevik.FrameWorkCore.WebUI.QtBarStandard;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 判断用户是否有当前权限
    /// </summary>
    /// <param name="functionId">当前功能点</param>
    /// <returns>是true，否false</returns>
    public delegate bool CheckRole(string functionId);
}
