using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Scheduler.Service;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Xunit;

namespace Garvovex.JaldaRex.Scheduler.Tests
{
    /// <summary>
    /// The tasks' content requests (cache reloads, field searches): each answer, failure or timeout
    /// goes to the handler of its request, once.
    /// </summary>
    public class ContentRequestTests
    {
        private class Engines : IContentResolver
        {
            public readonly List<IContentRequest> Sent = new List<IContentRequest>();
            public void Process(IContentRequest request) => Sent.Add(request);
            public void Process(IEnumerable<IContentRequest> requests) => Sent.AddRange(requests);
        }

        private class Handler : IContentResponseHandler
        {
            public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
            public void OnResponse(IContentRequest request, IContentResponse response) => Events.Add("response " + response.GetType().Name);
            public void OnTerminate(IContentRequest request) => Events.Add("terminate");
            public void OnError(IContentRequest request, Exception exception) => Events.Add("error " + exception.Message);
            public void OnTimeout(IContentRequest request) => Events.Add("timeout");
        }

        private static IxroRaDocumentMetadataRequest Request(DateTime? timeout = null) =>
            new IxroRaDocumentMetadataRequest(Guid.NewGuid(), "Navigator=SelneTro;AppId=sales", Guid.NewGuid()) { AbsoluteTimeout = timeout };

        [Fact]
        public void Answers_failures_and_timeouts_reach_the_handler_of_their_request_once()
        {
            var engines = new Engines();
            var service = new ContentRequestService(engines, new ContentTimeoutService());
            var handler = new Handler();
            var answered = Request(DateTime.UtcNow.AddMilliseconds(300));
            var failed = Request();
            var unanswered = Request(DateTime.UtcNow.AddMilliseconds(300));

            service.Process(answered, handler);
            service.Process(answered, handler);
            service.Process(failed, handler);
            service.Process(unanswered, handler);
            service.Process(new IxroRaDocumentMetadataResponse(answered));
            service.Process(new IxroRaDocumentMetadataResponse(answered));
            service.Process(new FailureContentResponse(failed, new InvalidOperationException("document not found")));

            Assert.Equal(new IContentRequest[] { answered, failed, unanswered }, engines.Sent);
            Assert.True(handler.Events.TryTake(out var first, 100));
            Assert.True(handler.Events.TryTake(out var second, 100));
            Assert.True(handler.Events.TryTake(out var third, 3000));
            Assert.Equal(new[] { "response IxroRaDocumentMetadataResponse", "error document not found", "timeout" }, new[] { first, second, third });
            Assert.False(handler.Events.TryTake(out _, 700));
        }
    }
}
