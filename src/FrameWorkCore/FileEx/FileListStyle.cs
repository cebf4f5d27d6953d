namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 文件列表样式
    /// </summary>
    public enum FileListStyle
    {
        /// <summary>
        /// Linux
        /// </summary>
        UnixStyle,
        /// <summary>
        /// Windows
        /// </summary>
        WindowsStyle,
        /// <summary>
        /// 未知
        /// </summary>
        Unknown
    }
}
