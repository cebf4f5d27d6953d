namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 增删改枚举
    /// </summary>
    public enum SaveAction
    {
        /// <summary>
        /// 创建
        /// </summary>
        Create = 1,
        /// <summary>
        /// 修改
        /// </summary>
        Update = 2,
        /// <summary>
        /// 删除
        /// </summary>
        Delete = 3,
        /// <summary>
        /// 假删
        /// </summary>
        None = 4
    }
}
