/*
 * Defines mail configuration and message data. MailConfig carries SMTP server settings and a
 * recipient for errors. MailEntity, marked obsolete, combines SMTP settings with message content.
 * MailEntityInfo is an internal message-only type. It can be built from a MailEntity, taking the
 * recipients, title, content, CC and attachments but none of the SMTP settings. Both obsolete
 * UseSsl flags point to SecurityMode instead.
 */
using System.Collections.Generic;
using System.Net.Mail;

namespace Allevik.FrameWorkCore.EmailEx
{
    public class MailConfig
    {
        public string Smtp { get; set; }
        public int Port { get; set; }
        public string From { get; set; }
        public string UserName { get; set; }
        public string Pwd { get; set; }
        public string TopErrorTo { get; set; }

        [System.Obsolete("安全设定请使用SecurityMode属性替代,当前属性的true/false均可使用SecurityMode=AUTO来替代")]
        public bool UseSsl { get; set; }
        /// <summary>
        /// Defaults to "AUTO", which the obsolete note offers as the replacement for either UseSsl
        /// value.
        /// </summary>
        public string SecurityMode { get; set; } = "AUTO";
    }

    internal class MailEntityInfo
    {
        public MailEntityInfo()
        {
            // Starting with an empty list keeps Files non-null for an object built field by field.
            Files = new List<Attachment>();
        }

        public MailEntityInfo(MailEntity mailEntity)
        {
            MailTo = mailEntity.MailTo;
            MailTitle = mailEntity.MailTitle;
            MailContent = mailEntity.MailContent;
            MailCC = mailEntity.MailCC;
            // A null source list becomes a new empty list. A non-null list is assigned by
            // reference, so both objects share the same attachments.
            Files = mailEntity.Files ?? new List<Attachment>();
        }

        public string MailTo { get; set; }
        public string MailTitle { get; set; }
        public string MailContent { get; set; }
        public string MailCC { get; set; }
        public List<Attachment> Files { get; set; }
    }


    [System.Obsolete("MailEntity包含由SMTP相关信息,已启用")]
    public class MailEntity
    {
        public MailEntity()
        {
            // Defaults to port 25 unless the caller sets another.
            MailSmtpPort = 25;
            Files = new List<Attachment>();
        }

        public string MailFrom { get; set; }
        public string UserName { get; set; }
        public string MailPwd { get; set; }
        public string MailSmtp { get; set; }
        public int MailSmtpPort { get; set; }

        [System.Obsolete("安全设定请使用SecurityMode属性替代,当前属性的true/false均可使用SecurityMode=AUTO来替代")]
        public bool UseSsl { get; set; } 
        public string SecurityMode { get; set; } = "AUTO";

        public string MailTo { get; set; }
        public string MailTitle { get; set; }
        public string MailContent { get; set; }
        public string MailCC { get; set; }
        public List<Attachment> Files { get; set; }
    }
}
