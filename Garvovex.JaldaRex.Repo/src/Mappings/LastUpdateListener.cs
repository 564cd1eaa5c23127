/*
 * Stamps the current UTC time into LastUpdate whenever an IHasLastUpdate entity is about to be
 * inserted or updated. Both the event's state array and the entity object get the same value, so
 * the row written and the object in memory agree. Each handler returns false, so no operation is
 * ever vetoed. The async handlers only wrap the sync ones.
 */
using System;
using NHibernate.Event;
using NHibernate.Persister.Entity;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Mappings
{
    public class LastUpdateListener : IPreUpdateEventListener, IPreInsertEventListener
    {
        public bool OnPreInsert(PreInsertEvent @event)
        {
            if (!(@event.Entity is IHasLastUpdate h))
            {
                // Returning false lets the insert go ahead; true would veto it.
                return false;
            }

            var now = DateTime.UtcNow;
            // The state array is what NHibernate writes, and it has already been taken from the
            // entity, so setting only the property would not reach the row.
            Set(@event.Persister, @event.State, "LastUpdate", now);
            h.LastUpdate = now;
            return false;
        }
        public bool OnPreUpdate(PreUpdateEvent @event)
        {
            if (!(@event.Entity is IHasLastUpdate h))
            {
                return false;
            }

            var now = DateTime.UtcNow;
            Set(@event.Persister, @event.State, "LastUpdate", now);
            h.LastUpdate = now;
            return false;

        }

        public System.Threading.Tasks.Task<bool> OnPreInsertAsync(PreInsertEvent @event, System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(OnPreInsert(@event));
        }

        public System.Threading.Tasks.Task<bool> OnPreUpdateAsync(PreUpdateEvent @event, System.Threading.CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(OnPreUpdate(@event));
        }

        private void Set(IEntityPersister persister, object[] state, string propertyName, object value)
        {
            // The value is placed at the property's position in PropertyNames, since the state
            // array follows that order.
            var index = Array.IndexOf(persister.PropertyNames, propertyName);
            if (index == -1)
            {
                // If the persister maps no LastUpdate property, the state stays untouched, but the
                // entity's property is still set by the caller.
                return;
            }
            state[index] = value;
        }
    }
}
