/*
 * Collects fixed cookie names, a cache key and request header names as string members.
 */
using System;

namespace Allevik.FrameWorkCore.ConstUtils
{
    /// <summary>
    /// The static readonly fields are read from this assembly at run time, but the const header
    /// names below are copied into each calling assembly when it compiles, so changing a const
    /// needs those callers rebuilt.
    /// </summary>
    public class ConstString
    {
        public static readonly string LoginFromCookieName = "LoginFrom";

        /// <summary>
        /// 用友Cookie名
        /// </summary>
        public static readonly string YonYouTokenCookieName = "YonYouCloudAccessToken";

        /// <summary>
        /// 用友重定向URL缓存KEY
        /// </summary>
        public static readonly string YonYouRedrictUrlCacheKey = "YonYouRedrictUrlCacheKey";
        public static readonly string PowerTmsCookieName = "PowerTmsCookie";
        /// <summary>
        /// A cookie name distinct from VersionCookieName, so the two values are kept under
        /// different cookies.
        /// </summary>
        public static readonly string PowerTmsVersionCookieName = "PowerTmsVersionCookie";

        public static readonly string TmsUserIdCookieName = "TmsUserID";
        public static readonly string TmsUserPassCookieName = "TmsUserPass";
        public static readonly string VersionCookieName = "Version";
        public static readonly string YonYouLoginFromMark = "YonYouCloud";

        //~~~~~开放平台请求头名称
        /// <summary>
        /// 开放平台请求唯一标识
        /// </summary>
        public const string OPENAPI_REQUEST_ID = "qt-rq-id";
        /// <summary>
        /// 开放平台请求token
        /// </summary>
        public const string OPENAPI_REQUEST_TOKEN = "qt-rq-tk";
        /// <summary>
        /// 开放平台请求用户
        /// </summary>
        public const string OPENAPI_REQUEST_USER = "qt-rq-u";
        /// <summary>
        /// 开放平台请求租户token
        /// </summary>
        public const string OPENAPI_REQUEST_TENANT_TOKEN = "qt-rq-tenant-tk";
        //~~~~~

        /// <summary>
        /// 手机端用户token
        /// </summary>
        public const string OPENAPI_REQUEST_MOBILE_TOKEN = "qt-rq-mobile-tk";

    }


}
