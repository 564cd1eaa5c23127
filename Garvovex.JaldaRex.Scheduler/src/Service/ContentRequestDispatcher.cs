/*
 * Sends content requests to engines over the resolution message topology and routes the responses
 * that come back. Process raises the priority of requests that can trigger more requests, tells
 * the load balancer, and publishes; if publishing throws, it builds a failure response so the
 * request's waiters are still completed. Start subscribes to resolution responses and report
 * production responses. ProcessResponse resends requeued requests until MaxAttempts, then turns
 * them into terminal failures; other responses go to the first accepting executor or, for non-node
 * responses, to ContentRequestService. Both injected properties must be set before any response or
 * failure is handled.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Autofac;
    using Garvovex.JaldaRex.Common.Messages;
    using Garvovex.JaldaRex.Common.Scheduler;
    using Garvovex.Printing;
    using Garvovex.Reporting.Engine.Messages.Responses;
    using Garvovex.JaldaRex.Common.Utils;
    using EasyNetQ;

    public class ContentRequestDispatcher : IContentResolver, IStartable, IDisposable
    {
        private readonly ILoadBalancer _loadBalancer;
        private readonly IContentResolutionRabbitTopology _resolutionRabbitTopology;
        private readonly IContentProductionRabbitTopology _productionRabbitTopology;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ContentRequestDispatcher));
        private IDisposable _responsesRegistration;
        private IDisposable _consumerRegistration;
        /// <summary>
        /// A requeue that carries this many retries or more is failed instead of resent.
        /// </summary>
        public const int MaxAttempts = 5;

        /// <summary>
        /// All three collaborators are required; a null one throws ArgumentNullException naming
        /// that argument.
        /// </summary>
        public ContentRequestDispatcher(IContentResolutionRabbitTopology resolutionRabbitClient, IContentProductionRabbitTopology productionRabbitClient, ILoadBalancer loadBalancer)
        {
            if (resolutionRabbitClient == null)
            {
                throw new ArgumentNullException("resolutionRabbitClient");
            }
            if (loadBalancer == null)
            {
                throw new ArgumentNullException("loadBalancer");
            }
            if (productionRabbitClient == null)
            {
                throw new ArgumentNullException("productionRabbitClient");
            }
            _resolutionRabbitTopology = resolutionRabbitClient;
            _productionRabbitTopology = productionRabbitClient;
            _loadBalancer = loadBalancer;
            _log.DebugFormat("Registering scheduler for content node responses");
        }

        /// <summary>
        /// FindExecutor searches this list in order, so when several executors accept a response
        /// the earliest one wins.
        /// </summary>
        public IEnumerable<IResponseExecutor> ResponseExecutorsList { get; set; }
        /// <summary>
        /// Receives failure responses for requests that are not content node requests, and every
        /// non-node response passed through ProcessResponse.
        /// </summary>
        public IContentRequestService ContentRequestService { get; set; }

        public void Process(IContentRequest request)
        {
            if (request == null)
            {
                return;
            }

            //set the request priority to something slightly higher so it doesn't get stuck in the backup of active requests that wont be completed
            if (request.CanTriggerMoreRequests)
            {
                // The priority is capped at 10: 9 becomes 10 and 10 stays 10. Requests that cannot
                // trigger more requests keep their priority.
                request.Priority = Math.Min(10, request.Priority + 1);
            }

            //notify the load balancer of the request
            _loadBalancer.Notify(request);

            try
            {
                _resolutionRabbitTopology.SendRequestToEngine(new Message<IContentRequest>(request));
            }
            catch (Exception e)
            {
                // Case where connection to the message bus fails. In this case, we get
                // a terminal response and pass it to the scheduler to assign it the right action
                var contentNodeRequest = request as IContentNodeRequest;
                // A node request's failure goes straight to a matching executor, without passing
                // through ProcessResponse. Any other request's failure is handed to
                // ContentRequestService.
                if (contentNodeRequest != null)
                {
                    var response = new FailureContentNodeResponse(contentNodeRequest, e);
                    IResponseExecutor responseExecutor = FindExecutor(response);
                    if (responseExecutor != null)
                    {
                        responseExecutor.Process(response);
                    }
                    else
                    {
                        // When no executor matches, the failure is only logged at debug level.
                        _log.DebugFormat("Cannot find an executor for failure content node response with request id {0}, type {1}", response.RequestId, response.GetType());
                    }
                }
                else
                {
                    var message = new FailureContentResponse(request, e);
                    ContentRequestService.Process(message);
                }
            }
        }

        /// <summary>
        /// Requests are processed one at a time in enumeration order; a publishing failure for one
        /// is handled inside Process, and the loop continues with the rest.
        /// </summary>
        public void Process(IEnumerable<IContentRequest> requests)
        {
            if (requests == null)
            {
                return;
            }

            foreach (var request in requests)
            {
                Process(request);
            }
        }

        /// <summary>
        /// Each registration is disposed only if Start created it, so Dispose before Start does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_consumerRegistration != null)
            {
                _consumerRegistration.Dispose();
            }

            if (_responsesRegistration != null)
            {
                _responsesRegistration.Dispose();
            }
        }

        /// <summary>
        /// Returns the first executor whose Accepts is true, or null when none accepts.
        /// </summary>
        private IResponseExecutor FindExecutor(IContentNodeResponse response)
        {
            return ResponseExecutorsList.FirstOrDefault(responseExecutor => responseExecutor.Accepts(response));
        }

        private void HandleRequeueResponse(RequeueResponse requeuedResponse)
        {
            var requeuedRequest = requeuedResponse.RequeuedRequest;
            // The retry count comes from the response metadata and is only copied onto the request
            // here. Example: a count of 4 is resent with 4; a count of 5 is failed.
            var retryCount = requeuedResponse.ResponseMetadata.RetriesAttempt;

            if (retryCount >= MaxAttempts)
            {
                var node = requeuedRequest as IContentNodeRequest;
                if (node != null)
                {
                    // The terminal failure copies the requeue's metadata, connection, engine and
                    // priority and sets ShouldRetry to false. It then goes through
                    // ProcessResponse, so the load balancer is notified and the normal routing
                    // applies.
                    var nodeResponseMessage = new FailureContentNodeResponse(node, new Exception("Exceeded maximum number of retries"))
                    {
                        ResponseMetadata = requeuedResponse.ResponseMetadata,
                        ConnectionId = requeuedResponse.ConnectionId,
                        EngineId = requeuedResponse.EngineId,
                        ConnectionString = requeuedResponse.ConnectionString,
                        ShouldRetry = false,
                        Priority = requeuedResponse.Priority
                    };
                    ProcessResponse(nodeResponseMessage);
                }
                else
                {
                    // Same as the node case, for plain content requests, which end at
                    // ContentRequestService.
                    var responseMessage = new FailureContentResponse(requeuedResponse.RequeuedRequest, new Exception("Exceeded maximum number of retries"))
                    {
                        ResponseMetadata = requeuedResponse.ResponseMetadata,
                        ConnectionId = requeuedResponse.ConnectionId,
                        ConnectionString = requeuedResponse.ConnectionString,
                        EngineId = requeuedResponse.EngineId,
                        ShouldRetry = false,
                        Priority = requeuedResponse.Priority
                    };
                    ProcessResponse(responseMessage);
                }
            }
            else
            {
                if (requeuedRequest != null)
                {
                    // The resend bypasses Process: the priority comes from the requeue response
                    // instead of being raised again, and the load balancer is not notified.
                    requeuedRequest.ResponseMetadata.RetriesAttempt = retryCount;
                    requeuedRequest.Priority = requeuedResponse.Priority;
                    try
                    {
                        _resolutionRabbitTopology.SendRequestToEngine(new Message<IContentRequest>(requeuedRequest));
                    }
                    catch (Exception e)
                    {
                        // Case where connection to the message bus fails: route a failure response
                        // so the request's waiters are completed.
                        var node = requeuedRequest as IContentNodeRequest;
                        if (node != null)
                        {
                            ProcessResponse(new FailureContentNodeResponse(node, e));
                        }
                        else
                        {
                            ProcessResponse(new FailureContentResponse(requeuedRequest, e));
                        }
                    }
                }
                else
                {
                    // A requeue that includes no request can be neither resent nor failed, so it
                    // is only logged.
                    _log.WarnFormat("A requeue response was returned but no request was included to be requeued. RequeuedResponse.RequestId id {0}", requeuedResponse.RequestId, requeuedResponse.LoggingContext());
                }
            }
        }

        public void ProcessResponse(IContentResponse response)
        {
            if (response == null)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.DebugFormat("Received null content response");
                }

                return;
            }

            try
            {
                // Requeues are handled before the load balancer is notified, so the balancer sees
                // one only when a terminal failure is built from it.
                var requeuedResponse = response as RequeueResponse;
                if (requeuedResponse != null)
                {
                    HandleRequeueResponse(requeuedResponse);
                    return;
                }

                _loadBalancer.Notify(response);
                var nodeResponse = response as IContentNodeResponse;
                if (nodeResponse != null)
                {
                    IResponseExecutor responseExecutor = FindExecutor(nodeResponse);
                    if (responseExecutor != null)
                    {
                        responseExecutor.Process(nodeResponse);
                    }
                    else if (_log.IsDebugEnabled)
                    {
                        _log.DebugFormat("Cannot find an executor for content node response with request id {0}, type {1}", nodeResponse.RequestId, nodeResponse.GetType(), nodeResponse.LoggingContext());
                    }
                }
                else
                {
                    // Non-node responses, including FailureContentResponse, are completed by
                    // ContentRequestService.
                    ContentRequestService.Process(response);
                }
            }
            catch (Exception ex)
            {
                // Any exception from routing or from an executor is logged and swallowed here, so
                // it does not reach the consumer callback.
                _log.WarnFormat(ex.GetErrorMessage("Unexpected exception occurred while processing a content response", true), response.LoggingContext());
            }
        }

        public void Start()
        {
            // Both consumers call straight into this instance, and responses can arrive as soon as
            // each registration returns.
            _consumerRegistration = _resolutionRabbitTopology.RegisterSchedulerForResponses((message, info) => ProcessResponse(message.Body));
            _responsesRegistration = _productionRabbitTopology.RegisterSchedulerForReportResponses((message, info) => OnReportResponseReceived(message.Body));
        }

        public void OnReportResponseReceived(ReportProductionResponseMessage message)
        {
            try
            {
                // Report responses skip requeue handling and the load balancer and go only to the
                // first accepting executor; a missing executor is logged as a warning here.
                IResponseExecutor responseExecutor = FindExecutor(message.Response);
                if (responseExecutor != null)
                {
                    responseExecutor.Process(message.Response);
                }
                else
                {
                    _log.WarnFormat("Cannot find an executor for response with request id {0}, type {1}", message.Response.RequestId, message.Response.GetType(), message.Response.LoggingContext());
                }
            }
            catch (Exception ex)
            {
                _log.WarnFormat(ex.GetErrorMessage("Unexpected exception occurred while processing a report response", true), message.Response.LoggingContext());
            }
        }
    }
}
