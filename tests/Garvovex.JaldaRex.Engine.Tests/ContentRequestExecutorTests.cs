/*
 * Checks ContentRequestExecutor against a scripted Navigator fake that records every filter
 * request in order and answers content requests through OnProcess. Each request carries one filter
 * with a field for this connection and a field for another connection. The tests check the order
 * of filter calls, which fields reach the navigator, and the answers gathered in
 * executor.Responses. Navigator is internal so that ConsumerTests can reuse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Xunit;

namespace Garvovex.JaldaRex.Engine.Tests
{
    /// <summary>
    /// What a resolver does with each request on its navigator: selections cleared, bookmark and this
    /// connection's filters applied, then the content asked for; empty and failed answers.
    /// </summary>
    public class ContentRequestExecutorTests
    {
        internal class Navigator : IContentNavigator
        {
            /// <summary>
            /// Holds the filter requests in call order; tests index into it to check the sequence.
            /// </summary>
            public readonly List<IFilterRequest> Filters = new List<IFilterRequest>();
            /// <summary>
            /// By default every filter counts as applied.
            /// </summary>
            public Func<IFilterRequest, IFilterResponse> OnFilter = r => new AppliedFilterResponse();
            /// <summary>
            /// Null until a test sets it; only tests whose requests reach Process set it.
            /// </summary>
            public Func<IContentRequest, IContentResponse> OnProcess;
            /// <summary>
            /// Counts calls to Process, not the requests within them.
            /// </summary>
            public int Processed;
            public Action OnClose = () => { };

            public IFilterResponse Filter(IFilterRequest request) { Filters.Add(request); return OnFilter(request); }
            /// <summary>
            /// ToList runs OnProcess inside Process, so an exception thrown by the delegate reaches
            /// the executor during this call rather than at a later enumeration.
            /// </summary>
            public IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests) { Processed++; return requests.Select(OnProcess).ToList(); }
            /// <summary>
            /// The reload timestamps are fixed at MinValue; the tests vary only
            /// ExpectedNavigatorTimestamp against StartupTimestamp.
            /// </summary>
            public DateTime OpenDocumentReloadTimestamp() => DateTime.MinValue;
            public DateTime LastDocumentReloadTimestamp() => DateTime.MinValue;
            public DateTime OpenMetadataReloadTimestamp() => DateTime.MinValue;
            public DateTime LastMetadataReloadTimestamp() => DateTime.MinValue;
            public void Close() => OnClose();
            public DateTime StartupTimestamp { get; } = DateTime.UtcNow;
        }

        private static readonly Guid ThisConnection = Guid.NewGuid();
        private static readonly Guid OtherConnection = Guid.NewGuid();

        /// <summary>
        /// Each call gives a new request id and TransformationId; the filter has Region for this
        /// connection and Year for another, and a null bookmark gives a sequence with no bookmark.
        /// </summary>
        private static ArtifactGenerationRequest Request(string bookmark = "BM01") => new ArtifactGenerationRequest(Guid.NewGuid())
        {
            ConnectionId = ThisConnection,
            TransformationId = Guid.NewGuid(),
            Filter = new FilterSequence(new[]
            {
                new Filter(new[]
                {
                    new FilterField("Region", ThisConnection, false, new[] { new FilterFieldValue("North", FilterFieldValueType.Text) }),
                    new FilterField("Year", OtherConnection, false, new[] { new FilterFieldValue(2020) })
                })
            }, bookmark)
        };

        [Fact]
        public void Clears_applies_bookmark_and_this_connections_filter_then_resolves_and_skips_filtering_a_repeat()
        {
            var navigator = new Navigator { OnProcess = r => new EmptyContentNodeResponse((IContentNodeRequest)r) };
            var executor = new ContentRequestExecutor(navigator);

            var request = Request();
            executor.Process(request);

            // There are three calls in order: clear all selections, apply the bookmark, then apply
            // a filter that holds only Region, since Year belongs to the other connection.
            Assert.IsType<ClearAllSelectionsRequest>(navigator.Filters[0]);
            Assert.Equal("BM01", Assert.IsType<ApplyBookmarkRequest>(navigator.Filters[1]).BookmarkId);
            var applied = Assert.IsType<ApplyFilterRequest>(navigator.Filters[2]);
            Assert.Equal(new[] { "Region" }, applied.Filter.Fields.Select(f => f.Name));
            Assert.Equal(3, navigator.Filters.Count);
            Assert.Equal(request.RequestId, Assert.Single(executor.Responses).RequestId);
            // CurrentFilters keeps what was applied, including the bookmark id, for the check on
            // the next request.
            Assert.Equal("BM01", executor.CurrentFilters.InitialBookmarkId);

            // The navigator already holds these selections: the next request with the same filter
            // goes straight to the content.
            executor.CurrentFilters = request.Filter;
            executor.Process(Request());
            // No new filter calls are made, while Processed rises to 2. A freshly built request
            // whose filter has the same content as CurrentFilters therefore skips clearing,
            // bookmark and filter.
            Assert.Equal(3, navigator.Filters.Count);
            Assert.Equal(2, navigator.Processed);
        }

        [Fact]
        public void A_filter_that_selects_nothing_gives_an_empty_node_answer_without_resolving()
        {
            // Only the ApplyFilterRequest reports that it was not applied, so clearing succeeds
            // and the filter step is the one that selects nothing.
            var navigator = new Navigator { OnFilter = r => r is ApplyFilterRequest ? (IFilterResponse)new UnappliedFilterResponse() : new AppliedFilterResponse() };
            var executor = new ContentRequestExecutor(navigator);

            var request = Request(bookmark: null);
            executor.Process(request);

            // The empty node answer keeps the request's TransformationId, and Processed stays at 0
            // because the content is never asked for.
            var empty = Assert.IsType<EmptyContentNodeResponse>(Assert.Single(executor.Responses));
            Assert.Equal(request.TransformationId, empty.TransformationId);
            Assert.Equal(0, navigator.Processed);
        }

        [Fact]
        public void A_navigator_failure_becomes_a_failure_answer_but_an_outdated_navigator_is_thrown()
        {
            // Every content request throws, to show how navigator errors are turned into answers.
            var navigator = new Navigator { OnProcess = r => throw new InvalidOperationException("object not found") };
            var executor = new ContentRequestExecutor(navigator);

            executor.Process(Request());
            var failure = Assert.IsType<FailureContentNodeResponse>(Assert.Single(executor.Responses));
            Assert.Equal("object not found", failure.Exception.Message);
            // The failure answer carries the original exception, and ShouldRetry is false.
            Assert.False(failure.ShouldRetry);

            // The metadata request expects a navigator newer than this one's startup, so Process
            // throws NavigatorOutdatedException instead of adding an answer.
            var metadata = new IxroRaDocumentMetadataRequest(ThisConnection, "cs", Guid.NewGuid())
            {
                ExpectedNavigatorTimestamp = navigator.StartupTimestamp.AddMinutes(1)
            };
            Assert.Throws<NavigatorOutdatedException>(() => executor.Process(metadata));
        }

        [Fact]
        public void A_navigator_failure_of_several_errors_becomes_a_failure_answer()
        {
            // An AggregateException that wraps one error is handled like a single error: one
            // failure answer that is not retried.
            var navigator = new Navigator { OnProcess = r => throw new AggregateException(new InvalidOperationException("field not found")) };
            var executor = new ContentRequestExecutor(navigator);

            executor.Process(Request());
            Assert.False(Assert.IsType<FailureContentNodeResponse>(Assert.Single(executor.Responses)).ShouldRetry);
        }
    }
}
