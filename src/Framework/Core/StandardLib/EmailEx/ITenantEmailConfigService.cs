namespace Allevik.Framework.Core.StandardLib.EmailEx
{
    /// <summary>
    /// 租户邮件配置服务 (registered by EmailServiceRegister; no members are called in this library)
    /// </summary>
    public interface ITenantEmailConfigService
    {
    }

    public class DefaultTenantEmailConfigService : ITenantEmailConfigService
    {
    }
}
