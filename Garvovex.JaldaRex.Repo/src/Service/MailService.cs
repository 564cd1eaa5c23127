/*
 * Sends a MimeMessage over SMTP with MailKit. The connection uses SSL on connect, STARTTLS or no
 * encryption according to the configuration, and authenticates only when a username is set. Most
 * failures are logged and returned as an Exception instead of being thrown, and null means
 * success. When outputDebug is true, the protocol exchange is logged to a fixed smtp.log path
 * under common application data. The System.Net.Mail overload converts its message and delegates
 * to the MimeKit overload.
 */
using System.IO;
using MailKit.Net.Smtp;
using MailKit;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using FluentNHibernate.Conventions;
using MimeKit;
using MailKit.Security;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class MailService : IMailService
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(MailService));
        private readonly IStringCipher _stringCipher;
        private readonly bool _outputDebug;

        public MailService(IStringCipher stringCipher, bool outputDebug = false)
        {
            _stringCipher = stringCipher;
            _outputDebug = outputDebug;
        }

        /// <summary>
        /// A null configuration returns an ArgumentException. Enabling both SSL and TLS throws
        /// instead.
        /// </summary>
        public async Task<Exception> SendEmailAsync(MimeMessage mail, SmtpConfiguration smtpConf)
        {
            if (smtpConf == null)
            {
                _log.ErrorFormat("Cannot send email since no configuration has been provided.");
                return new ArgumentException("Cannot send email since no configuration has been provided.");
            }

            if (smtpConf.EnableSsl && smtpConf.EnableTls)
            {
                throw new ArgumentException(
                    "SMTP configuration cannot be set to support both TLS ans SSL. Please check your email server settings.");
            }

            var logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"JaldaRex\Logs\smtp.log");

            var client = _outputDebug
                ? new SmtpClient(new ProtocolLogger(logPath))
                : new SmtpClient(); 
            
            // Nested blocks keep the cleanup order fixed: Disconnect runs before Dispose on every
            // exit path, including the returns inside.
            try
            {
                try
                {
                    try
                    {
                        if (smtpConf.EnableSsl)
                        {
                            client.Connect(smtpConf.Host, smtpConf.Port, SecureSocketOptions.SslOnConnect);
                        }
                        else if (smtpConf.EnableTls)
                        {
                            client.Connect(smtpConf.Host, smtpConf.Port, SecureSocketOptions.StartTls);
                        }
                        else
                        {
                            client.Connect(smtpConf.Host, smtpConf.Port, SecureSocketOptions.None);
                        }
                    }
                    catch (IOException ex)
                    {
                        if (smtpConf.EnableTls && ex.Message == "The handshake failed due to an unexpected packet format." && ex.HResult == -2146232800)
                        {
                            _log.Warn("Error during SMTP SSL handshake. Please check your configuration and try switching to TLS instead");
                        }
                        throw;
                    }
                    catch (NotSupportedException)
                    {
                        if (smtpConf.EnableTls)
                        {
                            _log.Warn("Error during TLS connection. Server does not appear to support TLS.");
                        }
                        throw;
                    }

                    // XOAUTH2 is removed because only a username and password are supplied. If the
                    // server advertised no mechanisms, LOGIN and NTLM are added so that
                    // Authenticate has something to try.
                    client.AuthenticationMechanisms.Remove("XOAUTH2");
                    if (client.AuthenticationMechanisms.IsEmpty())
                    {
                        client.AuthenticationMechanisms.Add("LOGIN");
                        client.AuthenticationMechanisms.Add("NTLM");
                    }

                    if (!string.IsNullOrEmpty(smtpConf.Username))
                    {
                        client.Authenticate(smtpConf.Username, smtpConf.GetPassword(_stringCipher));
                    }

                    // The password is logged only as a boolean that says whether one is present.
                    _log.DebugFormat("Sending mail from {0} to {1} using default sender {2}, host {3}, port {4}, username {5}, using password: {6}, SSL {7}, TLS {8}",
                        mail.From,
                        string.Join(", ", mail.To.Mailboxes.Select(mb => mb.Address)),
                        smtpConf.DefaultSender,
                        smtpConf.Host,
                        smtpConf.Port,
                        smtpConf.Username,
                        !string.IsNullOrEmpty(smtpConf.GetPassword(_stringCipher)),
                        smtpConf.EnableSsl,
                        smtpConf.EnableTls);

                    // Send failures are returned directly, without the error log that connection
                    // and authentication failures get.
                    try
                    {
                        await client.SendAsync(mail);
                        return null;
                    }
                    catch (Exception ex)
                    {
                        return ex;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.GetErrorMessage("Failed to send e-mail message to " + string.Join(", ", mail.To.Mailboxes.Select(ma => ma.Address)), true));
                    return ex;
                }
                finally
                {
                    client?.Disconnect(true);
                }
            }
            finally
            {
                client?.Dispose();
            }
        }

        public async Task<Exception> SendEmailAsync(System.Net.Mail.MailMessage mail, SmtpConfiguration smtpConf)
        {
            // The explicit cast uses MimeKit's conversion from System.Net.Mail.MailMessage.
            var translatedMail = (MimeMessage)mail;
            return await SendEmailAsync(translatedMail, smtpConf);
        }
    }
}
