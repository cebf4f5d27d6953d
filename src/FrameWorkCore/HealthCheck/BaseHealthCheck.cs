/*
 * Adapts IHealthCheck for subclasses: the health-check system calls CheckHealthAsync, which passes
 * the context and cancellation token unchanged to the abstract CheckHealthForDeviceAsync, so a
 * subclass implements only that method.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.HealthCheck
{
    /// <summary>
    /// 健康检查基类：子类实现 CheckHealthForDeviceAsync
    /// </summary>
    public abstract class BaseHealthCheck : IHealthCheck
    {
        public abstract Task<HealthCheckResult> CheckHealthForDeviceAsync(HealthCheckContext context, CancellationToken cancellationToken = default);

        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            return CheckHealthForDeviceAsync(context, cancellationToken);
        }
    }
}
