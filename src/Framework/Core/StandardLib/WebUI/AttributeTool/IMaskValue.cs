/*
 * Decides from a condition code whether a value gets masked.
 */
namespace Allevik.Framework.Core.StandardLib.WebUI.AttributeTool
{
    public interface IMaskValue
    {
        bool IsMaskValue(string conditionCode);
    }
}
