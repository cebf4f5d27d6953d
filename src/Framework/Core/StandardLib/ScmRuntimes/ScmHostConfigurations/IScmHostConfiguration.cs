namespace Allevik.Framework.Core.StandardLib.ScmRuntimes.ScmHostConfigurations
{
    /// <summary>
    /// 宿主运行配置 (registered by ScmRuntimeRegister; no members are called in this library)
    /// </summary>
    public interface IScmHostConfiguration
    {
    }

    /// <summary>
    /// 配置来源于 Allevik.FrameWorkCore.config
    /// </summary>
    public class ScmHostConfigurationForAllevikConfig : IScmHostConfiguration
    {
    }
}
