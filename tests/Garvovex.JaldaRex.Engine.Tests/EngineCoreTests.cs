/*
 * Checks how EngineCore moves between Disconnected and Online when it is fed topic maps and
 * network errors. One Counting object stands in for the consumer, composition, startable,
 * disposable and messaging parts and counts each call, while TestEngine turns the listener, status
 * and heartbeat hooks into counters. xUnit builds a new class instance for each test, so each test
 * gets fresh counters and a real bus from Broker.CreateBus, which Dispose closes. Maps keyed by
 * host name go straight into OnEngineTopicMappingCore, and the tests then read GetStatus and the
 * counters.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Autofac;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.JaldaRex.Engine.Messaging;
using Garvovex.Printing;
using Xunit;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// The engine's state machine (Starting, Disconnected, Online) as EngineCore drives it from the
    /// scheduler's topic maps and from network errors.
    /// </summary>
    public class EngineCoreTests : IDisposable
    {
        /// <summary>
        /// One object serves as every part, so a single set of counters shows what the engine
        /// started and stopped; explicit interface members keep IEngineConsumer.Start and
        /// IStartable.Start apart.
        /// </summary>
        private class Counting : IEngineConsumer, ICompositionService, IStartable, IDisposable, IEngineMessagingService
        {
            public Guid StartedFor;
            public int ConsumerStarts, ConsumerStops, CompositionStarts, CompositionDisposes, Connects;
            /// <summary>
            /// Every allocation map is accepted.
            /// </summary>
            bool IEngineConsumer.OnAllocationMapReceived(EngineAllocationMapMessage message) => true;
            void IEngineConsumer.Start(Guid engineId) { StartedFor = engineId; ConsumerStarts++; }
            void IEngineConsumer.Stop() => ConsumerStops++;
            Task ICompositionService.Compose(IReportProductionRequest reportRequest) => Task.FromResult(0);
            void IStartable.Start() => CompositionStarts++;
            void IDisposable.Dispose() => CompositionDisposes++;
            void IEngineMessagingService.Connect() => Connects++;
            void IEngineMessagingService.Disconnect() { }
        }

        private class TestEngine : EngineCore
        {
            public int ListenerInits, StatusUpdates, HeartbeatStarts, HeartbeatStops;

            /// <summary>
            /// Composition falls back to the Counting object; passing another lets a test offer one
            /// that is neither IStartable nor IDisposable.
            /// </summary>
            public TestEngine(IBus bus, Counting parts, Options options, ICompositionService composition = null)
                : base(bus, parts, composition ?? parts, parts, options)
            {
            }

            public Guid Id => EngineId;
            /// <summary>
            /// Gives the tests access to the protected SignalNetworkError.
            /// </summary>
            public void NetworkError() => SignalNetworkError();
            protected override void InitializeListeners(IBus bus) => ListenerInits++;
            protected override void SendStatusUpdate() => StatusUpdates++;
            protected override void StartHeartbeat() => HeartbeatStarts++;
            protected override void StopHeartbeat() => HeartbeatStops++;
        }

        private readonly IBus _bus = Broker.CreateBus();
        private readonly Counting _parts = new Counting();
        /// <summary>
        /// RabbitHost is set here; the test that leaves it unset shows that Connect is skipped.
        /// </summary>
        private readonly Options _options = new Options { RabbitHost = "localhost" };

        public void Dispose() => _bus.Dispose();

        private static EngineTopicMappingMessage Map(string host, Guid engineId)
        {
            var map = new EngineTopicMappingMessage();
            map.EngineConfigurations[host] = new EngineConfiguration { Engine = new EngineConfiguration.EngineConfig { EngineId = engineId } };
            return map;
        }

        /// <summary>
        /// Lower-cased, as RunningEngine also lower-cases the host name it puts in its map.
        /// </summary>
        private static string Host => Dns.GetHostName().ToLowerInvariant();

        [Fact]
        public void Goes_online_only_for_its_own_host_and_drops_back_when_given_another_id()
        {
            var engine = new TestEngine(_bus, _parts, _options);
            // Building the engine already starts listeners once and sends one status update while
            // it is Disconnected.
            Assert.Equal(EngineServiceStatus.Disconnected, engine.GetStatus().ServiceStatus);
            Assert.Equal(1, engine.ListenerInits);
            Assert.Equal(1, engine.StatusUpdates);

            // A map naming only another host leaves the engine Disconnected and starts nothing.
            engine.OnEngineTopicMappingCore(Map("some-other-host", Guid.NewGuid()));
            Assert.Equal(EngineServiceStatus.Disconnected, engine.GetStatus().ServiceStatus);
            Assert.Equal(0, _parts.ConsumerStarts);

            var engineId = Guid.NewGuid();
            engine.OnEngineTopicMappingCore(Map(Host, engineId));
            Assert.Equal(EngineServiceStatus.Online, engine.GetStatus().ServiceStatus);
            Assert.Equal(engineId, engine.Id);
            Assert.Equal(engineId, _parts.StartedFor);
            // Going online starts the consumer, composition, messaging connection and heartbeat
            // once each; the second status update is the one sent on going online.
            Assert.Equal(new[] { 1, 1, 1, 1, 2 }, new[] { _parts.ConsumerStarts, _parts.CompositionStarts, _parts.Connects, engine.HeartbeatStarts, engine.StatusUpdates });

            // The same mapping again changes nothing.
            engine.OnEngineTopicMappingCore(Map(Host, engineId));
            Assert.Equal(1, _parts.ConsumerStarts);

            // Another id for this host disables it: it stops, listens again and tells nobody.
            engine.OnEngineTopicMappingCore(Map(Host, Guid.NewGuid()));
            Assert.Equal(EngineServiceStatus.Disconnected, engine.GetStatus().ServiceStatus);
            // Each part is stopped once and the listeners start a second time, but the status
            // count stays at 2.
            Assert.Equal(new[] { 1, 1, 1, 2, 2 }, new[] { _parts.ConsumerStops, _parts.CompositionDisposes, engine.HeartbeatStops, engine.ListenerInits, engine.StatusUpdates });
        }

        [Fact]
        public void A_network_error_takes_an_online_engine_offline_and_a_later_map_brings_it_back()
        {
            var engine = new TestEngine(_bus, _parts, _options);
            var engineId = Guid.NewGuid();
            engine.OnEngineTopicMappingCore(Map(Host, engineId));

            // A network error stops the consumer and leaves the engine Disconnected.
            engine.NetworkError();
            Assert.Equal(EngineServiceStatus.Disconnected, engine.GetStatus().ServiceStatus);
            Assert.Equal(1, _parts.ConsumerStops);

            // The same engine id brings the engine back online with a second consumer start; in
            // the first test the same map was ignored because the engine was already online.
            engine.OnEngineTopicMappingCore(Map(Host, engineId));
            Assert.Equal(EngineServiceStatus.Online, engine.GetStatus().ServiceStatus);
            Assert.Equal(2, _parts.ConsumerStarts);
        }

        [Fact]
        public void Does_not_connect_the_messaging_servers_without_a_rabbit_host()
        {
            // Without a RabbitHost the engine still goes Online, but Connect is never called.
            var engine = new TestEngine(_bus, _parts, new Options());
            engine.OnEngineTopicMappingCore(Map(Host, Guid.NewGuid()));
            Assert.Equal(EngineServiceStatus.Online, engine.GetStatus().ServiceStatus);
            Assert.Equal(0, _parts.Connects);
        }

        /// <summary>
        /// Implements only ICompositionService, with no start or stop.
        /// </summary>
        private class NotStartable : ICompositionService
        {
            public Task Compose(IReportProductionRequest reportRequest) => Task.FromResult(0);
        }

        [Fact]
        public void Refuses_a_composition_service_it_cannot_start_and_stop()
        {
            // The constructor refuses such a service with ArgumentException.
            Assert.Throws<ArgumentException>(() => new TestEngine(_bus, _parts, _options, new NotStartable()));
        }
    }
}
