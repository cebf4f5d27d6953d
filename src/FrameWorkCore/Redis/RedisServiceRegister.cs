/*
 * Registers cache, Redis and resource services as singletons through TryAdd, so a service type
 * already in the collection keeps its earlier registration and its line here does nothing.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Allevik.Framework;
using Allevik.Framework.Core.StandardLib.Resource;
using Allevik.Framework.Redis;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// 缓存与 Redis 服务的默认注册（最低优先级，TryAdd：宿主或其它注册器可先行替换）
    /// </summary>
    public class RedisServiceRegister : IAllevikCoreServiceRegister
    {
        public int Order => Int32.MaxValue;

        public void ConfigureServices(IServiceCollection services, IConfiguration configuration, IHostEnvironment hostEnvironment)
        {
            // This container singleton is a different instance from the manager RedisProxy creates
            // for itself.
            services.TryAddSingleton<IRedisConnectionManager, RedisConnectionManager>();
            services.TryAddSingleton<IRedisClient, RedisClient>();
            // The factory runs on first resolution; the cache it returns then serves as the
            // singleton.
            services.TryAddSingleton<ICache>(sp => CacheManager.GetCache());
            services.TryAddSingleton<TenantLevelSessionExpireValueRedisCacheService>();
            services.TryAddSingleton<ResourceVersions>();
            services.TryAddSingleton<IResourceBase, DefaultResourceBase>();
        }
    }
}
