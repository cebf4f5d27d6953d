/*
 * Supplies StrongStatusBarPara entries for a status type and key values; their date getter applies
 * the login user's time zone.
 */
using System.Collections.Generic;
using static Allevik.FrameWorkCore.WebUI.QtBarStandard;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertStrongStatus
    {
        List<StrongStatusBarPara> GetStrongStatusBarParas(string statusType, params object[] keyValue);
    }
}
