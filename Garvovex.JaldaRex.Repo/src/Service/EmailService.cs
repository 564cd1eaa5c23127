/*
 * Finds stored EmailAddress records with a case-insensitive comparison, or makes a new unsaved
 * one. The service's base type is Filter, but all queries here go straight to EmailAddress through
 * the shared session.
 */
using System;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class EmailService : BaseCrudService<Filter>, IEmailService
    {
        public EmailService(ISessionManager sessionManager, QueryUtils queryUtils)
            : base(sessionManager, queryUtils)
        {
        }

        public EmailAddress FindByEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }

            var session = GetSession();

            // SingleOrDefault returns null when nothing matches and throws when more than one row
            // matches.
            return session.QueryOver<EmailAddress>()
                .WhereRestrictionOn(x => x.Email).IsInsensitiveLike(email)
                .SingleOrDefault();
        }

        public EmailAddress FindByEmailOrNew(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                return null;
            }

            var emailAddress = FindByEmail(email);
            // A new address is only created in memory and lowercased; nothing is saved here.
            return emailAddress ?? new EmailAddress { Email = email.ToLowerInvariant() };
        }

        public EmailAddress FindByEmailOrException(string email)
        {
            var emailAddress = FindByEmail(email);
            // Unlike FindByEmailOrNew, there is no empty check here, so a null or empty email
            // throws because nothing is found.
            if (emailAddress == null)
            {
                throw new InvalidOperationException("Email address not found.");
            }

            return emailAddress;
        }
    }
}
