/*
 * Serves the on-demand request API under api/v1/ondemand: listing, reading, downloading, queuing,
 * deleting and aborting requests. Every action hands a lambda to an ApiHttpHelper wrapper together
 * with the incoming Request and a fallback message, and the lambda calls the on-demand service.
 * Request IDs are converted to Guid inside those lambdas, so a malformed ID fails within the
 * wrapper rather than before it. GetResult and Post also write into captured locals from inside
 * the lambda and read them after the wrapper returns. GetResult uses this to send a file in place
 * of the wrapper's message, and Post uses it to add a Location header and switch the status code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;
using Garvovex.JaldaRex.Common;
using Garvovex.Printing.Filters;
using Filter = Garvovex.Printing.Filters.Filter;
using QueryFilter = Garvovex.JaldaRex.Repo.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    [ApiAuthorize]
    [RoutePrefix("api/v1/ondemand")]
    public class ApiOnDemandController : ApiController
    {
        /// <summary>
        /// Prefix for the Location header that Post adds; the new request's Guid is appended
        /// directly, so it must keep its trailing slash and has no leading slash.
        /// </summary>
        private const string RequestsPath = "api/v1/ondemand/requests/";

        private const string LocationHeader = "Location";

        private readonly ApiHttpHelper _httpHelper;
        private readonly IOnDemandService _onDemandService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IDataConnectionService _connectionService;
        private readonly ISessionManager _sessionManager;

        /// <summary>
        /// Whitelist handed to ApiParametersHelper for validating the sort fields in GetList; a
        /// field outside this list is left to that helper to handle.
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string>
            {
                "created",
                "title"
            };

        public ApiOnDemandController(ApiHttpHelper httpHelper, IOnDemandService onDemandService,
                                     IAuthenticationService authenticationService, IDataConnectionService connectionService, ISessionManager sessionManager)
        {
            _httpHelper = httpHelper;
            _onDemandService = onDemandService;
            _authenticationService = authenticationService;
            _connectionService = connectionService;
            _sessionManager = sessionManager;
        }

        [HttpGet]
        [Route("requests")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Gets the list of On-Demand requests.")]
        [SwaggerDescription("Returns the list of statuses of all the On-Demand requests queued by the calling user. The list can be filtered by a particular app or report. The list is sorted in the order specified by the `sort` parameter.")]

        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]

        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]

        [SwaggerParameter("sort", "A comma separated list of fields to be used for sorting the requests. Allowed field values are \"name\" and \"created\".\nFields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /requests?sort=+name,-created")]
        [SwaggerParameter("appId", "The ID of the app to filter on.")]
        [SwaggerParameter("reportId", "The ID of the report to filter on.")]

        [SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of request statuses is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiOnDemandRequestStatus>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "The string of query parameters is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        public HttpResponseMessage GetList(string offset = "0", string limit = "50", string sort = "",
            string appId = "", string reportId = "", string tags = "", RequestSourceType sourceType = RequestSourceType.API)
        {
            // The first type argument is the API shape declared for the response and the second is
            // the shape the lambda returns, a page of repository OnDemandRequest items.
            return _httpHelper.WithSessionAndErrorHandling<ApiPagedResponse<ApiOnDemandRequestStatus>, ApiPagedResponse<OnDemandRequest>>(Request, "", () =>
            {
                int parsedOffset, parsedLimit;
                Guid? parsedAppId, parsedReportId;
                IList<KeyValuePair<string, bool>> orderby;
                // Converts the raw query strings in one call: offset and limit to ints, sort to
                // (field, ascending) pairs checked against _allowedOrderbyStrings, and the app and
                // report strings to nullable Guids.
                ApiParametersHelper.GetParametersInTheRightForm(offset, limit, sort, _allowedOrderbyStrings, appId, reportId, out parsedOffset, out parsedLimit, out orderby, out parsedAppId, out parsedReportId);

                // Restricts the list to one request origin by comparing the RequestSourceType
                // column with the enum name; with the default argument the value is "API", so
                // requests from other sources are left out unless sourceType is given.
                var sourceFilter = new QueryFilter
                {
                    Field = "RequestSourceType",
                    Op = QueryFilterOperation.Equals,
                    Value = sourceType.ToString(),
                    Type = QueryFilterFieldType.Enum
                };
                // Paging, ordering, the optional app/report IDs and the source filter all go to
                // the service in one query; page.Result holds the slice and page.Total the full
                // match count.
                var page = _onDemandService.GetDataList(parsedOffset, parsedLimit, orderby, parsedAppId, parsedReportId, sourceFilter); 

                // Limit and Offset are converted again from the original strings rather than taken
                // from the parsed values, and TotalItems gives the count before paging.
                return new ApiPagedResponse<OnDemandRequest>
                {
                    Items = page.Result.ToArray(),
                    TotalItems = page.Total,
                    Limit = Convert.ToInt32(limit),
                    Offset = Convert.ToInt32(offset)
                };
            });
        }

        [HttpGet]
        [Route("requests/{requestId}")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Gets details about a specific On-Demand request.")]
        [SwaggerDescription("Returns details about the On-Demand request specified by `requestID` and queued by the current user.")]

        [SwaggerResponse(HttpStatusCode.OK, "Success. Details about the specified On-Demand request are returned.", typeof(ApiHttpHelper.ApiResponse<ApiOnDemandRequestStatus>))]

        [SwaggerResponse(HttpStatusCode.NotFound, "The request does not exist or has expired.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The request ID is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("requestId", "The request ID.")]
        public HttpResponseMessage Get([FromUri]string requestId)
        {
            // The service call's return value becomes the response body, and "Request not found"
            // is the message passed to the wrapper.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Request not found", () => 
                _onDemandService.GetRequestIfExists(_httpHelper.ConvertToGuid(requestId), true));
        }

        [HttpGet]
        [Route("requests/{requestId}/result")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Gets the result of a specific On-Demand request.")]
        [SwaggerDescription("Returns the result of the On-Demand request specified by the `requestID` parameter.\n\nCurrently, only requests of type \"report\" are supported. If the request exists but is of type \"task\", this method returns a 404 error.\n\nThe content-type depends on the report output format specified in the original request. It can be one of:\n\n- application/msword\n- application/vnd.openxmlformats-officedocument.wordprocessingml.document\n- application/vnd.ms-word.document.macroEnabled.12\n- application/vnd.ms-excel\n- application/vnd.openxmlformats-officedocument.spreadsheetml.sheet\n- application/vnd.ms-excel.sheet.macroEnabled.12\n- application/vnd.ms-powerpoint\n- application/vnd.openxmlformats-officedocument.presentationml.presentation\n- application/vnd.ms-powerpoint.presentation.macroEnabled.12\n- application/pdf\n- image/png\n- image/jpeg\n- image/tiff\n- image/bmp\n- text/csv\n- text/plain")]

        [SwaggerResponse(HttpStatusCode.OK, "Success. The binary result file (base64 encoded) of the request (of type \"report\") is returned.")]

        [SwaggerResponseHeader(HttpStatusCode.OK, "Content-Type", "The MIME type of the generated report (see above).")]
        [SwaggerResponseHeader(HttpStatusCode.OK, "Content-Disposition", "Always: \"attachment; filename=TheReportName.ext;\".")]

        [SwaggerResponse(HttpStatusCode.BadRequest, "The ID of the request is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "One of the following errors has occurred:\n- Not found.\n- The type of the request was \"task\", the request ID does not exist, or the request has expired.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("requestId", "The request ID.")]
        public object GetResult([FromUri]string requestId)
        {
            // Set only when the lambda gets as far as opening the report stream; a null value
            // after the wrapper returns means the helper's response must be sent instead.
            FileResult result = null;

            var res = _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Request not found", () =>
            {
                // The return value of this lookup is discarded, so the call matters only for any
                // exception it raises before the stream is requested.
                _onDemandService.GetRequestIfExists(_httpHelper.ConvertToGuid(requestId), false);
                string contentType;
                // The requestId string is converted to a Guid a second time here, and the service
                // fills contentType through the out parameter so it can be set on the FileResult.
                var reportStream = _onDemandService.GetReportStream(_authenticationService.GetCurrentUserId(),
                    _httpHelper.ConvertToGuid(requestId), false, out contentType);

                // The file is passed out through the captured local, and the lambda returns null,
                // so the wrapper's own message carries no file content.
                result = new FileResult(reportStream, contentType);
                return (FileResult)null;
            });

            // A non-null result means the stream was obtained, so the FileResult is returned in
            // its place; this is why the method's return type is object, since it yields either an
            // HttpResponseMessage or a FileResult.
            if (result == null)
                return res;

            return result;
        }

        [HttpPost]
        [Route("requests")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Queues a new On-Demand request.")]
        [SwaggerDescription("This endpoint queues a new report generation request.\nUse the returned request ID to get the status of this request and to download the report upon completion.\nNote that Garvovex Sense selections specified in the On-Demand request must be of type string or numeric; evaluated formulas are not supported.")]

        [SwaggerResponseHeader(HttpStatusCode.Accepted, LocationHeader, "The API path to query for the request.")]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted. The request has been queued. The status of the request is returned.", typeof(ApiHttpHelper.ApiResponse<ApiOnDemandRequestStatus>))]
        [SwaggerResponseRemoveDefaults]
        
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The request syntax is malformed.\n- A report with the specified ID does not exist.\n- A Garvovex entity report was requested, but the specified entity ID is not defined or does not exist.\n- The requested output format is not supported by the requested report.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]

        [SwaggerResponse(HttpStatusCode.Forbidden, "One of the following errors has occurred:\n- The user is not authorized to run an On-Demand request.\n- On-Demand requests are not enabled for this report.\n- The report is disabled.", typeof(ApiHttpHelper.ApiErrorResponse))]
        
        [SwaggerParameter("request", "The request to add to the queue.")]
        public HttpResponseMessage Post([FromBody]ApiOnDemandRequest request)
        {
            // Filled inside the lambda once the service has created the request, then read after
            // the wrapper returns to build the Location header; it stays Guid.Empty if creation
            // throws.
            var returnGuid = Guid.Empty;
            var res = _httpHelper.WithSessionAndErrorHandling<ApiOnDemandRequestStatus, OnDemandRequest>(Request, "Request not found", () =>
            {
                // Runs before any field of request is read, so the wrapper deals with malformed
                // bodies before the dereferences below.
                _httpHelper.CheckMalformedOnDemandRequest(request);

                // A null Filters or AdditionalFilters gives an empty list. Each entry goes through
                // Guid.Parse, so a single string that is not a Guid throws inside the wrapper.
                var additionalFilters = request.Filters is object && request.Filters.AdditionalFilters is object ?
                    request.Filters.AdditionalFilters.Select(Guid.Parse).ToList() :
                    new List<Guid>();

                // Blank or whitespace-only bookmarks become null, so later code sees either a real
                // bookmark name or nothing.
                var mappingBookmark = request.Filters is object && !string.IsNullOrWhiteSpace(request.Filters.InitialBookmark) ? request.Filters.InitialBookmark : null;

                var selections = new List<Filter>();

                // Selections are used only if every entry has a non-empty FieldName; one entry
                // without a name makes the whole set be skipped, and no connection lookup happens
                // in that case.
                if (request.Selections != null && request.Selections.IsNotEmpty() && request.Selections.All(s => s.FieldName != null && s.FieldName.IsNotEmpty()))
                {
                    // ConnectionId is converted and looked up only when there are selections to
                    // map, so a request with no selections needs no connection.
                    var connectionGuid = _httpHelper.ConvertToGuid(request.ConnectionId);
                    var connection = _connectionService.Get(connectionGuid);

                    if (connection is null)
		                throw new ApiException(HttpStatusCode.NotFound, "A connection with the given id does not exist");

                    // Each selection becomes a printing Filter tied to the connection Guid, and
                    // conversions that yield null are dropped instead of being passed to
                    // FilterSequence.
                    selections.AddRange(request.Selections.Select(selection => ApiParametersHelper.ToPrintingFilter(selection, connectionGuid)).Where(f => f is object));
                }
                // Built even when selections is empty, so the service always gets a
                // FilterSequence, which also carries the same bookmark passed separately below.
                var selectionEngine = new FilterSequence(selections, mappingBookmark);

                var retVal = _onDemandService.CreateOnDemandApiRequest(_authenticationService.GetCurrentUserId(),
                    request.Config.ReportId, request.Config.OutputFormat, additionalFilters, selectionEngine, mappingBookmark);
                returnGuid = retVal.Id;
                // Flushes the current session before the lambda returns, so pending changes from
                // creating the request are written while still inside the wrapper's error
                // handling.
                _sessionManager.GetCurrentSession().Flush();

                return retVal;
            });

            // Only a 200 from the wrapper counts as success. For example, a new request with Guid
            // g gets Location "api/v1/ondemand/requests/g" and its status changed to 202 Accepted,
            // while error responses keep their status and get no header.
            if (res.StatusCode == HttpStatusCode.OK)
            {
                res.Headers.Add(LocationHeader, RequestsPath + returnGuid);
                res.StatusCode = HttpStatusCode.Accepted;
            }
            return res;
        }

        [HttpDelete]
        [Route("requests/{requestId}")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Stops and deletes the specified On-Demand request.")]
        [SwaggerDescription("Stops and deletes the On-Demand request specified by the `reqeustID` parameter. Its status is set to \"aborted\".")]

        [SwaggerResponse(HttpStatusCode.OK, "Success. The On-Demand request has been deleted.", typeof(ApiHttpHelper.ApiResponse<ApiOnDemandRequestStatus>))]

        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to delete the On-Demand request.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The request does not exist or has expired.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The request ID is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("requestId", "The request ID.")]
        public HttpResponseMessage Delete(string requestId)
        {
            // Whatever DeleteRequest returns becomes the response body, and any exception from it
            // or from the Guid conversion is handled by the wrapper.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Request not found", () => 
                _onDemandService.DeleteRequest(_httpHelper.ConvertToGuid(requestId)));
        }

        [HttpPatch]
        [Route("requests/{requestId}")]
        [SwaggerOperation(Tags = new[] { "On-Demand" })]
        [SwaggerSummary("Updates the status of the specified request. Currently, the only supported operation is updating the status field to \"aborted\".")]
        [SwaggerDescription("Aborts an existing On-Demand request. The request is removed from the queue and stopped if it is running.\nRequest status is set to \"aborted\".")]

        [SwaggerResponse(HttpStatusCode.OK, "Success. Details about the patched On-Demand request are returned.", typeof(ApiHttpHelper.ApiResponse<ApiOnDemandRequestStatus>))]

        [SwaggerResponse(HttpStatusCode.NotFound, "The request does not exist or has expired.", typeof(ApiHttpHelper.ApiErrorResponse))]

        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to abort the On-Demand request.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The ID of the request is malformed or the patch body is malformed. Currently, only patching the status to \"aborted\" is supported.", typeof(ApiHttpHelper.ApiErrorResponse))]

        [SwaggerParameter("requestId", "The request ID.")]
        [SwaggerParameter("status", "The status patch.")]
        public HttpResponseMessage Patch(string requestId, ApiOnDemandRequestStatusPatch status)
        {
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Request not found", () =>
            {
                // The body must be present with a status of "aborted" in any letter case
                // ("Aborted" passes). A null body, a null status or any other value gives a 400
                // before the ID is converted.
                if (status == null || status.Status == null || status.Status.ToLowerInvariant() != "aborted")
                    throw new ApiException(HttpStatusCode.BadRequest,
                        "Request is malformed, only patch to status: \"aborted\" is allowed.");

                // The ID is converted only after the body has been validated, so a request that
                // has both a bad body and a bad ID reports the body error.
                return _onDemandService.AbortRequest(_httpHelper.ConvertToGuid(requestId));
            });
        }
    }
}
