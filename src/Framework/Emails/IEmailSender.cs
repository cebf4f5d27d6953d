using System.Threading.Tasks;

namespace Allevik.Framework.Emails
{
    /// <summary>
    /// 系统邮件发送
    /// </summary>
    public interface IEmailSender
    {
        /// <summary>
        /// Sends an HTML mail from the configured sender to the given addresses (',' or ';' separated).
        /// </summary>
        Task SendSystemMailAsync(string subject, string body, string to);
    }
}
