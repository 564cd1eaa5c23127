/*
 * End-to-end checks of a real EngineService on the local broker. RunningEngine is an xUnit
 * collection fixture, built once for all tests of the "engine" collection. It purges this host's
 * topic-map queue, subscribes to engine status messages, starts the service with
 * Broker.EngineArgs, and publishes a map naming this host until an Online status for its id
 * arrives. Because Broker.Take discards items that do not match, tests filter by engine id and
 * wait for a fresh Online status before sending work. The Compose helper sends a report request
 * through the production topology and waits for the answer with the same request id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Autofac;
using EasyNetQ;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Messaging;
using Garvovex.JaldaRex.Common.Messaging.RabbitMQClient;
using Garvovex.JaldaRex.Common.Queues;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Xunit;
using Content = Garvovex.Reporting.Reports.Tree.Content;
using TemplateNodes = Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// One engine started the way the program starts it (EngineService.Start with command-line
    /// arguments) on the local broker, put online by a topic map naming this host, as the scheduler
    /// does.
    /// </summary>
    public sealed class RunningEngine : IDisposable
    {
        /// <summary>
        /// A new id for each fixture, used to tell this engine's statuses from others on the same
        /// broker.
        /// </summary>
        public readonly Guid EngineId = Guid.NewGuid();
        public readonly IBus Bus = Broker.CreateBus();
        public readonly BlockingCollection<EngineStatusOutputMessage> Statuses = new BlockingCollection<EngineStatusOutputMessage>();
        private readonly EngineService _service = new EngineService();

        public RunningEngine()
        {
            // Clears maps left in this host's queue by earlier runs, which could name another id,
            // before the service starts reading it.
            Broker.Purge("EngineTopicMapping_Queue_" + Dns.GetHostName());
            // The subscription is made before Start so early statuses are not missed; its name is
            // unique per fixture and its queue is auto-delete.
            Bus.Subscribe<EngineStatusOutputMessage>("EngineTests_" + EngineId.ToString("N"), Statuses.Add, cfg => cfg.WithAutoDelete());
            _service.Start(Broker.EngineArgs);

            var map = new EngineTopicMappingMessage();
            // The key is the lower-cased host name, which is how the engine finds its own entry in
            // the map.
            map.EngineConfigurations[Dns.GetHostName().ToLowerInvariant()] = new EngineConfiguration
            {
                Engine = new EngineConfiguration.EngineConfig { EngineId = EngineId, HearthBeatPeriod = 1000 }
            };
            // The scheduler broadcasts the map every few seconds; so does this until the engine is online.
            for (var attempt = 0; ; attempt++)
            {
                Bus.Publish(map);
                try
                {
                    Broker.Take(Statuses, s => s.EngineId == EngineId && s.Status.ServiceStatus == EngineServiceStatus.Online, 5000);
                    return;
                }
                catch (TimeoutException) when (attempt < 8)
                {
                }
            }
        }

        public void Dispose()
        {
            // The service is stopped before the bus that watches it is closed.
            _service.Stop();
            Bus.Dispose();
        }
    }

    /// <summary>
    /// Binds RunningEngine to the "engine" collection, so all its tests share one engine and do not
    /// run in parallel with each other.
    /// </summary>
    [CollectionDefinition("engine")]
    public class EngineCollection : ICollectionFixture<RunningEngine> { }

    [Collection("engine")]
    public class EngineServiceTests
    {
        private readonly RunningEngine _engine;

        public EngineServiceTests(RunningEngine engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// Statuses keep arriving with the heartbeats, so a fresh Online status shows the engine is
        /// still online before a test sends work.
        /// </summary>
        private void WaitOnline() =>
            Broker.Take(_engine.Statuses, s => s.EngineId == _engine.EngineId && s.Status.ServiceStatus == EngineServiceStatus.Online);

        [Fact]
        public void Goes_online_for_the_topic_map_that_names_its_host_and_sends_heartbeats()
        {
            var heartbeat = Broker.Take(_engine.Statuses, s => s.EngineId == _engine.EngineId && s.Status.ServiceStatus == EngineServiceStatus.Online);
            // A heartbeat must report at least one processor.
            Assert.True(heartbeat.Status.Processors >= 1);
        }

        [Fact]
        public void Answers_a_diagnose_request_step_by_step_and_marks_a_bad_connection_string()
        {
            WaitOnline();
            var builder = new ContainerBuilder();
            builder.RegisterModule<CommonModule>();
            // CommonModule's communication then connects to the local broker with the same user
            // the engine uses.
            builder.RegisterInstance(Broker.Options).As<IRabbitOptions>();
            using (var container = builder.Build())
            {
                // The queue plays the web engine's side; the response handler is attached before
                // connecting and sending.
                var webEngineSide = new ConnectionStringDiagnoserQueue(container.Resolve<ICommunication>());
                var responses = new BlockingCollection<DiagnoseResponseMessage>();
                webEngineSide.OnResponse += (s, r) => responses.Add(r);
                webEngineSide.ConnectProducer();

                var requestId = Guid.NewGuid();
                webEngineSide.SendRequest(new DiagnoseRequestMessage(requestId, "not a connection string"));

                // The answers arrive step by step. The test waits for the one whose log holds the
                // PerformDiagnosis step, and Take drops the partial ones before it.
                var last = Broker.Take(responses, r => r.RequestId == requestId && r.Log.ContainsKey(DiagnoseStep.PerformDiagnosis));
                Assert.Equal(_engine.EngineId, last.EngineId);
                Assert.True(last.Log[DiagnoseStep.IncomingConnectionStringMessageReceived].Success);
                Assert.False(last.Log[DiagnoseStep.ParseConnectionString].Success);
                // Receiving the message succeeds, while parsing the malformed string fails with
                // this exact message.
                Assert.Equal("Invalid ConnectionString", last.Log[DiagnoseStep.ParseConnectionString].ErrorMessage);
                // The communication connection is closed before the container is disposed.
                container.Resolve<ICommunicationConnection>().Disconnect();
            }
        }

        [Fact]
        public void Reports_a_connection_of_the_allocation_map_that_it_cannot_open_as_an_error()
        {
            WaitOnline();
            // The topology on the fixture bus plays the scheduler's side of allocation.
            var topology = new ContentResolutionRabbitTopology(_engine.Bus.Advanced);
            var statuses = new BlockingCollection<EngineAllocationStatusMessage>();
            // Disposing the registration at the end of the using block ends the status
            // subscription.
            using (topology.RegisterSchedulerForAllocationStatus((message, info) => statuses.Add(message.Body)))
            {
                var connectionId = Guid.NewGuid();
                var map = new EngineAllocationMapMessage { EngineId = _engine.EngineId, Timestamp = DateTime.UtcNow, ExpirationTimeMillis = 60000 };
                map.ConnectionAllocations.Add(new EngineAllocationMapMessage.ConnectionAllocation
                {
                    ConnectionId = connectionId,
                    ConnectionString = "Navigator=SelneTro;ProxyUrl=https://localhost/;AppId=Sales;Identity=reports",
                    ResolversCount = 1,
                    BufferMaxSize = 4,
                    ResolverBufferMaxBatchSize = 2
                });
                topology.SendAllocationMappingsToEngine(new Message<EngineAllocationMapMessage>(map), 60000);

                // Statuses reporting Connecting are skipped. The first other status for this
                // connection must be Error, echo the connection string, and name the
                // connection-string type in its message.
                var status = Broker.Take(statuses, s => s.EngineId == _engine.EngineId && s.ConnectionAllocations.Any(c => c.ConnectionId == connectionId && c.Status != EngineAllocationStatusMessage.ConnectionStatus.Connecting));
                var connection = status.ConnectionAllocations.Single(c => c.ConnectionId == connectionId);
                Assert.Equal("Navigator=SelneTro;ProxyUrl=https://localhost/;AppId=Sales;Identity=reports", connection.ConnectionString);
                Assert.Equal(EngineAllocationStatusMessage.ConnectionStatus.Error, connection.Status);
                Assert.Contains("SelneTroConnectionString", connection.ErrorMessage);
            }
        }

        private ArtifactGenerationResponse Compose(TemplateNode templateRoot, ContentNodeForTest content)
        {
            WaitOnline();
            var topology = new ContentProductionRabbitTopology(_engine.Bus.Advanced);
            var responses = new BlockingCollection<ArtifactGenerationResponse>();
            // Each response body is cast to ArtifactGenerationResponse, which is the only response
            // these requests are expected to get.
            using (topology.RegisterSchedulerForReportResponses((message, info) => responses.Add((ArtifactGenerationResponse)message.Body.Response)))
            {
                var request = new ArtifactGenerationRequest(Guid.NewGuid())
                {
                    Template = new Template(new TemplateTree(templateRoot)),
                    ContentTree = new ContentTree(content.Node),
                    DynamicNamingResolvedFileName = "report"
                };
                topology.SendRequestToEngines(new Message<ReportProductionRequestMessage>(new ReportProductionRequestMessage { ReportRequest = request }));
                // The answer is matched by request id, so answers to other requests are discarded.
                return Broker.Take(responses, r => r.RequestId == request.RequestId);
            }
        }

        /// <summary>
        /// Holds a content node of the Printing tree type so that callers can build it inline.
        /// </summary>
        public class ContentNodeForTest
        {
            public Garvovex.Printing.Trees.Content.ContentNode Node;
        }

        [Fact]
        public void Composes_a_report_request_and_returns_the_file_to_the_scheduler()
        {
            // The bytes are expected back unchanged in FileContent.
            var bytes = new byte[] { 0x25, 0x50, 0x44, 0x46, 1, 2, 3 };
            var response = Compose(new TemplateNodes.SomethingReportNode(),
                new ContentNodeForTest { Node = new Content.SomethingReportNode { RawBytes = bytes, ReportFormat = "pdf" } });

            // GenerationException is passed as the message, so a failed generation shows its
            // cause.
            Assert.True(response.IsCorrectGeneration(), response.GenerationException);
            Assert.Equal(bytes, response.FileContent);
            Assert.Equal("pdf", response.CompositionResult.FileExtension);
            Assert.Equal("report", response.DynamicNamingResolvedFileName);
        }

        [Fact]
        public void Reports_a_template_without_a_composer_as_a_failed_generation()
        {
            // The container template node has no composer, so generation fails with no file and an
            // exception that names the node type.
            var response = Compose(new TemplateNodes.ReportContainerNode(),
                new ContentNodeForTest { Node = new Content.SomethingReportNode { RawBytes = new byte[1], ReportFormat = "pdf" } });

            Assert.False(response.IsCorrectGeneration());
            Assert.Null(response.FileContent);
            Assert.Contains("ReportContainerNode", response.GenerationException);
        }
    }
}
