namespace Allevik.FrameWorkCore.ExceptionEx
{
    /// <summary>
    /// 错误状态码
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default = -1,
        /// <summary>
        /// 初始化异常
        /// </summary>
        InitError = 1,
        /// <summary>
        /// 未知错误
        /// </summary>
        UnknownError = 500
    }
}
