/*
 * Shared broker access for the messaging tests. BrokerOptions fixes the local host, virtual host
 * and user. CreateBus builds an EasyNetQ bus on those options with Common's naming conventions,
 * serializer, consumer dispatcher and internal consumer factory. It then waits a short while for
 * the connection. Take pulls one item, with a timeout, from a collection that consumer callbacks
 * fill.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using EasyNetQ;
using EasyNetQ.Consumer;
using Garvovex.JaldaRex.Common.EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;

namespace Garvovex.JaldaRex.Common.Tests
{
    /// <summary>
    /// The local broker with the user the programs default to (README: RabbitMQ).
    /// </summary>
    internal class BrokerOptions : IRabbitOptions
    {
        public string RabbitHost => "localhost";
        public string RabbitVirtualHost { get; set; } = "/";
        public string RabbitUsername => "remote";
        public string RabbitPassword => "remote";
    }

    internal static class Broker
    {
        public static readonly BrokerOptions Options = new BrokerOptions();

        /// <summary>
        /// The bus as the Engine, Scheduler and WebEngine build it, with Common's conventions,
        /// serializer and consumer factories.
        /// </summary>
        public static IBus CreateBus()
        {
            // prefetchcount=1 lets each consumer hold one unacknowledged message at a time, so
            // deliveries follow queue order.
            var connectionString = $"host={Options.RabbitHost};virtualHost={Options.RabbitVirtualHost};username={Options.RabbitUsername};password={Options.RabbitPassword};prefetchcount=1;timeout=10";
            // Common's conventions, serializer and consumer factories replace the defaults; the
            // internal consumer factory is built from the bus's own resolved services and a new
            // ConnectionConfiguration.
            var bus = RabbitHutch.CreateBus(connectionString, serviceRegister => serviceRegister
                .Register<IConventions>(provider => new CustomEasyNetQNamingConventions(provider.Resolve<ITypeNameSerializer>()))
                .Register<ISerializer>(provider => new EasyNetqTreeJsonSerializer(provider.Resolve<ITypeNameSerializer>()))
                .Register<IConsumerDispatcherFactory>(provider => new CustomConsumerDispatcherFactory(provider.Resolve<IEasyNetQLogger>()))
                .Register<IInternalConsumerFactory>(provider => new CustomInternalConsumerFactory(
                    provider.Resolve<IHandlerRunner>(), provider.Resolve<IEasyNetQLogger>(), provider.Resolve<IConventions>(),
                    new ConnectionConfiguration(), provider.Resolve<IConsumerDispatcherFactory>(), provider.Resolve<IEventBus>())));
            // At most 50 waits of 100 ms, about five seconds; the bus is returned even if it is
            // still not connected.
            for (var i = 0; i < 50 && !bus.IsConnected; i++)
            {
                Thread.Sleep(100);
            }
            return bus;
        }

        public static T Take<T>(BlockingCollection<T> received, int timeoutMs = 5000)
        {
            T item;
            // Blocks for up to timeoutMs, 5000 ms by default, for the next item.
            if (!received.TryTake(out item, timeoutMs))
            {
                // A missing message fails the test with an exception instead of returning
                // default(T).
                throw new TimeoutException("No message arrived");
            }
            return item;
        }
    }
}
