namespace Allevik.Framework.Core.StandardLib.EmailEx.SmtpConfigurationManagers
{
    /// <summary>
    /// SMTP 配置管理 (registered by EmailServiceRegister; no members are called in this library)
    /// </summary>
    public interface IEmailSmtpConfigurationManager
    {
    }

    public class DefaultEmailSmtpConfigurationManager : IEmailSmtpConfigurationManager
    {
    }
}
