/*
 * Turns deletes of ISoftDeletable entities into soft deletes by setting their Deleted flag while
 * still running the delete cascades. Entities without that interface are handed to NHibernate's
 * default delete.
 */
using System.Collections.Generic;
using NHibernate.Engine;
using NHibernate.Event;
using NHibernate.Event.Default;
using NHibernate.Persister.Entity;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Mappings
{
    /// <summary>
    /// Catch all DeleteEvents so that we can support soft-deletion
    /// </summary>
    public class DeleteListener : DefaultDeleteEventListener
    {
        protected override void DeleteEntity(IEventSource session, object entity, EntityEntry entityEntry, bool isCascadeDeleteEnabled, IEntityPersister persister, ISet<object> transientEntities)
        {
            if (entity is ISoftDeletable entityToDelete)
            {
                // The base DeleteEntity is not called on this path, so no row delete is queued and
                // the entity stays in the session carrying the changed flag.
                entityToDelete.Deleted = true;

                // Cascades run before and after in the base order, so associations mapped with
                // delete cascades still get their delete events.
                this.CascadeBeforeDelete(session, persister, entity, entityEntry, transientEntities);
                this.CascadeAfterDelete(session, persister, entity, transientEntities);
            }
            else
            {
                base.DeleteEntity(session, entity, entityEntry, isCascadeDeleteEnabled, persister, transientEntities);
            }

        }
    }
}
