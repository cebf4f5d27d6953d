using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.EmailEx;

namespace Allevik.Framework.Emails
{
    /// <summary>
    /// Sends through the SMTP server of the config's MailConfig node, read on each send.
    /// SecurityMode NONE or AUTO sends without TLS; any other value requires STARTTLS.
    /// </summary>
    public class DefaultEmailSender : IEmailSender
    {
        public async Task SendSystemMailAsync(string subject, string body, string to)
        {
            MailConfig config = AllevikFrameWorkCoreConfig.GetMailConfig();
            using (var message = new MailMessage { From = new MailAddress(config.From), Subject = subject, Body = body, IsBodyHtml = true })
            using (var client = new SmtpClient(config.Smtp, config.Port))
            {
                foreach (string address in (to ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    message.To.Add(address.Trim());
                }
                string mode = (config.SecurityMode ?? "AUTO").ToUpper();
                client.EnableSsl = mode != "NONE" && mode != "AUTO";
                if (!string.IsNullOrEmpty(config.UserName))
                {
                    client.Credentials = new NetworkCredential(config.UserName, config.Pwd);
                }
                await client.SendMailAsync(message);
            }
        }
    }
}
