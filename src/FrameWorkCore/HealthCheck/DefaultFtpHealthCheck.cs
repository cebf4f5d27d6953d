/*
 * Reports FTP health by uploading a small in-memory text file with the default FTP configuration,
 * mapping success to Healthy and any exception to Unhealthy.
 */
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.Utility;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.HealthCheck
{
    /// <summary>
    /// 默认FTP健康检查
    /// </summary>
    [Description("默认Ftp检查")]
    public class DefaultFtpHealthCheck : BaseHealthCheck
    {
        /// <summary>
        /// 检查Ftp是否健康
        /// </summary>
        /// <param name="context"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override async Task<HealthCheckResult> CheckHealthForDeviceAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            // Awaiting a completed task only satisfies the async signature; the upload below runs
            // synchronously.
            await Task.CompletedTask;
            FtpInfo ftpInfo = FtpInfo.GetDefault();
            try
            {
                //上传路径
                string filePath = "healthcheck.txt";
                // The file content is the word healthCheck encoded with Encoding.Default, and the
                // remote name is healthcheck.txt.
                MemoryStream fileStream = new MemoryStream(Encoding.Default.GetBytes("healthCheck"));
                AllevikFtp.StaticUpload(ftpInfo, fileStream, filePath, AllevikFtp.TempFilePath, true);
                return HealthCheckResult.Healthy("文件上传成功");
            }
            catch (System.Exception ex)
            {
                // The failure text carries the exception message and stack trace plus the FTP
                // settings serialized to JSON and passed through SaltEncryptString.
                return HealthCheckResult.Unhealthy("上传失败" + ex.FullMessageAndStackTrace() + ",FtpConfig:" + ftpInfo.ToJson().SaltEncryptString());
            }
        }
    }
}
