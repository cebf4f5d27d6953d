namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// 操作类型：Import or Export
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Export
        /// </summary>
        Export,
        /// <summary>
        /// Import
        /// </summary>
        Import
    }
}
