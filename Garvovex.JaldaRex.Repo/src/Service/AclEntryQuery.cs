/*
 * Builds a LINQ query over ACL entries for one user or that user's groups, narrowed by resource
 * and, optionally, by action.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    class AclEntryQuery : IModelQuery<AclEntry>
    {
        public Guid UserId { get; set; }
        public Guid? ResourceId { get; set; }
        public string Action { get; set; }
        public bool QueryGroups { get; set; }

        public IQueryable<AclEntry> GetQuery(ISession session)
        {
            var query = session.Query<AclEntry>();

            // With QueryGroups set, entries are matched against the ids of the user's groups
            // through a subquery instead of the user's own id, so the user's direct entries are
            // left out.
            if (QueryGroups)
            {
                var groupsId = session.Query<User>().Where(u => u.Id == UserId).SelectMany(u => u.Groups).Select(g => g.Id);
                query = query.Where(e => groupsId.Contains(e.PrincipalId));
            }
            else
            {
                query = query.Where(e => e.PrincipalId == UserId);
            }

            // A null ResourceId does not mean any resource; it matches only entries whose
            // ResourceId is null.
            if (ResourceId != null)
                query = query.Where(e => e.ResourceId == ResourceId);
            else
                query = query.Where(e => e.ResourceId == default(Guid?));

            // A null Action leaves the action unfiltered.
            if (Action != null)
                query = query.Where(e => e.Action == this.Action);

            return query;
        }
    }
}
