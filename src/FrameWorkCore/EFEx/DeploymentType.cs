namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 部署类型
    /// </summary>
    public enum DeploymentType
    {
        /// <summary>
        /// 池
        /// </summary>
        Pool = 1,
        /// <summary>
        /// 全局
        /// </summary>
        Global = 2
    }
}
