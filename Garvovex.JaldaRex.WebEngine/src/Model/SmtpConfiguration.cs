/*
 * Settings for one SMTP server: host, port, credentials, TLS and SSL flags, a default sender and
 * an address for test mail.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class SmtpConfiguration
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Host { get; set; }
        /// <summary>
        /// Port is a plain int with no range check here, so 0 or negative values are accepted.
        /// </summary>
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool ChangePassword { get; set; }
        public bool EnableTls { get; set; }
        public bool EnableSsl { get; set; }
        public virtual EmailAddress DefaultSender { get; set; }
        public virtual string TestEmailTo { get; set; }
    }
}
