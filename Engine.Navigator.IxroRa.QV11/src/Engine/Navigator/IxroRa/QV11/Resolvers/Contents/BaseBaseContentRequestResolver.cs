/*
 * Resolves a content request against a document, wrapping a typed Resolve that subclasses supply
 * with logging, timing and failure handling. The interface entry point records the document's last
 * update instant, calls the virtual Resolve, throws a cache-invalid exception if the instant
 * changed meanwhile, and then logs success or failure. The virtual Resolve casts the request to
 * TRequest, times the typed call and copies connection, transformation and correlation data onto
 * the response. It turns most exceptions into failure responses instead of throwing them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal abstract class BaseBaseContentRequestResolver<TRequest> : IContentRequestResolver where TRequest : BaseContentRequest
    {
        IContentResponse IContentRequestResolver.Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject)
        {
            doc.Log.DebugFormat("Content request {0}: resolution started", request?.RequestId);

            try
            {
                var lastUpdateInstant = doc.GetLastUpdateInstant();

                IContentResponse response;
                try
                {
                    response = Resolve(doc, request, ixroRaObject);
                }
                finally
                {
                    // This check is in finally, so a changed update instant throws even after a
                    // failed Resolve, and that throw replaces any exception Resolve raised.
                    if (doc.GetLastUpdateInstant(true) != lastUpdateInstant)
                        throw ExceptionManager.NavigatorCacheIsInvalid(doc);
                }

                if (response is FailureContentNodeResponse failureContentNodeResponse)
                {
                    if (failureContentNodeResponse.Exception != null)
                        doc.Log.WarnFormat("Content request {0}: resolution ended unsuccessfully with exception {1}", request?.RequestId, failureContentNodeResponse.Exception);
                    else
                        doc.Log.WarnFormat("Content request {0}: resolution ended unsuccessfully with an unknown exception", request?.RequestId);
                }
                else
                    doc.Log.DebugFormat("Content request {0}: resolution ended successfully", request?.RequestId);

                return response;
            }
            catch (AggregateException e)
            {
                // Flattening unwraps nested aggregates. A single inner exception is rethrown with
                // its original stack; otherwise the first BaseNavigatorException is rethrown, and
                // failing that the aggregate itself. These rethrows leave the try, so the generic
                // catch below does not log them.
                var exception = e.Flatten();
                if (exception.InnerExceptions.Count == 1)
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                var foundingException = exception.InnerExceptions.OfType<BaseNavigatorException>().FirstOrDefault();
                if (foundingException != null)
                    ExceptionDispatchInfo.Capture(foundingException).Throw();
                throw;
            }
            catch (Exception e)
            {
                doc.Log.WarnFormat("Content request {0}: resolution aborted with exception {1}", request?.RequestId, e);
                throw;
            }
        }

        protected virtual IContentResponse Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // A request of another type makes this cast throw InvalidCastException, which
                // lands in the catch below and becomes a failure response.
                var r = Resolve(doc, (TRequest) request, ixroRaObject);
                r.ConnectionId = request.ConnectionId;
                r.ConnectionString = request.ConnectionString;

                // The transformation id is copied only when both the request and the response are
                // content-node types.
                if ((request as IContentNodeRequest) is IContentNodeRequest contentNodeRequest && r is IContentNodeResponse contentNodeResponse)
                    contentNodeResponse.TransformationId = contentNodeRequest.TransformationId;

                r.Performance.StatsCorrelationId = request.StatsCorrelationId;
                r.Performance.ProcessingTime = (int) stopWatch.ElapsedMilliseconds;

                return r;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                throw;
            }
            catch (Exception e)
            {
                // If the navigator process has exited, the error is rethrown as
                // NavigatorDiedException carrying the connection string, not returned as a failure
                // response.
                if (doc.Process.GetHasExitedEx())
                    throw new NavigatorDiedException((ConnectionString) doc.ConnectionString, e);

                // Failure responses carry a new Exception holding only the original message, so
                // its type and stack are lost; the timing covers the time until the failure.
                var performance = new RequestPerformance
                {
                    StatsCorrelationId = request.StatsCorrelationId,
                    ProcessingTime = (int) stopWatch.ElapsedMilliseconds
                };
                if ((request as IContentNodeRequest) is IContentNodeRequest contentNodeRequest)
                {
                    var response = new FailureContentNodeResponse((IContentNodeRequest) request, new Exception(e.Message));
                    response.Performance = performance;
                    return response;
                }
                var failureContentResponse = new FailureContentResponse(request, new Exception(e.Message));
                failureContentResponse.Performance = performance;
                return failureContentResponse;
            }
        }

        protected abstract IContentResponse Resolve(IxroRaDocument doc, TRequest request, IxroRaObject ixroRaObject);
    }
}
