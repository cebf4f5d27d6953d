/*
 * Pairs a module name with its array of module ids.
 */
namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class UdfDisplaySubModule
    {
        public string ModuleName { get; set; }

        public string[] ModuleIds { get; set; }
    }
}
