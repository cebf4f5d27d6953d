/*
 * Four AsyncLocal values hold an override user, language, token and session id for the current
 * async flow. The user and the session id fall back to the current work context when no override
 * is set; language and token have no fallback.
 */
using System;
using System.Threading;
using Allevik.Framework;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.Framework.Core.StandardLib.Utility;

namespace Allevik.FrameWorkCore.UserSession
{
    /// <summary>
    /// 当前登录用户：取自当前工作上下文的 ssid，异步流内可被 TaskContext 覆盖
    /// </summary>
    public static class UserContext
    {
        private static readonly AsyncLocal<DTO_LOGIN_USER_INFO> logicalUser = new AsyncLocal<DTO_LOGIN_USER_INFO>();
        private static readonly AsyncLocal<string> languages = new AsyncLocal<string>();
        private static readonly AsyncLocal<string> token = new AsyncLocal<string>();
        private static readonly AsyncLocal<string> taskSessionId = new AsyncLocal<string>();

        public static DTO_LOGIN_USER_INFO GetLoginUser()
        {
            return logicalUser.Value ?? AllevikContexts.Context.CurrentWorkContext?.GetLoginUser();
        }

        public static bool IsLogin() => GetLoginUser() != null;

        public static void SetLogicalLoginUser(DTO_LOGIN_USER_INFO user, string ssid)
        {
            logicalUser.Value = user;
            // An empty ssid replaces only the user and keeps any earlier session id.
            if (!string.IsNullOrEmpty(ssid))
            {
                taskSessionId.Value = ssid;
            }
        }

        public static string GetUserLanguages() => languages.Value;

        public static void SetUserLanguages(string lang) => languages.Value = lang;

        public static string GetToken() => token.Value;

        public static void SetToken(string value) => token.Value = value;

        /// <summary>
        /// An id set by SetLogicalLoginUser or SetTaskSessionID wins over the work context's
        /// identity.
        /// </summary>
        public static string GetUserSessionID() => taskSessionId.Value ?? AllevikContexts.Context.CurrentWorkContext?.Identity?.Ssid;

        public static void SetTaskSessionID(string ssid) => taskSessionId.Value = ssid;

        public static TimeZoneInfo GetCurrentUserTimeZoneInfo()
        {
            // With no login user, the zone id passed is null.
            return TimeZoneHelper.FindSystemTimeZoneByAnyId(GetLoginUser()?.SHOW_TIME_ZONE);
        }
    }
}
