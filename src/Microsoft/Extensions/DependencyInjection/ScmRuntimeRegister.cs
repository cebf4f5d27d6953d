/*
 * Adds the IScmHostConfiguration backed by the Allevik config file as a singleton during service
 * registration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib.ScmRuntimes;
using Allevik.Framework.Core.StandardLib.ScmRuntimes.ScmHostConfigurations;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public class ScmRuntimeRegister : IAllevikCoreServiceRegister
    {
        /// <summary>
        /// 服务注册优先级，值越小表示优先级越高
        /// </summary>
        public int Order => Int32.MaxValue;//最低优先级

        /// <summary>
        /// Order Int32.MaxValue makes this register run last. TryAddSingleton adds only when no
        /// IScmHostConfiguration exists yet, so an implementation added by an earlier register
        /// wins.
        /// </summary>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            //配置Runtime Config的配置来源于Allevik配置文件
            services.TryAddSingleton<IScmHostConfiguration, ScmHostConfigurationForAllevikConfig>();
        }
    }
}
