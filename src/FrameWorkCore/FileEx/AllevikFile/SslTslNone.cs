namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// SSL/TSL 加解密
    /// </summary>
    public enum SslTslNone
    {
        /// <summary>
        /// 无
        /// </summary>
        None = 0,
        /// <summary>
        /// Ssl加解密
        /// </summary>
        Ssl = 1,
        /// <summary>
        /// Tsl加解密
        /// </summary>
        Tsl = 2
    }
}
