/*
 * Shared helpers for the engine tests that talk to a local RabbitMQ broker. They supply fixed
 * connection options, command-line arguments for EngineService, a bus built with Common's EasyNetQ
 * conventions, queue purging, and a filtered take from a BlockingCollection that subscribers fill.
 * CreateBus, Purge, BrokerOptions and EngineArgs each repeat the same host and user, so a change
 * to one needs the same change in the others.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using EasyNetQ;
using EasyNetQ.Consumer;
using Garvovex.JaldaRex.Common.EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using RabbitMQ.Client;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// The local broker with the user the programs default to (README: RabbitMQ), seen from the
    /// scheduler's and web engine's side.
    /// </summary>
    internal class BrokerOptions : IRabbitOptions
    {
        public string RabbitHost => "localhost";
        /// <summary>
        /// Only the virtual host can be changed; host and credentials are fixed.
        /// </summary>
        public string RabbitVirtualHost { get; set; } = "/";
        public string RabbitUsername => "remote";
        public string RabbitPassword => "remote";
    }

    internal static class Broker
    {
        public static readonly BrokerOptions Options = new BrokerOptions();

        /// <summary>
        /// Passed to EngineService.Start, so the engine under test logs in as the same user as the
        /// test bus.
        /// </summary>
        public static readonly string[] EngineArgs = { "--rabbitmq-username", "remote", "--rabbitmq-password", "remote" };

        /// <summary>The bus as the programs build it, with Common's conventions and serializer.</summary>
        public static IBus CreateBus()
        {
            // The registrations replace EasyNetQ's defaults with Common's naming conventions,
            // serializer and consumer factories, so queue names and message bodies match what the
            // engine and scheduler use; the internal consumer factory is given a new default
            // ConnectionConfiguration.
            var bus = RabbitHutch.CreateBus("host=localhost;virtualHost=/;username=remote;password=remote;prefetchcount=1;timeout=10", serviceRegister => serviceRegister
                .Register<IConventions>(provider => new CustomEasyNetQNamingConventions(provider.Resolve<ITypeNameSerializer>()))
                .Register<ISerializer>(provider => new EasyNetqTreeJsonSerializer(provider.Resolve<ITypeNameSerializer>()))
                .Register<IConsumerDispatcherFactory>(provider => new CustomConsumerDispatcherFactory(provider.Resolve<IEasyNetQLogger>()))
                .Register<IInternalConsumerFactory>(provider => new CustomInternalConsumerFactory(
                    provider.Resolve<IHandlerRunner>(), provider.Resolve<IEasyNetQLogger>(), provider.Resolve<IConventions>(),
                    new ConnectionConfiguration(), provider.Resolve<IConsumerDispatcherFactory>(), provider.Resolve<IEventBus>())));
            // Waits at most 50 × 100 ms = 5 s for the connection, then returns the bus even if it
            // is still disconnected, so a missing broker shows up in later calls.
            for (var i = 0; i < 50 && !bus.IsConnected; i++)
                Thread.Sleep(100);
            return bus;
        }

        /// <summary>Empties a queue left over from an earlier run, if it exists.</summary>
        public static void Purge(string queue)
        {
            var factory = new ConnectionFactory { HostName = "localhost", UserName = "remote", Password = "remote" };
            using (var connection = factory.CreateConnection())
            using (var channel = connection.CreateModel())
            {
                // Purging a queue that does not exist raises OperationInterruptedException, which
                // is swallowed so that a first run on a fresh broker goes on.
                try { channel.QueuePurge(queue); }
                catch (RabbitMQ.Client.Exceptions.OperationInterruptedException) { }
            }
        }

        /// <summary>
        /// Removes items until one matches, discarding the others for good; each wait is the time
        /// left, e.g. with 5000 ms and 3 s spent on non-matching items, the next TryTake waits up
        /// to 2 s. Math.Max keeps the wait at zero once past the deadline, and with a zero wait
        /// TryTake returns at once, still taking an item if one is there.
        /// </summary>
        public static T Take<T>(BlockingCollection<T> received, Func<T, bool> match, int timeoutMs = 20000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            T item;
            while (received.TryTake(out item, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (match(item))
                    return item;
            }
            // Callers such as RunningEngine catch this exception to publish again.
            throw new TimeoutException("No matching message arrived");
        }
    }
}
