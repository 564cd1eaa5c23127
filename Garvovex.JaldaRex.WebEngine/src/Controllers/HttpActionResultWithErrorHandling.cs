/*
 * Runs a wrapped action and turns its outcome, or any exception it throws, into an HTTP response.
 * The body is invoked once per ExecuteAsync call: a non-null result is executed as is, a null
 * result becomes a 404, and known exception types map to fixed status codes with an
 * ActionResponse<T> body holding a numeric code and the exception message. The logger is a
 * per-type default unless the three-argument constructor is given a non-null one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.WebEngine.Model;
using Task = System.Threading.Tasks.Task;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Wraps an action and implements Error handling behavior during execution stage
    /// </summary>
    public class HttpActionResultWithErrorHandling<T> : IHttpActionResult
    {
        /// <summary>
        /// Invoked inside ExecuteAsync's try block, so exceptions thrown while building the result
        /// are caught and mapped.
        /// </summary>
        private readonly Func<IHttpActionResult> _body;
        private readonly string _nullMsg;
        private readonly HttpRequestMessage _request;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(HttpActionResultWithErrorHandling<T>));

        /// <summary>
        /// Constructs a new instance of an action result with error handling
        /// </summary>
        /// <param name="request">Http Request message</param>
        /// <param name="body">Function that wraps over the action</param>
        public HttpActionResultWithErrorHandling(HttpRequestMessage request, Func<IHttpActionResult> body)
            : this(request, body, null)
        {
        }

        /// <summary>
        /// Constructs a new instance of an action result with error handling
        /// </summary>
        /// <param name="request">Http Request message</param>
        /// <param name="body">Function that wraps over the action</param>
        /// <param name="log">Logger</param>
        public HttpActionResultWithErrorHandling(HttpRequestMessage request, Func<IHttpActionResult> body, NPLog log)
        {
            _request = request;
            _body = body;

            // A null logger keeps the per-type default set in the field initializer.
            if (log != null)
                _log = log;
        }

        #region IHttpActionResult Members

        /// <summary>
        /// Executes the action
        /// </summary>
        /// <param name="cancellationToken">Cancellation token</param>
        /// <returns>A http response</returns>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            ActionResponse<T> pr = null;
            HttpResponseMessage response = null;

            try
            {
                // A null result means nothing was found and is answered with 404 and default(T),
                // which is null for reference types.
                var result = _body();
                // Explicit 404 check
                if (result == null)
                {
                    response = _request.CreateResponse(HttpStatusCode.NotFound, default(T));
                }
                else
                {
                    // The task is returned directly, so faults that surface only inside it are not
                    // caught by the handlers below.
                    return result.ExecuteAsync(cancellationToken);
                }
            }
            catch (HttpResponseException e)
            {
                // The exception already carries a complete response, which is passed through
                // unchanged.
                response = e.Response;
            }
            catch (ServiceException se)
            {
                // The service's own exception code becomes the body code, while the HTTP status is
                // always 405.
                pr = new ActionResponse<T>
                {
                    Code = (int)se.ExceptionCode,
                    Message = se.Message,
                    Result = default(T)
                };

                _log.Error(String.Format("Service exception serving the request {0}", _request.RequestUri.AbsoluteUri), se);
                response = _request.CreateResponse(HttpStatusCode.MethodNotAllowed, pr);
            }
            catch (SecurityException se)
            {
                // Security failures get the fixed code 401010 and status 401.
                pr = new ActionResponse<T>
                {
                    Code = 401010,
                    Message = se.Message,
                    Result = default(T)
                };

                _log.Error(String.Format("Security exception serving the request {0}", _request.RequestUri.AbsoluteUri), se);
                response = _request.CreateResponse(HttpStatusCode.Unauthorized, pr);
            }
            catch (InvalidOperationException ioe)
            {
                // Also catches subclasses such as ObjectDisposedException, giving them code 405000
                // and status 405.
                pr = new ActionResponse<T>
                {
                    Code = 405000,
                    Message = ioe.Message,
                    Result = default(T)
                };

                _log.Error(String.Format("Error serving the request {0}", _request.RequestUri.AbsoluteUri), ioe);
                response = _request.CreateResponse(HttpStatusCode.MethodNotAllowed, pr);
            }
            catch (FileNotFoundException fnfe)
            {
                // Missing files are reported as 404 with code 405020, unlike a null result, which
                // carries no ActionResponse body.
                pr = new ActionResponse<T>
                {
                    Code = 405020,
                    Message = fnfe.Message,
                    Result = default(T)
                };

                _log.Error(String.Format("File not found serving the request {0}", _request.RequestUri.AbsoluteUri), fnfe);
                response = _request.CreateResponse(HttpStatusCode.NotFound, pr);
            }
            catch (Exception e)
            {
                // Any other exception is logged and returned as 500, with the exception handed to
                // CreateErrorResponse.
                _log.Error(String.Format("Uncaught exception serving the request {0}", _request.RequestUri.AbsoluteUri), e);
                response = _request.CreateErrorResponse(HttpStatusCode.InternalServerError, e.Message, e);
            }

            // Every path that was caught or returned null reaches here with response already set.
            return Task.FromResult(response);
        }
        #endregion
    }
}
