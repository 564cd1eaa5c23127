/*
 * Integration tests of Common's messaging on the local broker. xUnit makes a new instance for each
 * test, so each test opens its own bus and disposes it afterwards. The tests publish through the
 * engine bus, the content-resolution and scheduler topologies, and the diagnoser queue. Consumer
 * callbacks gather what arrives into BlockingCollections. Broker.Take reads them, and a short
 * TryTake confirms that nothing extra came.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autofac;
using EasyNetQ;
using EasyNetQ.Topology;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using ICommunication = Garvovex.JaldaRex.Common.Messaging.ICommunication;
using ICommunicationConnection = Garvovex.JaldaRex.Common.Messaging.ICommunicationConnection;
using IRabbitOptions = Garvovex.JaldaRex.Common.Messaging.RabbitMQClient.IRabbitOptions;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Xunit;

namespace Garvovex.JaldaRex.Common.Tests
{
    /// <summary>
    /// Common's buses and queues on the local broker. One class, so the tests run one at a time.
    /// </summary>
    public class MessagingTests : IDisposable
    {
        private readonly IBus _bus = Broker.CreateBus();

        public void Dispose()
        {
            _bus.Dispose();
        }

        private static EngineStatusOutputMessage Status(int processors)
        {
            return new EngineStatusOutputMessage { Status = new EngineStatus { Processors = processors } };
        }

        /// <summary>A queue bound to the engine status exchange for one topic only.</summary>
        private IQueue BindTopicQueue(string topic)
        {
            // The queue gets a random, non-durable name and expires after 60000 ms unused, so
            // queues left by a failed test disappear.
            var exchange = _bus.Advanced.ExchangeDeclare("EngineStatus_Exchange", ExchangeType.Topic);
            var queue = _bus.Advanced.QueueDeclare("test_" + Guid.NewGuid().ToString("N"), durable: false, expires: 60000);
            // Bound by topic key, so only messages routed with exactly that key reach this queue.
            _bus.Advanced.Bind(exchange, queue, topic);
            return queue;
        }

        [Fact]
        public void EngineBus_StatusReachesSchedulerSubscriber_AndTopicQueueOfItsEngineOnly()
        {
            var engineA = Guid.NewGuid();
            var engineB = Guid.NewGuid();
            var broadcast = new BlockingCollection<EngineStatusOutputMessage>();
            var topicOfA = new BlockingCollection<EngineStatusOutputMessage>();

            // The scheduler subscribes to every engine, as RabbitSchedulerBus does.
            using (_bus.Subscribe<EngineStatusOutputMessage>(Guid.NewGuid().ToString("N"), broadcast.Add, c => c.WithAutoDelete(false).WithExpires(60000)))
            using (_bus.Advanced.Consume<EngineStatusOutputMessage>(BindTopicQueue("engine." + engineA.ToString("N")), (m, i) => topicOfA.Add(m.Body)))
            {
                new RabbitEngineBus(_bus, engineB).Publish(Status(2));
                new RabbitEngineBus(_bus, engineA).Publish(Status(4));

                var received = new[] { Broker.Take(broadcast), Broker.Take(broadcast) };
                // Arrival order between the two engines is not fixed, so both id lists are sorted
                // before comparing.
                Assert.Equal(new[] { engineA, engineB }.OrderBy(g => g), received.Select(m => m.EngineId).OrderBy(g => g));

                var ofA = Broker.Take(topicOfA);
                Assert.Equal(engineA, ofA.EngineId);
                Assert.Equal(4, ofA.Status.Processors);
                // A 500 ms silence shows engineB's status never reached engineA's topic queue.
                Assert.False(topicOfA.TryTake(out _, 500));
            }
        }

        [Fact]
        public void EngineBus_MessageWithTtl_ExpiresUnread()
        {
            var engine = Guid.NewGuid();
            var queue = BindTopicQueue("engine." + engine.ToString("N"));
            var engineBus = new RabbitEngineBus(_bus, engine);

            // The first status gets a 100 ms time-to-live; after the one-second sleep it has
            // expired, while the second, with none, remains.
            engineBus.Publish(Status(1), 100);
            engineBus.Publish(Status(7));
            Thread.Sleep(1000);

            // Advanced.Get returns raw properties and body, so the bus's own serialization
            // strategy turns them back into a message.
            var strategy = _bus.Advanced.Container.Resolve<IMessageSerializationStrategy>();
            var left = _bus.Advanced.Get(queue);
            Assert.NotNull(left);
            Assert.Equal(7, ((EngineStatusOutputMessage)strategy.DeserializeMessage(left.Properties, left.Body).GetBody()).Status.Processors);
            // After the one surviving message is taken, the queue is empty.
            Assert.Null(_bus.Advanced.Get(queue));
        }

        private static ArtifactGenerationRequest Request(string connectionString, int priority, DateTime? absoluteTimeout = null)
        {
            return new ArtifactGenerationRequest(Guid.NewGuid()) { ConnectionString = connectionString, Priority = priority, AbsoluteTimeout = absoluteTimeout };
        }

        private static List<IContentRequest> Consume(ContentResolutionRabbitTopology topology, string connectionString, int count)
        {
            var received = new BlockingCollection<IContentRequest>();
            using (topology.RegisterConnectionForRequests(connectionString, (m, i) => received.Add(m.Body)))
            {
                var result = Enumerable.Range(0, count).Select(_ => Broker.Take(received)).ToList();
                // A further 500 ms with nothing shows exactly count requests were queued.
                Assert.False(received.TryTake(out _, 500));
                return result;
            }
        }

        [Fact]
        public void ContentRequests_ReachTheirConnectionQueue_HighestPriorityFirst()
        {
            var connectionString = "Navigator=Test;Document=" + Guid.NewGuid();
            using (var topology = new ContentResolutionRabbitTopology(_bus.Advanced))
            {
                foreach (var priority in new[] { 1, 9, 5 })
                {
                    // All three are queued before any consumer exists, so the read order 9, 5, 1
                    // shows the queue orders by priority.
                    topology.SendRequestToEngine(new Message<IContentRequest>(Request(connectionString, priority)));
                }

                var received = Consume(topology, connectionString, 3);

                Assert.Equal(new[] { 9, 5, 1 }, received.Select(r => r.Priority));
                Assert.All(received, r => Assert.IsType<ArtifactGenerationRequest>(r));
            }
        }

        [Fact]
        public void ContentRequest_ExpiresAtItsAbsoluteTimeout_ButAPassedTimeoutKeepsItForADay()
        {
            var connectionString = "Navigator=Test;Document=" + Guid.NewGuid();
            using (var topology = new ContentResolutionRabbitTopology(_bus.Advanced))
            {
                // One request expires 200 ms from now; the other's timeout passed an hour ago, and
                // after the sleep only that one is still queued.
                var expiring = Request(connectionString, 5, DateTime.UtcNow.AddMilliseconds(200));
                var passed = Request(connectionString, 5, DateTime.UtcNow.AddHours(-1));
                topology.SendRequestToEngine(new Message<IContentRequest>(expiring));
                topology.SendRequestToEngine(new Message<IContentRequest>(passed));
                Thread.Sleep(1000);

                Assert.Equal(new[] { passed.RequestId }, Consume(topology, connectionString, 1).Select(r => r.RequestId));
            }
        }

        [Fact]
        public void PurgingAFailedConnection_AnswersEachPendingRequestWithAFinalFailure()
        {
            var connectionString = "Navigator=Test;Document=" + Guid.NewGuid();
            using (var topology = new ContentResolutionRabbitTopology(_bus.Advanced))
            {
                var requests = new[] { Request(connectionString, 3), Request(connectionString, 6) };
                foreach (var request in requests)
                {
                    topology.SendRequestToEngine(new Message<IContentRequest>(request));
                }

                var ours = new HashSet<Guid>(requests.Select(r => r.RequestId));
                var responses = new BlockingCollection<IContentResponse>();
                // Responses are filtered to this test's request ids, since the shared response
                // queue may carry others.
                using (topology.RegisterSchedulerForResponses((m, i) => { if (ours.Contains(m.Body.RequestId)) responses.Add(m.Body); }))
                {
                    topology.PurgeConnectionQueueFailMessages(connectionString);

                    var failures = new[] { Broker.Take(responses), Broker.Take(responses) }.Cast<FailureContentNodeResponse>().ToList();
                    Assert.Equal(ours.OrderBy(g => g), failures.Select(f => f.RequestId).OrderBy(g => g));
                    // Every failure is final: ShouldRetry is false and the connection string is
                    // echoed back.
                    Assert.All(failures, f => Assert.False(f.ShouldRetry));
                    Assert.All(failures, f => Assert.Equal(connectionString, f.ConnectionString));
                }

                // The connection's request queue is named by the routing key computed from the
                // connection string; after the purge it is empty.
                var requestQueue = new Queue(RabbitTopologyBase.ComputeRoutingKey(connectionString), false);
                Assert.Null(_bus.Advanced.Get(requestQueue));
            }
        }

        [Fact]
        public void PlanMonitorMessage_IsFetchedOnce_ThenTheEmptyQueueThrows()
        {
            var topology = new SchedulerRabbitTopology(_bus.Advanced);
            // Drains up to 100 leftover plan-monitor messages; the first throw means the queue is
            // already empty.
            for (var i = 0; i < 100; i++)
            {
                try { topology.GetPlanMonitorMessage(); } catch (Exception) { break; }
            }

            var connection = new PlanMonitorConnection { DynConnWeight = Guid.NewGuid().ToString() };
            topology.SendRequestToScheduler(new PlanMonitorRequest(Guid.NewGuid(), new PlanMonitorMessage { Connections = new List<PlanMonitorConnection> { connection } }));

            Assert.Equal(connection.DynConnWeight, topology.GetPlanMonitorMessage().Connections.Single().DynConnWeight);
            // Reading an empty queue throws a plain Exception with this message rather than
            // returning null.
            Assert.Equal("No message in queue", Assert.Throws<Exception>(() => topology.GetPlanMonitorMessage()).Message);
        }

        [Fact]
        public void DiagnoserQueue_FansRequestsOutToEngines_AndGathersTheirResponses()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<CommonModule>();
            // CommonModule's communication connects with the same local options as the test bus.
            builder.RegisterInstance(Broker.Options).As<IRabbitOptions>();
            using (var container = builder.Build())
            {
                var communication = container.Resolve<ICommunication>();
                // Both ends share one communication; one end consumes requests as an engine, and
                // the other produces them and gathers responses.
                var engineSide = new ConnectionStringDiagnoserQueue(communication);
                var serverSide = new ConnectionStringDiagnoserQueue(communication);
                var engineId = Guid.NewGuid();
                var requests = new BlockingCollection<DiagnoseRequestMessage>();
                var responses = new BlockingCollection<DiagnoseResponseMessage>();
                engineSide.OnRequest += (s, r) => requests.Add(r);
                serverSide.OnResponse += (s, r) => responses.Add(r);

                // The engine side consumes on behalf of its engine id, and the server side
                // connects as the producer.
                engineSide.ConnectConsumer(new EngineConfiguration { Engine = new EngineConfiguration.EngineConfig { EngineId = engineId } });
                serverSide.ConnectProducer();

                var requestId = Guid.NewGuid();
                serverSide.SendRequest(new DiagnoseRequestMessage(requestId, "Navigator=Test"));
                var request = Broker.Take(requests);
                Assert.Equal("Navigator=Test", request.ConnectionString);

                // The response carries the request's id and the engine's id, which the server side
                // receives unchanged.
                engineSide.SendResponse(new DiagnoseResponseMessage(request.RequestId, engineId, request.ConnectionString, new DiagnoseResponseMessage.EngineLog()));
                var response = Broker.Take(responses);
                Assert.Equal(requestId, response.RequestId);
                Assert.Equal(engineId, response.EngineId);

                // The communication connection is closed before the container is disposed.
                container.Resolve<ICommunicationConnection>().Disconnect();
            }
        }
    }
}
