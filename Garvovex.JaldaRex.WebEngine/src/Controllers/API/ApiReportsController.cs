using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using QueryFilter = Garvovex.JaldaRex.WebEngine.Model.QueryFilter;
using Report = Garvovex.JaldaRex.Repo.Model.Report;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    [ApiAuthorize]
    [RoutePrefix("api/v1/reports")]
    public class ApiReportsController : ApiController
    {
        /// <summary>
        /// Session and error handling for the single-report endpoint.
        /// </summary>
        readonly ApiHttpHelper _httpHelper;
        readonly ApiCrudPagedController<ApiReport, Report> _pagedController;
        readonly OnDemandPagedController<ApiReport, Report> _pagedDistinctController;
        /// <summary>
        /// Only these sort fields are accepted by the list endpoint.
        /// </summary>
        readonly List<string> _allowedOrderbyStrings = new List<string> { "created", "title" };
        private IReportService _reportService;

        public ApiReportsController(
          IReportService service,
          ApiCrudPagedController<ApiReport, Report>.Factory crudPagedControllerFactory,
          ApiHttpHelper httpHelper,
          OnDemandPagedController<ApiReport, Report>.ActionFactory pagedControllerFactory)
        {
            _httpHelper = httpHelper;
            _pagedController = crudPagedControllerFactory(service);

            // The document-filtered list pages over the service's on-demand data list instead of
            // the generic CRUD list.
            _pagedDistinctController = pagedControllerFactory(service.GetOnDemandDataList);
            _reportService = service;
        }

        /// <summary>
        ///   Gets the list of enabled and On-Demand enabled reports.
        /// </summary>
        /// <remarks>
        ///   Returns the list of reports that the calling user is authorized to view.
        ///
        ///   The response includes the title and other details about each report. The list can be
        ///   filtered by a particular app, and is sorted in the order specified by the `sort` parameter.
        /// </remarks>
        /// <param name="sort">
        ///   A comma separated list of fields to be used for sorting the reports. Allowed field
        ///   values are "title" and "created". Fields can be prefixed by "+" and "-" to indicate,
        ///   respectively, ascending and descending order.
        ///
        ///   Usage example: /reports?sort=+title,-created
        /// </param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="appId">The ID of the app to filter on.</param>
        /// <response code="200">Success. A paginated list of reports is returned.</response>
        /// <response code="400">Parameters of the query string are malformed.</response>
        [HttpGet]
        [Route("")]
        [SwaggerOperation(Tags = new[] { "Reports" })]
        [SwaggerSummary("Gets the list of enabled and On-Demand enabled reports.")]
        [SwaggerDescription("Returns the list of reports that the calling user is authorized to view.\n\nThe response includes the title and other details about each report. The list can be filtered by a particular app, and is sorted in the order specified by the `sort` parameter.")]
        [SwaggerParameter("sort", "A comma separated list of fields to be used for sorting the reports. Allowed field values are \"title\" and \"created\". Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /reports?sort=+title,-created")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("appId", "The ID of the app to filter on.", null)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiReport>>), Description = "Success. A paginated list of reports is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "Parameters of the query string are malformed.")]
        public HttpResponseMessage Get(string offset = "0", string limit = "50", string sort = "", string appId = null, string docUrl= "")
        {
            //We have to filter reports that are disabled and can not be launched from hub
            QueryFilter isEnabled = new QueryFilter() { Field = "Enabled", Type = QueryFilterFieldType.Boolean, Op = QueryFilterOperation.Equals, Value = "true" };

            //We have to filter reports that are disabled and can not be launched from hub
            QueryFilter isOnDemandEnabled = new QueryFilter() { Field = "OnDemandEnabled", Type = QueryFilterFieldType.Boolean, Op = QueryFilterOperation.Equals, Value = "true" };

            //We have to filter reports that have disabled apps
            QueryFilter isAppEnabled = new QueryFilter() { Field = "IsAppEnabledFilter", Type = QueryFilterFieldType.Boolean, Op = QueryFilterOperation.Equals, Value = "true" };

            if (docUrl.IsNotEmpty())
            {
                var serverUrl = docUrl.Split(new[] {"//"}, StringSplitOptions.RemoveEmptyEntries)[1];
                // Takes the first path segment, "hub" in the example above; the value is not used
                // later in this method.
                var server = serverUrl.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)[0];
                var query = docUrl.Split(new[] { '?' }, StringSplitOptions.RemoveEmptyEntries)[1];
                var arreglos = query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                // Everything after the first '=' of the matching parameter, up to the next '=',
                // becomes the document name, so "document=a%5Cb.qvw" gives "a%5Cb.qvw".
                var docName = arreglos.Single(x => x.StartsWith("document")).Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries)[1];
                // Decoding here turns "a%5Cb.qvw" into "a\b.qvw" before the slash rewrite below
                // runs on it.
                docName = WebUtility.UrlDecode(docName);

                // We have to filter the reports by the apps whose data connections point to the document
                var filter = new QueryFilter[] {
                            QueryFilter.CreateQueryFilterForNestedProperties(docName, QueryFilterOperation.Like, QueryFilterFieldType.String, "App", "DataConnections", "ConnectionString"),
                            isOnDemandEnabled,
                            isEnabled,
                            QueryFilter.CreateQueryFilterForNestedProperties("true", QueryFilterOperation.Equals, QueryFilterFieldType.Boolean, "App", "Enabled"),
                        };

                // Backslashes are rewritten to forward slashes, so "a\b.qvw" is matched as
                // "a/b.qvw"; this depends on filter[0] being the nested ConnectionString filter,
                // so keep it first in the array.
                filter[0].Value = filter[0].Value.Replace("\\", "/");

                // Matching through App.DataConnections can produce one row per matching
                // connection, so this path goes through the on-demand list built from
                // GetOnDemandDataList rather than the plain paged list.
                return this._pagedDistinctController.GetDataList(Request, offset, limit, sort, _allowedOrderbyStrings, appId, filter);
            }

            // Without a document URL only the OnDemandEnabled and Enabled filters are applied;
            // isAppEnabled is built above but neither path passes it.
            return _pagedController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, appId, new[] { isOnDemandEnabled, isEnabled });
        }


        /// <summary>
        ///   Gets details about a specific report.
        /// </summary>
        /// <remarks>
        ///   Returns the details about the specified report specified by the `reportId` parameter.
        /// </remarks>
        /// <param name="reportId">The report ID.</param>
        /// <response code="200">Success. The report details are returned.</response>
        /// <response code="400">The report ID is malformed.</response>
        /// <response code="403">
        ///   The user is not authorized to view the report, or the report is disabled.
        /// </response>
        /// <response code="404">ID not found. The report does not exist.</response>
        [HttpGet]
        [Route("{reportId}")]
        [SwaggerOperation(Tags = new[] { "Reports" })]
        [SwaggerSummary("Gets details about a specific report.")]
        [SwaggerDescription("Returns the details about the specified report specified by the `reportId` parameter.")]
        [SwaggerParameter("reportId", "The report ID.", null)]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiReport>), Description = "Success. The report details are returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The report ID is malformed.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The user is not authorized to view the report, or the report is disabled.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "ID not found. The report does not exist.")]
        public HttpResponseMessage Get(string reportId)
        {
            // Returning null from the lambda yields the "Id not found" response, while a thrown
            // ServiceException is mapped by the helper according to its code.
            return _httpHelper.WithSessionAndErrorHandling<ApiReport, Report>(
                Request,
                "Id not found",
                () =>
                {
                    Guid reportGuid;
                    if (!Guid.TryParse(reportId, out reportGuid))
                    {
                        throw new ServiceException("Given Id is not a valid GUID",
                            ServiceExceptionCode.MalformedParameters);
                    }

                    var report = _reportService.Get(reportGuid);

                    // A report that is not On-Demand enabled is reported as not found rather than
                    // forbidden.
                    if (report == null || !report.OnDemandEnabled)
                    {
                        return null;
                    }

                    // This check runs after the null and On-Demand checks, so only an existing
                    // On-Demand report that is disabled gets the disabled error.
                    if (!report.Enabled)
                    {
                        throw new ServiceException("Report is disabled", ServiceExceptionCode.DisabledReport);
                    }
                    return report;
                });
        }
    }
}
