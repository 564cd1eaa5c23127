using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Scheduler.Service;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Xunit;
using Content = Garvovex.Reporting.Reports.Tree.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.JaldaRex.Scheduler.Tests
{
    /// <summary>
    /// A report's template is turned into content requests for the engines and, from their answers,
    /// into the content tree that goes on to artifact generation.
    /// </summary>
    public class ReportTransformationTests
    {
        private static readonly Guid Connection = Guid.NewGuid();
        private const string ConnectionText = "Navigator=SelneTro;AppId=sales";

        /// <summary>The engines' side: requests are kept until the test answers them.</summary>
        private class Engines : IContentResolver
        {
            public readonly BlockingCollection<IContentRequest> Requests = new BlockingCollection<IContentRequest>();
            public void Process(IContentRequest request) => Requests.Add(request);
            public void Process(IEnumerable<IContentRequest> requests) { foreach (var r in requests) Process(r); }
        }

        /// <summary>The plan's report generation step, told of the finished or failed report.</summary>
        private class ReportStep : IResponseExecutor
        {
            public readonly BlockingCollection<IContentNodeResponse> Received = new BlockingCollection<IContentNodeResponse>();
            public bool Accepts(IContentNodeResponse response) => response is ReportGenerationResponse || response is FailureContentNodeResponse;
            public void Process(IContentNodeResponse response) => Received.Add(response);
        }

        private static ReportGenerationRequest Request(DateTime? timeout = null)
        {
            var report = new Template.OfficeReportNode();
            var cell = new Template.CellNode("CELL1") { ConnectionId = Connection };
            report.AddChild(cell);
            cell.Settings = new CellNodeSettings { ObjectId = "CH01", Row = 2, Column = 3 };
            return new ReportGenerationRequest(Guid.NewGuid(), ContentNodeEmptyStrategy.Unspecified, "Invalid selections")
            {
                Template = new Garvovex.Printing.Trees.Template.Template(new TemplateTree(report)),
                OutputSettings = new OfficeReportOutputSettings(),
                ConnectionStrings = new Dictionary<Guid, string> { { Connection, ConnectionText } },
                RootCycleproperties = new List<RootCycleProperties>(),
                VariableValues = new List<VariableBag>(),
                TransformationId = Guid.NewGuid(),
                AbsoluteTimeout = timeout
            };
        }

        private static T Take<T>(BlockingCollection<T> items, int ms = 5000)
        {
            Assert.True(items.TryTake(out var item, ms), "nothing arrived");
            return item;
        }

        [Fact]
        public void A_report_asks_the_engines_for_its_cell_and_hands_on_the_content_tree()
        {
            var engines = new Engines();
            var step = new ReportStep();
            var service = new SchedulerTreeTransformationService(engines, new[] { step }, new ContentTimeoutService());
            var request = Request();

            service.Process(request);
            var cellRequest = Assert.IsType<CellNodeRequest>(Take(engines.Requests));
            var answer = new CellNodeResponse(cellRequest) { RawBytes = new byte[] { 7, 8 } };
            Assert.True(service.Accepts(answer));
            service.Process(answer);

            var report = Assert.IsType<ReportGenerationResponse>(Take(step.Received));
            Assert.Equal(new object[] { "CH01", ConnectionText, request.ExecutionId, request.TransformationId },
                new object[] { cellRequest.ObjectId, cellRequest.ConnectionString, cellRequest.ExecutionId, cellRequest.TransformationId });
            Assert.Equal(request.RequestId, report.RequestId);
            var cell = Flatten(report.ContentTree.Root).OfType<Content.CellNode>().Single();
            Assert.Equal(new byte[] { 7, 8 }, cell.RawBytes);
            Assert.Empty(Flatten(report.ContentTree.Root).OfType<TemplateNodeRef>());
            Assert.False(service.Accepts(answer));
        }

        [Fact]
        public void A_failed_or_unanswered_cell_fails_the_report()
        {
            var engines = new Engines();
            var step = new ReportStep();
            var service = new SchedulerTreeTransformationService(engines, new[] { step }, new ContentTimeoutService());

            service.Process(Request());
            var cellRequest = (IContentNodeRequest)Take(engines.Requests);
            service.Process(new FailureContentNodeResponse(cellRequest, new TimeoutException("engine busy")));
            var failed = Assert.IsType<FailureContentNodeResponse>(Take(step.Received));

            service.Process(Request(DateTime.UtcNow.AddMilliseconds(300)));
            var unanswered = (IContentNodeRequest)Take(engines.Requests);
            var timedOut = Assert.IsType<FailureContentNodeResponse>(Take(step.Received));

            Assert.IsType<TimeoutException>(failed.Exception.InnerException);
            Assert.IsType<TimeoutException>(timedOut.Exception);
            Assert.False(service.Accepts(new CellNodeResponse((CellNodeRequest)unanswered)));
        }

        private static IEnumerable<Garvovex.Printing.Trees.Content.ContentNode> Flatten(Garvovex.Printing.Trees.Content.ContentNode node) =>
            new[] { node }.Concat(node.Children.SelectMany(Flatten));
    }
}
