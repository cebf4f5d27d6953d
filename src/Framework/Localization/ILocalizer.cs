/*
 * Localizer keeps no state: each read asks UserContext and CacheResources again, so it follows
 * whatever language is set when the call is made. ParallelRunner reads Language this way before
 * copying it onto worker threads.
 */
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.Framework.Localization
{
    /// <summary>
    /// 多语言文本：当前用户语言，以及按该语言取的文本
    /// </summary>
    public interface ILocalizer
    {
        /// <summary>当前请求的用户语言</summary>
        string Language { get; }

        string this[string key] { get; }
    }

    /// <summary>
    /// 按 UserContext 的语言经 CacheResources 取文本
    /// </summary>
    public class Localizer : ILocalizer
    {
        public string Language => UserContext.GetUserLanguages();

        public string this[string key] => CacheResources.GetResourceName(key, true);
    }
}
