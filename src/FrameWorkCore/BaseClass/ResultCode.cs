using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 请求返回结果代码
    /// </summary>
    public enum ResultCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 参数错误
        /// </summary>
        Args = 1,
        /// <summary>
        /// 未登录或无权限
        /// </summary>
        Token = 2,
        /// <summary>
        /// 认证错误
        /// </summary>
        Oauth = 3,
        /// <summary>
        /// 流量过大已经被限流或者达到上线
        /// </summary>
        MaxLimit = 4,
        /// <summary>
        /// 业务错误
        /// </summary>
        Business = 5,
        /// <summary>
        /// 部分成功
        /// </summary>
        PartSuccess = 6,
        /// <summary>
        /// 失败
        /// </summary>
        Fail = 99
    }
}
