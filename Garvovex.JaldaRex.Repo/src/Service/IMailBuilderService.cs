/*
 * Assembles a MimeKit MimeMessage from a bucket of mail fragments and an SMTP configuration.
 */
using MimeKit;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IMailBuilderService
    {
        MimeMessage BuildEmailMessage(MailFragmentsBucket bucket, SmtpConfiguration smtpConf);
    }
}
