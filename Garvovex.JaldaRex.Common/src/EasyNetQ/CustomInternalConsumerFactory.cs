/*
 * Creates EasyNetQ internal consumers, each with a dispatcher taken from the dispatcher factory,
 * and passes connection loss on to that factory. The constructor subscribes to the bus's
 * disconnection event. Dispose ends that subscription and disposes the factory when it implements
 * IDisposable.
 */
using System;
using EasyNetQ;
using EasyNetQ.Consumer;

namespace Garvovex.JaldaRex.Common.EasyNetQ
{
    /// <summary>
    /// Gives every consumer a dispatcher of its own from the dispatcher factory, so a slow handler
    /// holds up only its own queue; the consumer disposes its dispatcher when it stops.
    /// </summary>
    public class CustomInternalConsumerFactory : IInternalConsumerFactory
    {
        private readonly IHandlerRunner _handlerRunner;
        private readonly IEasyNetQLogger _logger;
        private readonly IConventions _conventions;
        private readonly IConsumerDispatcherFactory _consumerDispatcherFactory;
        /// <summary>
        /// Kept so Dispose can stop disconnection events from reaching the factory.
        /// </summary>
        private readonly IDisposable _disconnectedSubscription;

        public CustomInternalConsumerFactory(
            IHandlerRunner handlerRunner,
            IEasyNetQLogger logger,
            IConventions conventions,
            ConnectionConfiguration connectionConfiguration,
            IConsumerDispatcherFactory consumerDispatcherFactory,
            IEventBus eventBus)
        {
            _handlerRunner = handlerRunner;
            _logger = logger;
            _conventions = conventions;
            _consumerDispatcherFactory = consumerDispatcherFactory;
            // The event's contents are ignored; every disconnection goes to the dispatcher factory
            // through OnDisconnected.
            _disconnectedSubscription = eventBus.Subscribe<ConnectionDisconnectedEvent>(e => OnDisconnected());
        }

        public IInternalConsumer CreateConsumer()
        {
            var dispatcher = _consumerDispatcherFactory.GetConsumerDispatcher();
            return new InternalConsumer(_handlerRunner, _logger, dispatcher, _conventions, true);
        }

        public void OnDisconnected()
        {
            _consumerDispatcherFactory.OnDisconnected();
        }

        public void Dispose()
        {
            // The subscription is released first, so no disconnection reaches the factory once it
            // is disposed.
            _disconnectedSubscription.Dispose();
            (_consumerDispatcherFactory as IDisposable)?.Dispose();
        }
    }
}
