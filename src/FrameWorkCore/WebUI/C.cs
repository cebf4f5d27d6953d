/*
 * Turns a text key into localized text by calling TextResourceManager from the root service
 * provider. It uses the user's language in lowercase, or zh-cn when none is set, and passes the
 * tenant TTID if the user is logged in. R and GetResourceName behave the same and both request UDF
 * resources. Any failure along the way returns the key itself.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib.Resource;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 多语言文本：按当前用户语言取 TextResourceManager 中的文本，没有时返回键本身
    /// </summary>
    public static class C
    {
        public const string DefaultLanguage = "zh-cn";

        public static string R(this string key) => CacheResources.GetResourceName(key, true);

        public static string GetResourceName(this string key) => CacheResources.GetResourceName(key, true);
    }

    public static class CacheResources
    {
        public static string GetResourceName(string key, bool useUdfResource)
        {
            // An empty key, or a context that is not yet initialized, returns straight away
            // without touching any service.
            if (string.IsNullOrEmpty(key) || !AllevikContexts.IsContextInited)
            {
                return key;
            }
            try
            {
                var manager = AllevikContexts.Context.RootServiceProvider?.GetService<TextResourceManager>();
                if (manager == null)
                {
                    return key;
                }
                string lang = UserContext.GetUserLanguages();
                var user = UserContext.GetLoginUser();
                // The async lookup is blocked on with GetAwaiter().GetResult(), so its exceptions
                // arrive unwrapped in the catch below; with no logged-in user the TTID passed is
                // null.
                string text = manager.GetResourceByKey(null, null, key, string.IsNullOrEmpty(lang) ? C.DefaultLanguage : lang.ToLower(), useUdfResource, user?.TTID)
                    .GetAwaiter().GetResult();
                // An empty result is treated as missing.
                return string.IsNullOrEmpty(text) ? key : text;
            }
            catch (Exception)
            {
                return key;
            }
        }
    }
}
