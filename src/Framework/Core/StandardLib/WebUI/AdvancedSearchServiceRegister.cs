/*
 * Registers the fallback ICustomAdvancedSearchSource that AdvancedSearchMetadataScanService needs
 * in its constructor.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;

namespace Allevik.Framework.Core.StandardLib.WebUI
{
    public class AdvancedSearchServiceRegister:IAllevikCoreServiceRegister
    {
        public int Order => int.MaxValue;

        public void ConfigureServices(
            IServiceCollection services,
            IConfiguration configuration,
            IHostEnvironment hostEnvironment)
        {
            // TryAddSingleton adds the null source only if no ICustomAdvancedSearchSource is
            // registered yet, so a registration made earlier wins.
            services.TryAddSingleton<ICustomAdvancedSearchSource, NullCustomAdvancedSearchSource>();
        }
    }
}
