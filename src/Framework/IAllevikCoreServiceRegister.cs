/*
 * Implementations are found by reflection and built with a parameterless constructor, so they
 * cannot take injected services; registers with equal Order keep the order in which they were
 * found.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Allevik.Framework
{
    /// <summary>
    /// 服务注册器：启动时按 Order 升序调用
    /// </summary>
    public interface IAllevikCoreServiceRegister
    {
        int Order { get; }

        void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment);
    }
}
