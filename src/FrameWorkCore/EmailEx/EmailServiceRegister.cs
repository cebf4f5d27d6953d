/*
 * Registers the default email sender and SMTP configuration manager as singletons, and the tenant
 * email configuration service as scoped. TryAdd leaves any earlier registration of the same
 * interface in place.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Allevik.Framework;
using Allevik.Framework.Emails;
using Allevik.Framework.Core.StandardLib.EmailEx;
using Allevik.Framework.Core.StandardLib.EmailEx.SmtpConfigurationManagers;

namespace Allevik.FrameWorkCore.EmailEx
{
    public class EmailServiceRegister : IAllevikCoreServiceRegister
    {
        /// <summary>
        /// int.MaxValue is the largest value Order can take, so no other register can sort after
        /// this one.
        /// </summary>
        public int Order => int.MaxValue;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            services.TryAddSingleton<IEmailSender, DefaultEmailSender>();
            services.TryAddSingleton<IEmailSmtpConfigurationManager, DefaultEmailSmtpConfigurationManager>();
            services.TryAddScoped<ITenantEmailConfigService, DefaultTenantEmailConfigService>();
        }
    }
}
