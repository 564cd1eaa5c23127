/*
 * Runs a field value search against the engine for a cached search request. RunInternal loads the
 * request and its data connection, submits a filtered values request, and returns Running at once.
 * The result arrives later on a nested handler, which writes results and a Completed or Failed
 * status back into the cached request and logs progress for the execution. Both sides share the
 * request cache and the session manager. The handler keeps the request instance that RunInternal
 * loaded, so it updates that instance rather than reloading it.
 */
using Autofac;
using Autofac.Features.AttributeFilters;
using Garvovex.JaldaRex.Common.Scheduler;
using System;
using Action = System.Action;
using System.Data;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Common.Task;
using log4net;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Task
{
    [AllowedExecutionLocations(TaskLocation.SchedulerMaster)]
    public class SearchFieldValueEngineTask : BaseEngineTask<SearchFieldValuesTaskConfig>
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(SearchFieldValueEngineTask));

        /// <summary>
        /// Supplies the search timeout in minutes; the constructor rejects a null value because
        /// RunInternal reads it on every run, while the other dependencies are not checked.
        /// </summary>
        private readonly Options _options;
        private readonly IContentRequestService _contentRequestService;
        private readonly ISessionManager _sessionManager;
        /// <summary>
        /// Holds FieldValueSearchRequest entries keyed by search id; RunInternal reads from it, and
        /// the response handler writes the outcome back to it.
        /// </summary>
        private readonly IDbCache<FieldValueSearchRequest> _requestCache;
        private readonly ITaskExecutionProgressService _progressService;

        public SearchFieldValueEngineTask(
            Options options,
            ISessionManager sessionManager,
            IContentRequestService contentRequestService,
            IDbCache<FieldValueSearchRequest> requestCache,
            ITaskExecutionProgressService progressService)
        {
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }
            _options = options;
            _sessionManager = sessionManager;
            _contentRequestService = contentRequestService;
            _requestCache = requestCache;
            _progressService = progressService;
        }

        /// <summary>
        /// A missing search request or data connection ends the run as Aborted before anything is
        /// sent. Otherwise Running is returned, and the final outcome is reported through the
        /// handler callbacks.
        /// </summary>
        public override ExecutionComputationStatus RunInternal()
        {
            FieldValueSearchRequest searchRequest = null;
            // The request is read inside a read-committed session and captured in the local
            // variable so it can be used after the session closes.
            _sessionManager.WithSession(session =>
            {
                searchRequest = _requestCache.Get(Config.SearchId);
            }, IsolationLevel.ReadCommitted);
            if (searchRequest == null)
            {
                return ExecutionComputationStatus.Aborted;
            }
            _log.DebugFormat("Search values for field {0}", searchRequest.FieldQvName);
            var priority = 5;
            // The data connection may be gone; the task is then aborted without contacting the engine.
            var dc = _sessionManager.WithStatelessSession(session =>
            {
                return session.Get<DataConnection>(searchRequest.ConnectionId);
            }, IsolationLevel.ReadCommitted);
            if (dc == null)
            {
                return ExecutionComputationStatus.Aborted;
            }

            // The same span sets both the per-request duration and an absolute UTC deadline; with
            // 5 minutes configured and a run at 10:00 UTC, AbsoluteTimeout is 10:05 UTC.
            TimeSpan timeout = TimeSpan.FromMinutes(_options.SearchFieldValueTimeoutInMinutes);
            // The field name is sent with an F\ prefix, and the data connection's connection
            // string and both reload timestamps go along with it.
            var request = new FieldFiltredValuesRequest(searchRequest.ConnectionId, @"F\" + searchRequest.FieldQvName, dc.ConnectionString, this.ExecutionId)
            {
                Priority = priority,
                MaxRequestDuration = timeout,
                AbsoluteTimeout = DateTime.UtcNow + timeout,
                FilterText = searchRequest.Query,
                LastDocumentReloadTimestamp = dc.LastDocumentReloadTimestamp,
                LastMetadataReloadTimestamp = dc.LastMetaDataReloadTimestamp
            };
            // Submit the request to the engine.
            _contentRequestService.Process(request, new SearchFieldValuesResponseHandler(_sessionManager, _requestCache, searchRequest, _progressService, ExecutionId));
            string startingMessage = string.Format("Starting search values for field {0} query {1}", searchRequest.FieldQvName, searchRequest.Query);
            _progressService.OnExecutionLog(this.ExecutionId, TaskExecutionLogLevel.Info, startingMessage);
            return ExecutionComputationStatus.Running;
        }

        /// <summary>
        /// Receives the engine's outcome for one search. Every callback stores the cached request
        /// with an updated status, and only OnResponse on a non-aborted execution sets Completed.
        /// </summary>
        private class SearchFieldValuesResponseHandler : IContentResponseHandler, IContentTimeoutHandler
        {
            private readonly ISessionManager _sessionManager;
            private readonly IDbCache<FieldValueSearchRequest> _requestCache;
            private readonly FieldValueSearchRequest _searchRequest;
            private readonly ITaskExecutionProgressService _progressService;
            private readonly Guid _executionId;

            public SearchFieldValuesResponseHandler(ISessionManager sessionManager, IDbCache<FieldValueSearchRequest> requestCache, FieldValueSearchRequest searchRequest, ITaskExecutionProgressService progressService, Guid executionId)
            {
                _sessionManager = sessionManager;
                _requestCache = requestCache;
                _searchRequest = searchRequest;
                _progressService = progressService;
                _executionId = executionId;
            }

            public void OnResponse(IContentRequest request, IContentResponse response)
            {
                var resp = (FieldFiltredValuesResponse)response;
                // The database work runs inside the session and returns an action that holds the
                // logging and progress calls. That action is invoked only after WithSession has
                // returned.
                Action postAction = _sessionManager.WithSession<Action>(session =>
                {
                    TaskExecution execution = session.Get<TaskExecution>(request.ExecutionId);

                    // If the execution was aborted in the meantime, the engine's values are
                    // discarded. The request is stored with empty results and a Failed status, and
                    // only an info log entry follows, with no progress added.
                    if (execution.Status == TaskExecution.TaskExecutionStatus.Aborted)
                    {
                        _searchRequest.Results = new FieldValueSearchResultItem[] { };
                        _searchRequest.Status = FieldValueSearchRequestStatus.Failed;
                        _requestCache.Put(_searchRequest);
                        return () =>
                        {
                            string message = string.Format("Search result for field {0} query {1} will be ignored: execution is aborted", _searchRequest.FieldQvName, _searchRequest.Query);
                            _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Info, message);
                        };
                    }
                    // With no values, Results is set to an empty array and the status is Completed.
                    if (resp.Values.Count > 0)
                    {
                        // The counter gives each value its position: with three values the results
                        // array has length 3 and is filled at indexes 0, 1 and 2, in the order of
                        // the response.
                        int i = 0;
                        _searchRequest.Results = new FieldValueSearchResultItem[resp.Values.Count];
                        resp.Values.ForEach(v =>
                        {
                            _searchRequest.Results[i] = new FieldValueSearchResultItem
                            {
                                DisplayValue = v.DisplayValue,
                                NumericValue = v.NumericValue
                            };
                            i++;
                        });
                    }
                    else
                    {
                        _searchRequest.Results = new FieldValueSearchResultItem[] { };
                    }
                    _searchRequest.Status = FieldValueSearchRequestStatus.Completed;
                    _requestCache.Put(_searchRequest);
                    return () =>
                    {
                        string message = string.Format("Completed search values for field {0} query {1}",
                            _searchRequest.FieldQvName, _searchRequest.Query);
                        _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Info, message);
                        _progressService.AddCompletionPercentage(_executionId, 1, null, 0.0002f);
                    };
                }, IsolationLevel.ReadCommitted);
                if (postAction != null)
                {
                    postAction();
                }
            }

            /// <summary>
            /// Unlike OnError, termination leaves any existing Results in place, and it marks the
            /// whole execution aborted instead of adding failure progress.
            /// </summary>
            public void OnTerminate(IContentRequest request)
            {
                _sessionManager.WithSession(session =>
                {
                    _searchRequest.Status = FieldValueSearchRequestStatus.Failed;
                    _requestCache.Put(_searchRequest);
                }, IsolationLevel.ReadCommitted);
                _progressService.SetAborted(_executionId);
            }

            /// <summary>
            /// Clears the results, marks the request Failed and records the exception as failure
            /// progress, using the same weight the success path uses for completion.
            /// </summary>
            public void OnError(IContentRequest request, Exception exception)
            {
                _sessionManager.WithSession(session =>
                {
                    _searchRequest.Results = new FieldValueSearchResultItem[] { };
                    _searchRequest.Status = FieldValueSearchRequestStatus.Failed;
                    _requestCache.Put(_searchRequest);
                }, IsolationLevel.ReadCommitted);

                string message = string.Format("Starting failed for field {0} query {1}", _searchRequest.FieldQvName, _searchRequest.Query);
                _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Warn, message);
                _progressService.AddFailurePercentage(_executionId, 1, exception, 0.0002f);
            }

            /// <summary>
            /// Keeps any existing Results as OnTerminate does, but reports failure progress with a
            /// newly created exception because a timeout carries none of its own.
            /// </summary>
            public void OnTimeout(IContentRequest request)
            {
                _sessionManager.WithSession(session =>
                {
                    _searchRequest.Status = FieldValueSearchRequestStatus.Failed;
                    _requestCache.Put(_searchRequest);
                }, IsolationLevel.ReadCommitted);

                string message = string.Format("Starting timed out for field {0} query {1}", _searchRequest.FieldQvName, _searchRequest.Query);
                _progressService.OnExecutionLog(_executionId, TaskExecutionLogLevel.Warn, message);
                _progressService.AddFailurePercentage(_executionId, 1, new Exception("Search timed out"), 0.0002f);
            }
        }
    }
}
