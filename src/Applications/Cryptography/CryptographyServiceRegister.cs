/*
 * Registers the cryptography services in the Autofac container, one instance per lifetime scope
 * for each. The factory is registered as ICryptogramServiceFactory, and each algorithm as an
 * ICryptogramService named after its CryptogramType value.
 */
using Allevik.Framework;
using Allevik.Framework.WebApp.Interface;
using Autofac;
using Microsoft.Extensions.Configuration;
using Allevik.Applications.Cryptography;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Allevik.Applications.Cryptography
{
    class CryptographyServiceRegister : IAllevikAdvancedServcieRegister
    {
        public void ConfigureContainer(ContainerBuilder containerBuilder, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            containerBuilder.RegisterType<CryptogramServiceFactory>()
                .As<ICryptogramServiceFactory>()
                .InstancePerLifetimeScope();

            // This name must equal CryptogramType.Aes.ToString(), the key the factory resolves by.
            containerBuilder.RegisterType<AesService>()
                .Named<ICryptogramService>(CryptogramType.Aes.ToString()).InstancePerLifetimeScope();
        }

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            
        }
    }
}
