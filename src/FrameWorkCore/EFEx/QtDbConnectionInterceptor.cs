/*
 * Hooks EF Core's connection-failure events and writes an error to both the bootstrap logger and
 * LogEx before handing over to the base interceptor. The connection string is passed through
 * SaltEncryptString before it goes into the message, and the sync and async overrides build the
 * same text, so either path logs the same way.
 */
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Allevik.FrameWorkCore.Encrypt;
using Allevik.FrameWorkCore.Log;
using Microsoft.Extensions.Logging;
using static Allevik.Framework.AllevikContexts;

namespace Allevik.FrameWorkCore.EFEx
{
    public class QtDbConnectionInterceptor : DbConnectionInterceptor
    {
        public override void ConnectionFailed(DbConnection connection, ConnectionErrorEventData eventData)
        {
            string logContext = $"连接异常,加密后的连接字符串为{SaltEncrypt.SaltEncryptString(connection.ConnectionString)}";
            Context.BootstrapLogger.LogError(logContext);
            LogEx.LogError(logContext);
            // Calling base after logging keeps EF Core's default failure handling.
            base.ConnectionFailed(connection, eventData);
        }

        public override Task ConnectionFailedAsync(DbConnection connection, ConnectionErrorEventData eventData, CancellationToken cancellationToken = default)
        {
            string logContext = $"连接异常,加密后的连接字符串为{SaltEncrypt.SaltEncryptString(connection.ConnectionString)}";
            Context.BootstrapLogger.LogError(logContext);
            LogEx.LogError(logContext);
            return base.ConnectionFailedAsync(connection, eventData, cancellationToken);
        }
    }
}
