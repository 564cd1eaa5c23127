/*
 * Stores and removes access-control entries, each keyed by a principal, an optional resource and
 * an action and carrying a string value, through the session obtained from the base service.
 * Create always saves a new row, while CreateOrUpdate first looks for a row with the same key and
 * rewrites its value. The overloads without a resource id work on rows whose ResourceId is null.
 * Each delete queries the matching rows and deletes them one at a time in the same session.
 */
using System;
using System.Linq;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AclService : BaseService, IAclService
    {
        public AclService(ISessionManager sessionManager) : base(sessionManager) { }

        public Guid Create(Guid principalId, Guid resourceId, string action, string value)
        {
            var session = GetSession();

            var entry = new AclEntry { PrincipalId = principalId, ResourceId = resourceId, Action = action, Value = value };
            session.Save(entry);
            // The id is read from the entity after Save, so the caller gets the identifier the
            // session assigned.
            return entry.Id;
        }

         /// <summary>
         /// An existing entry for the same principal, resource and action gets the new value;
         /// otherwise a new entry is saved.
         /// </summary>
         public Guid CreateOrUpdate(Guid principalId, Guid resourceId, string action, string value)
        {
            var session = GetSession();

            // If several rows share this key, only the first one returned is updated and the rest
            // keep their old values.
            var entry = session.Query<AclEntry>().FirstOrDefault(a => a.PrincipalId == principalId && a.ResourceId == resourceId && a.Action == action)
                ?? new AclEntry { PrincipalId = principalId, ResourceId = resourceId, Action = action, Value = value };
            // Needed for a row that was found; for a newly built entry it only repeats the value
            // already set.
            entry.Value = value;
            // SaveOrUpdate covers both branches: it inserts the new entry or updates the loaded
            // one.
            session.SaveOrUpdate(entry);
            return entry.Id;
        }

        public Guid Create(Guid principalId, string action, string value)
        {
            var session = GetSession();

            var entry = new AclEntry { PrincipalId = principalId, ResourceId = null, Action = action, Value = value };
            session.Save(entry);
            return entry.Id;
        }

        public Guid CreateOrUpdate(Guid principalId, string action, string value)
        {
            var session = GetSession();

            // Comparing with null here matches only resource-less rows, so a row for the same
            // principal and action on a specific resource is never picked.
            var entry = session.Query<AclEntry>().FirstOrDefault(a => a.PrincipalId == principalId && a.ResourceId == null && a.Action == action)
                ?? new AclEntry { PrincipalId = principalId, ResourceId = null, Action = action, Value = value };
            entry.Value = value;
            session.SaveOrUpdate(entry);
            return entry.Id;
        }

        public void Delete(Guid principalId, Guid resourceId, string action)
        {
            var session = GetSession();

            var e = session.Query<AclEntry>().Where(a => a.PrincipalId == principalId && a.ResourceId == resourceId && a.Action == action);
            foreach (var entry in e)
            {
                session.Delete(entry);
            }
        }

        public void Delete(Guid principalId, string action)
        {
            var session = GetSession();

            // There is no ResourceId filter, so this removes rows with this principal and action
            // for every resource, as well as the resource-less one.
            var e = session.Query<AclEntry>().Where(a => a.PrincipalId == principalId && a.Action == action);
            foreach (var entry in e)
            {
                session.Delete(entry);
            }
        }

        public void DeleteAllByPrincipal(Guid principalId)
        {
            var session = GetSession();

            var e = session.Query<AclEntry>().Where(a => a.PrincipalId == principalId);
            foreach (var entry in e)
            {
                session.Delete(entry);
            }
        }

        public void DeleteAllByResource(Guid resourceId)
        {
            var session = GetSession();

            var e = session.Query<AclEntry>().Where(a => a.ResourceId == resourceId);
            foreach(var entry in e)
            {
                session.Delete(entry);
            }
        }
        
        public void DeleteAllByPrincipalAndResource(Guid principalId, Guid resourceId)
        {
            var session = GetSession();

            // Removes every action for the pair, whatever its value.
            var e = session.Query<AclEntry>().Where(a => a.PrincipalId == principalId && a.ResourceId == resourceId);
            foreach (var entry in e)
            {
                session.Delete(entry);
            }
        }
    }
}
