/*
 * Supplies status bar entries for a status type, selected by any number of key values.
 */
using System.Collections.Generic;
using static Allevik.FrameWorkCore.WebUI.QtBarStandard;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertStatus
    {
        List<StatusBarPara> GetStatusBarParas(string statusType, params object[] keyValue);
    }
}
