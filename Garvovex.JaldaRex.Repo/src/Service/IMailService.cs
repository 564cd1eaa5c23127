/*
 * Sends either a System.Net.Mail message or a MimeKit message through a given SMTP configuration,
 * and each overload's task yields an Exception-typed result.
 */
using System.Net.Mail;
using System.Threading.Tasks;
using MimeKit;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IMailService
    {
        Task<System.Exception> SendEmailAsync(MailMessage mail, SmtpConfiguration smtpConf);
        Task<System.Exception> SendEmailAsync(MimeMessage mail, SmtpConfiguration smtpConf);
    }
}
