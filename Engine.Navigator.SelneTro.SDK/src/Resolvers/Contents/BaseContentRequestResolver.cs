/*
 * Wraps the resolution of content requests with logging, timing and failure handling that typed
 * resolvers share. The interface entry point passes the untyped request to the virtual Resolve.
 * That method casts the request to TRequest, calls the derived resolver, then stamps connection,
 * transformation and performance data on the response. Exceptions from the derived resolver become
 * failure responses instead of escaping. Two subclasses route the call either without a sense
 * object or with one cast to a generic object type, and they seal that routing so derived
 * resolvers implement only their own abstract Resolve.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Exceptions;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal abstract class BaseBaseContentRequestResolver<TRequest> : IContentRequestResolver
        where TRequest : BaseContentRequest
    {
        /// <summary>
        /// Logs exceptions caught inside the timed Resolve; the interface entry point logs through
        /// doc.Log instead.
        /// </summary>
        private readonly NPLog _log = NPLogManager.GetLogger(typeof (BaseBaseContentRequestResolver<TRequest>));
        /// <summary>
        /// Copied into ShouldRetry only when a node request fails, so a derived resolver can set it
        /// before throwing to mark that failure as retryable.
        /// </summary>
        protected bool shouldRetry = false;

        protected abstract IContentResponse Resolve(SenseApp doc, TRequest request, IQixClassBase senseObject);

        /// <summary>
        /// Binds to the virtual IContentRequest overload rather than the abstract TRequest one,
        /// because an IContentRequest does not convert implicitly to TRequest.
        /// </summary>
        IContentResponse IContentRequestResolver.Resolve(String connectionString, SenseApp doc, IContentRequest request, IQixClassBase senseObject)
        {
            doc.Log.DebugFormat("Content request {0}: resolution started", request?.RequestId);
            try
            {
                var response = Resolve(doc, request, senseObject);
                // Set here because the inner Resolve never receives the connection string.
                response.ConnectionString = connectionString;

                // Failure responses are still returned to the caller; they are only logged as
                // warnings, with the attached exception when there is one.
                if (response is FailureContentNodeResponse)
                {
                    var failureContentResponse = response as FailureContentNodeResponse;
                    if (failureContentResponse.Exception != null)
                        doc.Log.WarnFormat("Content request {0}: resolution ended unsuccessfully with exception {1}",
                            request?.RequestId, failureContentResponse.Exception);
                    else
                        doc.Log.WarnFormat("Content request {0}: resolution ended unsuccessfully with an unknown exception",
                            request?.RequestId);
                }
                else
                    doc.Log.DebugFormat("Content request {0}: resolution ended successfully", request?.RequestId);

                return response;
            }
            catch (Exception ex)
            {
                doc.Log.WarnFormat("Content request {0}: resolution aborted with exception {1}", request?.RequestId, ex);
                // Logged and rethrown unchanged; errors from the derived resolver were already
                // turned into failure responses, so this mostly sees the NotSupportedException
                // thrown by the no-object subclass.
                throw;
            }
        }

        /// <summary>
        /// The stopwatch starts before the cast, so ProcessingTime covers the whole call, and a
        /// failed cast to TRequest is caught like any other error.
        /// </summary>
        protected virtual IContentResponse Resolve(SenseApp doc, IContentRequest request, IQixClassBase senseObject)
        {
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();

            try
            {
                IContentResponse iContentResponse = this.Resolve(doc, (TRequest) request, senseObject);
                iContentResponse.ConnectionId = request.ConnectionId;
                // TransformationId is copied only when both the request and the response are node
                // types.
                if (((object) request as IContentNodeRequest) != null && ((object) iContentResponse as IContentNodeResponse) != null)
                    ((IContentNodeResponse) iContentResponse).TransformationId = ((IContentNodeRequest) request).TransformationId;
                iContentResponse.Performance.StatsCorrelationId = request.StatsCorrelationId;
                iContentResponse.Performance.ProcessingTime = (int) stopwatch.ElapsedMilliseconds;
                return iContentResponse;
            }
            catch (Exception ex)
            {
                // A CefSharpException is logged at debug level and any other exception at error
                // level; both entries include the document's connection string.
                CefSharpException cefSharpException = ex as CefSharpException;

                if (cefSharpException != null)
                {
                    _log.DebugFormat(@"ERROR : {0} STACK : {1} in CONNECTIONSTRING : {2}", cefSharpException.Message, cefSharpException.StackTrace, doc.GetConnectionString());
                }
                else
                {
                    _log.ErrorFormat(@"ERROR : {0} STACK : {1} in CONNECTIONSTRING : {2}", ex.Message, ex.StackTrace, doc.GetConnectionString()); 
                }
                
                RequestPerformance requestPerformance = new RequestPerformance()
                {
                    StatsCorrelationId = request.StatsCorrelationId,
                    ProcessingTime = (int)stopwatch.ElapsedMilliseconds
                };

                // Only the caught message is kept, in a new Exception, so the original type and
                // stack trace do not reach the response; node requests get a node failure carrying
                // ShouldRetry, others a plain failure.
                IContentResponse failureContentResponse =
                    (request as IContentNodeRequest) != null
                        ? new FailureContentNodeResponse((IContentNodeRequest)request, new Exception(ex.Message))
                            { Performance = requestPerformance, ShouldRetry  = shouldRetry}
                        : new FailureContentResponse(request, new Exception(ex.Message))
                            { Performance = requestPerformance};
                return failureContentResponse;
            }
        }
    }

    internal abstract class BaseContentRequestResolver<TRequest> : BaseBaseContentRequestResolver<TRequest> where TRequest : BaseContentRequest
    {
        public abstract IContentResponse Resolve(SenseApp doc, TRequest request);

        protected sealed override IContentResponse Resolve(SenseApp doc, IContentRequest request, IQixClassBase senseObject)
        {
            // Thrown before the timed try block, so it is not turned into a failure response and
            // instead reaches the entry point, which logs and rethrows it.
            if (senseObject != null)
                throw new NotSupportedException("IGenericObject not supported");

            return base.Resolve(doc, request, null);
        }

        /// <summary>
        /// Drops the sense object, which is always null on this path, and forwards to the
        /// two-argument Resolve.
        /// </summary>
        protected sealed override IContentResponse Resolve(SenseApp doc, TRequest request, IQixClassBase senseObject)
        {
            return this.Resolve(doc, request);
        }
    }


    internal abstract class BaseContentRequestResolver<TRequest, TIGenericObjectType> : BaseBaseContentRequestResolver<TRequest>
        where TRequest : BaseContentRequest
        where TIGenericObjectType : IGenericObject
    {
        protected static void PerformPrintWork(Dictionary<string, object> settings, Action<string> doPrint, string fileName)
        {
        }

        public abstract IContentResponse Resolve(SenseApp doc, TRequest request,  TIGenericObjectType IGenericObject);
        protected sealed override IContentResponse Resolve(SenseApp doc, IContentRequest request, IQixClassBase IGenericObject)
        {
            return base.Resolve(doc, request, IGenericObject);
        }

        protected sealed override IContentResponse Resolve(SenseApp doc, TRequest request, IQixClassBase IGenericObject)
        {
            // This cast runs inside the base class's try block, so an object of the wrong type
            // yields a failure response rather than an exception.
            return this.Resolve(doc, request, (TIGenericObjectType) IGenericObject);
        }
    }
}
