/*
 * Paged CRUD over SMTP configurations, plus getting the current one, the default sender address, a
 * configured check, a host check, and a server test whose task yields an Exception.
 */
using System.Threading.Tasks;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ISmtpConfigurationService : ICrudPagedService<SmtpConfiguration>
    {
        SmtpConfiguration Get();
        EmailAddress GetDefaultEmailAddress();
        bool IsSmtpConfigured();
        bool CheckSmtpHost(string address);
        Task<System.Exception> TestSmtpServer(SmtpConfiguration config);
    }
}
