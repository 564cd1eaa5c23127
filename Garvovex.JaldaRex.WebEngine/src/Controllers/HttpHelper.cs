/*
 * Runs controller action bodies inside a ReadCommitted session and turns each result or exception
 * into an HTTP response wrapped in an ActionResponse envelope. For domain data,
 * WithSessionAndErrorHandling nests WithSessionAndMapping inside WithErrorHandling. As a result,
 * the data call and the AutoMapper mapping to the view type share one session, and any failure
 * becomes a status code. GetPage adds sort parsing and page numbering on top of that path.
 * WithSessionErrorHandlingNoRemapping skips the mapping step.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using FluentNHibernate.Conventions;
using NHibernate;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using System.Collections.Generic;
using System.Data;

namespace Garvovex.JaldaRex.WebEngine.Controllers {

    public partial class HttpHelper {

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(HttpHelper));
        /// <summary>
        /// Every wrapper that opens a session goes through this manager, which is also exposed
        /// through SessionManager.
        /// </summary>
        private readonly ISessionManager _sessionManager;
        private readonly IMapper _mapper;

        public HttpHelper(ISessionManager sessionManager, IMapper mapper) {
            _sessionManager = sessionManager;
            _mapper = mapper;
        }

        public ISessionManager SessionManager {
            get {
                return _sessionManager;
            }
        }


        /// <summary>
        /// The resolver receives a zero-based page index, the page size, at most one sort entry and
        /// the search term. Its DataPage&lt;TD&gt; is mapped to PagedResponse&lt;TV&gt;, and a null
        /// result becomes a 404 with the message Id not found.
        /// </summary>
        public HttpResponseMessage GetPage<TV, TD>(HttpRequestMessage request, int page, int count, string orderBy, string term, Func<int, int, IList<KeyValuePair<string, bool>>, string, DataPage<TD>> resolver) {
            return WithSessionAndErrorHandling<PagedResponse<TV>, DataPage<TD>>(request, "Id not found", () => {
                var orderByList = new List<KeyValuePair<string, bool>>();

                if (!string.IsNullOrEmpty(orderBy)) {
                    //if no direction is specified, assume is ascending (+)
                    if (orderBy[0].IsNotAny('+', '-')) {
                        // A bare field name is treated as ascending, so name becomes +name and the
                        // first character can always be dropped below.
                        orderBy = "+" + orderBy;
                    }

                    // The key is the field name without its sign, and the flag is true for
                    // ascending: -date gives (date, false) and +name gives (name, true).
                    orderByList.Add(new KeyValuePair<string, bool>(orderBy.Substring(1), orderBy.IndexOf('+') >= 0));
                }

                //get a page out of the result based on the size we have: the client starts to count from 1 but our pagination schema starts to count from 0
                var result = resolver(page - 1, count, orderByList, term);

                // The page is returned unmapped and is mapped later in the same session; a client
                // page of 0 reaches the resolver as -1.
                return result;
            });
        }

        public HttpResponseMessage WithSessionAndErrorHandling<TV, TD>(HttpRequestMessage request, string notFoundMsg, Func<TD> body) {
            var viewResult = default(TV);
            return WithSessionAndErrorHandling(request, notFoundMsg, body, out viewResult);
        }


        public HttpResponseMessage WithSessionAndErrorHandling<TV, TD>(HttpRequestMessage request, string notFoundMsg, Func<TD> body, out TV viewResult) {
            // Captured by the lambda so the mapped view can also be handed back through
            // viewResult; it stays default(TV) if body or the mapping throws.
            TV view = default(TV);

            var response = WithErrorHandling(request, notFoundMsg, () => {
                // Mapping runs inside the same session as body, so the mapper reads the model
                // while that session is still open; a null view leads to a 404 with notFoundMsg.
                view = WithSessionAndMapping<TV, TD>(body, m => _mapper.Map<TD, TV>(m));
                return view;
            });

            viewResult = view;
            return response;
        }

        public TV WithSessionAndMapping<TV, TD>(Func<TD> body, Func<TD, TV> mapper) {
            TV view = default(TV);
            return _sessionManager.WithSession<TV>(() => {
                var model = body();
                view = mapper(model);
                return view;
            }, IsolationLevel.ReadCommitted);
        }

        public HttpResponseMessage WithSessionErrorHandlingNoRemapping<TV>(HttpRequestMessage request, string notFoundMsg, Func<TV> body, ApiCrudOperation apiCrudOperation = ApiCrudOperation.None, string apiLocationHeader = null) {
            // The body's return value becomes the response result unchanged, with no mapping step.
            return WithErrorHandling(request, notFoundMsg, () => _sessionManager.WithSession(() => body(), IsolationLevel.ReadCommitted), apiCrudOperation, apiLocationHeader);
        }

        /// <summary>
        /// A non-null result gives 200 with code 0, and a null result gives 404 with the NotFound
        /// code. Each caught exception type gets its own status and error code, and the last catch
        /// takes everything else.
        /// </summary>
        public virtual HttpResponseMessage WithErrorHandling<T>(HttpRequestMessage request, string nullMsg, Func<T> body, ApiCrudOperation apiCrudOperation = ApiCrudOperation.None, string locationHeaderApiPath = null) {
            ActionResponse<T> response;

            try {
                response = new ActionResponse<T>();
                response.Result = body();
                // For a non-nullable value type T the result is never null, so such bodies get 200
                // whenever they return.
                if (response.Result != null) {
                    response.Code = 0;
                    return request.CreateResponse(HttpStatusCode.OK, response);
                }
                response.Code = (int)ErrorCode.NotFound;
                // A null nullMsg is sent as an empty message.
                response.Message = nullMsg ?? "";
                return request.CreateResponse(HttpStatusCode.NotFound, response);
            }
            catch (HttpResponseException ex) {
                // A response already built by the body is passed through unchanged.
                return ex.Response;
            }
            catch (LicenseServiceException ex) {

                // This envelope is typed on int rather than T so it can carry ex.Max as its
                // result.
                var innerResponse = new ActionResponse<int> {
                    Code = (int)ex.ExceptionCode,
                    Message = ex.Message,
                    Result = ex.Max
                };

                _log.Error($"License exception serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.MethodNotAllowed, innerResponse);
            }
            catch (ServiceException ex) {
                // The service's own exception code goes to the client, with status 405 as in the
                // license case.
                response = new ActionResponse<T> {
                    Code = (int)ex.ExceptionCode,
                    Message = ex.Message,
                    Result = default(T)
                };
                _log.Error($"Service exception serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.MethodNotAllowed, response);
            }
            catch (System.Security.SecurityException ex) {
                response = new ActionResponse<T> {
                    Code = (int)ErrorCode.SecurityExceptionNotAuthorized,
                    Message = ex.Message,
                    Result = default(T)
                };
                _log.Error($"Security exception serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.Unauthorized, response);
            }
            catch (InvalidOperationException ex) {
                response = new ActionResponse<T> {
                    Code = (int)ErrorCode.General,
                    Message = ex.Message,
                    Result = default(T)
                };
                _log.Error($"Error serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.MethodNotAllowed, response);
            }
            catch (System.IO.FileNotFoundException ex) {
                response = new ActionResponse<T> {
                    Code = (int)ErrorCode.NoTaskFilesFound,
                    Message = ex.Message,
                    Result = default(T)
                };
                _log.Error($"File not found serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.NotFound, response);
            }
            catch (ObjectNotFoundException ex) {
                // A missing NHibernate row gets the same NotFound code and 404 status as a null
                // body result.
                response = new ActionResponse<T> {
                    Code = (int)ErrorCode.NotFound,
                    Message = ex.Message,
                    Result = default(T)
                };
                _log.Error($"Database row not found serving the request {request.RequestUri.AbsoluteUri}", ex);
                return request.CreateResponse(HttpStatusCode.NotFound, response);
            }
            catch (Exception ex) {
                _log.Error($"Exception serving the request {request.RequestUri.AbsoluteUri}", ex);
                // Anything else becomes a 500 through CreateErrorResponse, whose body carries the
                // message and exception instead of an ActionResponse envelope.
                return request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex.Message, ex);
            }
        }
    }
}
