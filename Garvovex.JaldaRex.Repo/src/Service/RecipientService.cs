/*
 * Updates a recipient by checking its version against the stored row, then replacing the stored
 * recipient's filter collection with the incoming one.
 */
using Castle.Core.Internal;

using NHibernate;

using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class RecipientService : BaseCrudService<Recipient>, IRecipientService
    {
        public RecipientService(ISessionManager sessionManager, QueryUtils queryUtils)
                : base(sessionManager, queryUtils)
        {
        }

        protected override bool OnUpdate(Recipient r)
        {
            var session = GetSession();
            var existingRecipient = session.Get<Recipient>(r.Id);
            // A version mismatch means the caller edited an outdated copy. It is rejected with
            // NHibernate's stale-state exception instead of overwriting newer data.
            if (existingRecipient.Version != r.Version)
            {
                throw new StaleObjectStateException(typeof(Recipient).Name, r.Id);
            }

            existingRecipient.Filters.Clear();
            r.Filters.ForEach(existingRecipient.Filters.Add);
            return true;
        }
    }
}
