/*
 * Reports mail health by reading the first MailConfig node from the framework config XML and
 * checking that a TCP connection to its Smtp host and Port can be opened; no mail is sent.
 */
using Allevik.FrameWorkCore.EmailEx;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.ComponentModel;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.HealthCheck
{
    /// <summary>
    /// 默认Email健康检查
    /// </summary>
    [Description("默认Email检查")]
    public class EmailHealthCheck : BaseHealthCheck
    {
        /// <summary>
        /// 检查邮件发送是否异常
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<HealthCheckResult> CheckHealthForDeviceAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            var x = AllevikFrameWorkCoreConfig.GetConfigXml();
            var nodes = x.SelectNodes("//MailConfig");
            // With no MailConfig node the check fails at once with a hint naming the config node.
            if (nodes == null || nodes.Count == 0)
            {
                return HealthCheckResult.Unhealthy("发件邮箱未配置，请配置 AllevikFrameworkCore.Config 文件的 MailConfig节点");
            }
            // These attribute reads sit outside the try, so a missing attribute or a non-numeric
            // Port throws out of the method rather than returning Unhealthy.
            MailConfig mailConfig = new MailConfig()
            {
                From = nodes[0].Attributes["From"].Value,
                Port = int.Parse(nodes[0].Attributes["Port"].Value),
                Pwd = nodes[0].Attributes["Pwd"].Value,
                Smtp = nodes[0].Attributes["Smtp"].Value,
                TopErrorTo = nodes[0].Attributes["TopErrorTo"].Value,
            };

            try
            {
                // The client is disposed right after connecting; a completed connect is the only
                // success signal.
                using (var tcpClient = new TcpClient())
                {
                    tcpClient.SendTimeout = 3000;
                    tcpClient.ReceiveTimeout = 3000;
                    await tcpClient.ConnectAsync(mailConfig.Smtp, mailConfig.Port);
                }

                return HealthCheckResult.Healthy("SMTP 地址可以连通");
            }
            catch (System.Exception ex)
            {
                // Any connect error, such as an unknown host or a refused port, becomes Unhealthy
                // with the full message and stack trace.
                return HealthCheckResult.Unhealthy("SMTP 地址访问不通," + ex.FullMessageAndStackTrace());
            }
        }
    }
}
