/*
 * Exposes the base CRUD operations for SmtpDestination entities unchanged, wired to the session
 * manager and query utilities.
 */
using Garvovex.JaldaRex.Repo.Model;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class SmtpDestinationService : BaseCrudService<SmtpDestination>, ISmtpDestinationService
    {
        public SmtpDestinationService(ISessionManager sessionManager, QueryUtils queryUtils) : base(sessionManager, queryUtils)
        {
        }
    }
}
