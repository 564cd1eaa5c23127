/*
 * Reads ACL values by building an AclEntryQuery on the session from BaseService.GetSession, under
 * a read-only Transaction attribute on each method.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using Garvovex.JaldaRex.Repo.Security;
using Garvovex.JaldaRex.Repo.Transactions;

using Garvovex.JaldaRex.Repo.Model;
using System;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AclLoader : BaseService, IAclLoader
    {
        public AclLoader(ISessionManager sessionManager)
            : base(sessionManager)
        {
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public string GetSingleActionValueByUser(Guid userId, Guid? resourceId, string action)
        {
            var session = GetSession();

            var query = new AclEntryQuery() {UserId = userId, ResourceId = resourceId, Action = action};

            return query.GetQuery(session).Select(e=> e.Value).FirstOrDefault();
        }

        [Transaction(propagation = TransactionPropagation.Required, readOnly = true)]
        public IList<string> GetGroupsActionValuesByUser(Guid userId, Guid? resourceId, string action)
        {
            var session = GetSession();

            var query = new AclEntryQuery() { UserId = userId, ResourceId = resourceId, Action = action, QueryGroups = true };

            return query.GetQuery(session).Select(e => e.Value).ToList();
        }     
    }
}
