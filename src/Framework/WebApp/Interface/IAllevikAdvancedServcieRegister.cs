/*
 * A register for Autofac-specific wiring. AddAllevikFramework calls ConfigureServices at once and
 * ConfigureContainer later on the same instance; unlike core registers, these have no Order.
 */
using Autofac;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Allevik.Framework.WebApp.Interface
{
    /// <summary>
    /// 需要 Autofac 容器的服务注册器
    /// </summary>
    public interface IAllevikAdvancedServcieRegister
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment);

        void ConfigureContainer(ContainerBuilder builder, IConfiguration configuration, IHostEnvironment hostEnvironment);
    }
}
