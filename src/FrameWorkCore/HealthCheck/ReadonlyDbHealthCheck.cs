/*
 * Reports read-only database health from the slave configuration held by MasterSlaveDBManager:
 * Healthy when none is configured or every slave is up, Degraded when any slave of any database is
 * down.
 */
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.Utility;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.HealthCheck
{
    /// <summary>
    /// 只读库检查
    /// </summary>
    [Description("只读数据库检查")]
    public class ReadonlyDbHealthCheck : BaseHealthCheck
    {
        /// <summary>
        /// 检查只读库是否都在线
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<HealthCheckResult> CheckHealthForDeviceAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            await Task.CompletedTask;
            var list = MasterSlaveDBManager.GetDbSlaveConfig();
            if (list == null)
            {
                return HealthCheckResult.Healthy("未配置从库");
            }
            // The projection is lazy and is only serialized on the Degraded path, keeping database
            // name, type, master IP and slaves.
            var temp = list.QtCopy().Select(a => new
            {
                DbName = a.DbName,
                DbType = a.DbType,
                MasterIP = a.MasterIP,
                Slaves = a.Slaves
            });
            // An empty list makes Any false, so it is reported Healthy like a null list.
            if (list.Any(a => a.Slaves.Any(b => !b.IsUP)))
            {
                // The status text is the JSON of that projection passed through SaltEncryptString.
                return HealthCheckResult.Degraded(temp.ToJson().SaltEncryptString());
            }
            return HealthCheckResult.Healthy("从库在线");
        }
    }
}
