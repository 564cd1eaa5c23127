/*
 * Matches content responses back to the handler that issued each request. Process(request) records
 * the request and its handler under the request id, arms a timeout, and then passes the request to
 * the resolver. Process(response) removes the entry, cancels the timeout, and calls OnError for
 * either failure type or OnResponse otherwise. Because the entry is removed on first use, each
 * request id is answered at most once, and any later response for it is logged and dropped.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
    using System.Collections.Concurrent;
    using Garvovex.JaldaRex.Common.Scheduler;
    using Garvovex.JaldaRex.Common.Utils;
    using Garvovex.Printing;
    using System;

    public class ContentRequestService : IContentRequestService
    {
        private IContentTimeoutService _timeoutService;
        private class ContentRequestEntry
        {
            public ContentRequestEntry(IContentRequest request, IContentResponseHandler handler)
            {
                Request = request;
                Handler = handler;
            }
            public IContentRequest Request { get; private set; }

            public IContentResponseHandler Handler { get; private set; }
        }

        /// <summary>
        /// Keyed by request id; TryAdd and TryRemove make registering and completing an id atomic.
        /// </summary>
        private ConcurrentDictionary<Guid, ContentRequestEntry> _handlers = new ConcurrentDictionary<Guid, ContentRequestEntry>();
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(ContentRequestService));

        public ContentRequestService(IContentResolver resolver, IContentTimeoutService timeoutService)
        {
            Resolver = resolver;
            _timeoutService = timeoutService;
        }

        public IContentResolver Resolver { get; private set; }

        public void Process(IContentRequest request, IContentResponseHandler responseHandler)
        {
            // A request id that is already pending is ignored before any timeout is armed or the
            // request is sent.
            if (!_handlers.TryAdd(request.RequestId, new ContentRequestEntry(request, responseHandler)))
            {
                _log.WarnFormat("Duplicate request {0}. It will be ignored.", request.RequestId, request.LoggingContext());
                return;
            }
            // responseHandler must also implement IContentTimeoutHandler, or this cast throws
            // InvalidCastException.
            _timeoutService.RegisterTimeout(request, (IContentTimeoutHandler)responseHandler);            

            // The entry is added before this call because a failure response can be processed
            // during Resolver.Process itself.
            Resolver.Process(request);
        }

        public void Process(IContentResponse response)
        {
            ContentRequestEntry entry;
            if (_handlers.TryRemove(response.RequestId, out entry))
            {
                var handler = entry.Handler;
                // An entry with a null handler is consumed with no callback.
                if (handler == null)
                {
                    return;
                }
                _timeoutService.RemoveTimeout(response.RequestId);
                var failureResponse = response as FailureContentNodeResponse;
                if (failureResponse != null)
                {
                    handler.OnError(entry.Request, failureResponse.Exception);
                    return;
                }

                var failureContentResponse = response as FailureContentResponse;
                if (failureContentResponse != null)
                {
                    handler.OnError(entry.Request, failureContentResponse.Exception);
                    return;
                }

                handler.OnResponse(entry.Request, response);
            }
            else
            {
                _log.WarnFormat("Response for unknown or old request {0}. It will be ignored.", response.RequestId, response.LoggingContext());
            }
        }
    }
}
