using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WCFEx.ToApi.Common;

namespace Allevik.FrameWorkCore.WCFEx
{
    /// <summary>
    /// 远程调用时随请求发送的登录用户信息
    /// </summary>
    public static class FindService
    {
        /// <summary>
        /// "LU" 头的内容：登录用户的 JSON；没有登录用户时为空串
        /// </summary>
        public static string GetSendUserInfo(DTO_LOGIN_USER_INFO user) => JsonHelper.Serialize(user);
    }
}
