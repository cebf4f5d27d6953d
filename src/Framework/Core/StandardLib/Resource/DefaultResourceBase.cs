/*
 * Fallback language and module source. It reads the "SupportLanguages" app setting on every call
 * and returns no modules.
 */
using System.Collections.Generic;
using System.Linq;
using Allevik.Framework.Core.StandardLib.InternalIOC;

namespace Allevik.Framework.Core.StandardLib.Resource
{
    /// <summary>
    /// 宿主未提供 IResourceBase 时使用：语言取自 app setting "SupportLanguages"（逗号分隔，默认 zh-cn,en-us），没有模块
    /// </summary>
    public class DefaultResourceBase : IResourceBase
    {
        public List<string> GetSysSupportLanguages()
        {
            var setting = StandardToolFactory.ToolInstanst.GetAppSetting("SupportLanguages");
            // For example, " ZH-CN, en-US" gives ["zh-cn", "en-us"]; empty entries are kept, so
            // "a,,b" includes "".
            return (string.IsNullOrEmpty(setting) ? "zh-cn,en-us" : setting).Split(',').Select(l => l.Trim().ToLower()).ToList();
        }

        public List<ModuleKey> GetSysModules() => new List<ModuleKey>();
    }
}
