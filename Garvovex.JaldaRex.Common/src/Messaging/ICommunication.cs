/*
 * Factory for messaging objects: queues by name, consumers bound to a queue, and producers that
 * either bind to queues later or are created for a single queue. An init callback configures each
 * consumer or producer, and it is optional only for single-queue producers.
 */
using System;

namespace Garvovex.JaldaRex.Common.Messaging
{
    public interface ICommunication
    {
        IQueue GetQueue(string name);

        TConsumer GetConsumer<TConsumer>(IQueue queue, Action<TConsumer> initializeConsumer) where TConsumer : class, IConsumer;

        TProducer GetProducer<TProducer>(Action<TProducer> initializeProducer) where TProducer : class, IMultipleQueueProducer;

        TProducer GetProducer<TProducer>(IQueue queue, Action<TProducer> initializeProducer = null) where TProducer : class, ISingleQueueProducer;
    }
}
