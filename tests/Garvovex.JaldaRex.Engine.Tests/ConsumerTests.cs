/*
 * Checks engine consumer parts against in-process fakes instead of a broker. Topology supports
 * only SendResponseToScheduler, which is routed to the OnSend hook; every other member throws
 * NotSupportedException, so any other use of the topology fails the test. Dispatcher drops every
 * response, and the Navigator fake comes from ContentRequestExecutorTests so that filter calls can
 * be inspected or made to fail. The work runs on other threads, so each test waits on a
 * BlockingCollection or ManualResetEventSlim with a 5 s limit before asserting.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Xunit;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// How the engine's consumer parts (response senders, resolvers, the resolver pool of a
    /// connection) come through failures and closes.
    /// </summary>
    public class ConsumerTests
    {
        private class Topology : IContentResolutionRabbitTopology
        {
            /// <summary>
            /// By default a send does nothing; tests swap in a delegate to capture responses or to
            /// throw.
            /// </summary>
            public Action<IContentResponse> OnSend = r => { };
            public void SendResponseToScheduler(IMessage<IContentResponse> response) => OnSend(response.Body);
            public IDisposable RegisterEngineForAllocationMappings(Guid engineId, Action<IMessage<EngineAllocationMapMessage>, MessageReceivedInfo> processor) => throw new NotSupportedException();
            public void SendAllocationMappingsToEngine(IMessage<EngineAllocationMapMessage> allocationMapMsg, int timeoutMillis = 5000) => throw new NotSupportedException();
            public IDisposable RegisterSchedulerForAllocationStatus(Action<IMessage<EngineAllocationStatusMessage>, MessageReceivedInfo> processor) => throw new NotSupportedException();
            public void SendAllocationStatusToScheduler(IMessage<EngineAllocationStatusMessage> statusMsg) => throw new NotSupportedException();
            public IDisposable RegisterConnectionForRequests(string connectionString, Action<IMessage<IContentRequest>, MessageReceivedInfo> processor) => throw new NotSupportedException();
            public void SendRequestToEngine(IMessage<IContentRequest> request) => throw new NotSupportedException();
            public IDisposable RegisterSchedulerForResponses(Action<IMessage<IContentResponse>, MessageReceivedInfo> processor) => throw new NotSupportedException();
            public void PurgeConnectionQueueFailMessages(string connectionString) => throw new NotSupportedException();
            public void PurgeQueueAbortAllMessages(Guid executionId, string connectionString) => throw new NotSupportedException();
        }

        private class Dispatcher : IEngineResponseDispatcher
        {
            public void SendResponse(IContentResponse response) { }
        }

        /// <summary>
        /// Only used as a key and a value in requests; the fakes never open it.
        /// </summary>
        private const string Connection = "qvp://server/app.qvw";

        /// <summary>
        /// ExpectedNavigatorTimestamp is weighed against the navigator's startup time:
        /// DateTime.MinValue lies before any startup, while a later time makes the navigator count
        /// as outdated.
        /// </summary>
        private static IxroRaDocumentMetadataRequest MetadataRequest(DateTime expectedNavigatorTimestamp) =>
            new IxroRaDocumentMetadataRequest(Guid.NewGuid(), Connection, Guid.NewGuid()) { ExpectedNavigatorTimestamp = expectedNavigatorTimestamp };

        [Fact]
        public void A_failed_send_does_not_stop_the_responses_that_follow()
        {
            var sent = new BlockingCollection<IContentResponse>();
            var failures = 0;
            // failures++ == 0 is true only on the first call, so the first send throws and every
            // later response is collected.
            var topology = new Topology { OnSend = r => { if (failures++ == 0) throw new InvalidOperationException("broker unreachable"); sent.Add(r); } };
            // The dispatcher count is one, so the second response can only arrive if dispatching
            // goes on after the first send threw.
            var dispatcher = new EngineResponseDispatcher(new Options { ResponseDispatchersCount = 1 }, topology);

            dispatcher.SendResponse(new RequeueResponse(MetadataRequest(DateTime.MinValue)));
            var next = new RequeueResponse(MetadataRequest(DateTime.MinValue));
            dispatcher.SendResponse(next);

            Assert.True(sent.TryTake(out var delivered, 5000));
            // Only the second response is delivered: the failed one is not sent again ahead of it.
            Assert.Same(next, delivered);
            dispatcher.Dispose();
        }

        [Fact]
        public void A_resolver_closed_as_outdated_deletes_its_bookmark()
        {
            var navigator = new ContentRequestExecutorTests.Navigator();
            var dispatcher = new Dispatcher();
            var buffer = new RequestBuffer(dispatcher, Guid.NewGuid(), Connection, 10);
            // The resolver shares the buffer with the test, so requests added to the buffer reach
            // this resolver.
            var resolver = new ContentResolver(new Options(), Guid.NewGuid(), Connection, navigator, dispatcher, buffer, 1);
            var closed = new ManualResetEventSlim();
            // ResolverDisconnecting is raised when the resolver closes; the event lets the test
            // wait for that close.
            resolver.ResolverDisconnecting += (s, e) => closed.Set();
            resolver.Start();

            // The document's metadata were reloaded after this navigator opened it.
            buffer.Add(MetadataRequest(navigator.StartupTimestamp.AddMinutes(1)), CancellationToken.None);

            // After the close, the filter log must hold exactly one CreateBookmarkRequest and one
            // DeleteBookmarkRequest with the same id, so the bookmark made when the resolver
            // started is removed when it closes.
            Assert.True(closed.Wait(5000));
            var bookmark = navigator.Filters.OfType<CreateBookmarkRequest>().Single().BookmarkId;
            Assert.Equal(bookmark, Assert.Single(navigator.Filters.OfType<DeleteBookmarkRequest>()).BookmarkId);
        }

        [Fact]
        public void A_resolver_that_fails_to_start_and_to_close_gives_its_working_token_back()
        {
            var tokens = new ResolverWorkingTokenManager(1, 1);
            var closing = new ManualResetEventSlim();
            // Every filter call fails, so the resolver cannot start; Close then throws too, but it
            // sets the event first so the test knows the close was reached.
            var navigator = new ContentRequestExecutorTests.Navigator
            {
                OnFilter = r => throw new InvalidOperationException("document not found"),
                OnClose = () => { closing.Set(); throw new InvalidOperationException("session lost"); }
            };
            var dispatcher = new Dispatcher();
            // The factory returns this same failing navigator for any connection string.
            var resolvers = new ConnectionResolvers(Guid.NewGuid(), Guid.NewGuid(), Connection, 10, DateTime.UtcNow, dispatcher, new Topology(), tokens,
                new RequestBufferFactory(), new ContentResolverFactory(new Options(), (cs, token) => navigator, dispatcher));

            // The call makes the pool create a resolver through the factory, and that resolver
            // then fails.
            resolvers.SetDesideredResolvers(1, 1, 10, 0, DateTime.UtcNow, null);

            Assert.True(closing.Wait(5000));
            // The take has to finish before the 5 s cancellation, which only happens if the failed
            // resolver gave its token back.
            tokens.GetWorkingToken(new CancellationTokenSource(5000).Token);
        }
    }
}
