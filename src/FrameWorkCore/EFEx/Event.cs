namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// dbcontext提交前代理
    /// </summary>
    /// <param name="sender"></param>
    public delegate void DbContextBeforeCommitEventArgs(object sender);

    /// <summary>
    /// dbcontext提交后代理
    /// </summary>
    /// <param name="sender"></param>
    public delegate void DbContextComplateEventArgs(object sender);
}
