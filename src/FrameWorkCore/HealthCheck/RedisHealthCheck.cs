/*
 * Reports cache health by writing a fixed healthcheck key through the cache returned by
 * CacheManager and reading it back; if either step fails it returns Unhealthy along with the
 * default Redis node's connection configuration.
 */
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.Redis;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.HealthCheck
{
    /// <summary>
    /// Redis健康检查
    /// </summary>
    [Description("Redis检查")]
    public class RedisHealthCheck : BaseHealthCheck
    {
        /// <summary>
        /// Used only on the failure path, to resolve the connection for the default Redis node.
        /// </summary>
        private readonly IRedisConnectionManager _redisConnectionManager;

        public RedisHealthCheck(IRedisConnectionManager redisConnectionManager)
        {
            _redisConnectionManager = redisConnectionManager;
        }

        /// <summary>
        /// 检查Redis是否健康
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<HealthCheckResult> CheckHealthForDeviceAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
            ICache redisHelper = CacheManager.GetCache();
            // isWrite is whatever Add returns; the read below runs even when it is false.
            bool isWrite = redisHelper.Add("healthcheck", "healthcheck");
            var ss = redisHelper.Get<string>("healthcheck");
            // A null or empty read counts as a failed read.
            bool isRead = ss.IsNotNullOrEmpty();
            if (!isWrite || !isRead)
            {
                var node = RedisConfig.GetNode("default");
                var connectMultiplexer = this._redisConnectionManager.GetConnection(node.RedisConnectionString);
                // The connection configuration is passed through SaltEncryptString before it goes
                // into the message.
                return HealthCheckResult.Unhealthy($"Write:{isWrite},Read:{isRead}," + "ConnStr: " + connectMultiplexer.Configuration.SaltEncryptString());
            }
            return HealthCheckResult.Healthy($"Write:{isWrite},Read:{isRead}");
        }
    }
}
