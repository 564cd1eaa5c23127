/*
 * Creates EasyNetQ consumer dispatchers and remembers them only through weak references, so
 * dispatchers nobody else holds can still be garbage collected. A disconnect notification is
 * forwarded to every dispatcher still alive, and Dispose disposes the live ones and empties the
 * list. A single lock object guards the list across GetConsumerDispatcher, OnDisconnected and
 * Dispose, which may run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EasyNetQ;
using EasyNetQ.Consumer;

namespace Garvovex.JaldaRex.Common.EasyNetQ
{
    public class CustomConsumerDispatcherFactory : IConsumerDispatcherFactory, IDisposable
    {
        private readonly IEasyNetQLogger _logger;
        private readonly List<WeakReference<IConsumerDispatcher>> _dispatchersWeakRefs; // to avoid holding on these objects if necessary and prevent memory leak.
        private readonly object _dispatcherListLock = new object();

        public CustomConsumerDispatcherFactory(IEasyNetQLogger logger)
        {
            // Throws at construction time if no logger is supplied, rather than failing later
            // inside a dispatcher.
            Preconditions.CheckNotNull(logger, "logger");

            _logger = logger;
            _dispatchersWeakRefs = new List<WeakReference<IConsumerDispatcher>>();
        }

        public void Dispose()
        {
            IConsumerDispatcher dummyDispatcher;
            lock (_dispatcherListLock)
            {                
                // Enumerates a copy because entries are removed from the list inside the loop, and
                // removing from the list being enumerated would throw.
                foreach (var dispatcherWeakRef in _dispatchersWeakRefs.ToList())
                {
                    var success = dispatcherWeakRef.TryGetTarget(out dummyDispatcher);
                    if (success)
                    {
                       dummyDispatcher.Dispose();
                    }
                    // Dead and live references alike are removed, so the list is empty after
                    // Dispose.
                    _dispatchersWeakRefs.Remove(dispatcherWeakRef);
                }
            }
        }

        public IConsumerDispatcher GetConsumerDispatcher()
        {        
            // Every call builds a new dispatcher with its own configuration that uses background
            // threads, leaving every other setting at its default.
            var dispatcher = new ConsumerDispatcher(new ConnectionConfiguration { UseBackgroundThreads = true }, _logger);
            lock (_dispatcherListLock)
            {
                // let's remove in the weakRefs collection all references that are dead.
                // so we avoid keeping growing weakRefs collection
                IConsumerDispatcher dummyDispatcher;
                _dispatchersWeakRefs.RemoveAll(wref => !wref.TryGetTarget(out dummyDispatcher));
                
                _dispatchersWeakRefs.Add(new WeakReference<IConsumerDispatcher>(dispatcher));
            }

            return dispatcher;
        }

        public void OnDisconnected()
        {
            IConsumerDispatcher dispatcher;

            lock (_dispatcherListLock)
            {
                // Iterates a snapshot so that dead references can be pruned from the real list
                // during the same pass.
                foreach (var dispatcherWeakRef in _dispatchersWeakRefs.ToList())
                {
                    var success = dispatcherWeakRef.TryGetTarget(out dispatcher);
                    if (success)
                    {
                        dispatcher.OnDisconnected();
                    }
                    else
                    {
                        _dispatchersWeakRefs.Remove(dispatcherWeakRef);
                    }
                }
            }            
        } 
    }
}
