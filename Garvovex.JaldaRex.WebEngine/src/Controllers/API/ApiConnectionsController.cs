using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Swashbuckle.Swagger.Annotations;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.WebEngine.Swagger;
using DataConnection = Garvovex.JaldaRex.Repo.Model.DataConnection;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// Connections Controller
    /// </summary>
    [RoutePrefix("api/v1/connections")]
    [ApiAuthorize]
    public class ApiConnectionsController : ApiController
    {
        private readonly ApiCrudPagedController<ApiDataConnection, DataConnection> _crudController;
        private readonly IDataConnectionService _service;
        private readonly ApiHttpHelper _apiHttpHelper;

        /// <summary>
        /// Sorting is allowed only on these two fields.
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string>
        {
            "created",
            "name"
        };

        /// <summary>
        /// Instantiates an ApiConnectionController Class
        /// </summary>
        public ApiConnectionsController(ApiCrudPagedController<ApiDataConnection, DataConnection>.Factory crudControllerFactory, IDataConnectionService service, ApiHttpHelper helper)
        {
            // The service is stored directly as well, because reload and abort call operations
            // that the generic CRUD controller does not expose.
            _service = service;
            _crudController = crudControllerFactory.Invoke(service);
            _apiHttpHelper = helper;
        }

        /// <summary>
        /// A paginated list of connections
        /// </summary>
        /// <remarks>Returns the list of connections. The list can be filtered by a particular app, and is sorted in the order specified by the `sort` parameter.</remarks>
        /// <response code="200">Success. A paginated list of connections is returned.</response>
        /// <response code="400">The specified ID is not a valid GUID.</response>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="sort">A comma separated list of fields to be used for sorting the connections. Allowed field values are &amp;#39;name&amp;#39; and &amp;#39;created&amp;#39;.
        /// Fields can be prefixed by &amp;#39;+&amp;#39; and &amp;#39;-&amp;#39; to indicate, respectively, ascending and descending order.
        /// Usage example: /connections?sort=+name,-created</param>
        /// <param name="appId">The ID of the app to filter on.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiDataConnection>>), Description = "Success. A paginated list of connections is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The specified ID is not a valid GUID.")]
        [SwaggerOperation(Tags = new[] {"Connections"})]
        [SwaggerParameter("sort", "A comma separated list of fields to be used for sorting the connections. Allowed field values are \"name\" and \"created\". Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /connections?sort=+name,-created")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("appId", "The ID of the app to filter on.")]
        [SwaggerSummary("Gets the list of connections.")]
        [SwaggerDescription("Returns the list of connections. The list can be filtered by a particular app, and is sorted in the order specified by the `sort` parameter.")]
        [Route]
        [HttpGet]
        public HttpResponseMessage GetList(string offset = "0", string limit = "50", string sort = "", string appId = null)
        {
            // With no appId, connections from every app are listed.
            return _crudController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, appId);
        }

        /// <summary>
        /// Gets a specific connection.
        /// </summary>
        /// <remarks>Returns the connection specified by the `id` parameter.</remarks>
        /// <response code="200">Success. The specified connection is returned.</response>
        /// <response code="400">The specified ID is not a valid GUID.</response>
        /// <response code="404">A connection with the specified ID was not found.</response>
        /// <param name="id">The ID of the connection.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiDataConnection>),  Description = "Success. The specified connection is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse),
            Description = "The specified ID is not a valid GUID.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(ApiHttpHelper.ApiErrorResponse),
            Description = "A connection with the specified ID was not found.")]
        [SwaggerOperation(Tags = new[] { "Connections" })]
        [SwaggerSummary("Gets a specific connection.")]
        [SwaggerDescription("Returns the connection specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the connection.")]
        [Route("{id}")]
        [HttpGet]
        public HttpResponseMessage Get(string id)
        {
            return _crudController.Get(Request, id);
        }

        /// <summary>
        ///  Reloads metadata for a specific connection
        /// </summary>
        /// <remarks>Reloads metadata for the connection specified by the `id` parameter.</remarks>
        /// <response code="200">Success. The specified connection is returned.</response>
        /// <response code="400">The specified ID is not a valid GUID.</response>
        /// <response code="403">The user is not authorized to reload metadata for this connection.</response>
        /// <response code="404">A connection with the specified ID was not found.</response>
        /// <param name="id">The ID of the connection.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiDataConnection>), Description = "Success. The specified connection is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The specified ID is not a valid GUID.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The user is not authorized to reload metadata for this connection.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "A connection with the specified ID was not found.")]
        [SwaggerOperation(Tags = new[] { "Connections" })]
        [SwaggerSummary("Reloads metadata for a specific connection.")]
        [SwaggerDescription("Reloads metadata for the connection specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the connection.")]
        [Route("{id}/reload")]
        [HttpPost]
        public HttpResponseMessage Reload(string id)
        {
            // The id is converted outside the error-handling wrapper, so a malformed id throws
            // before the wrapper can map it to an error response.
            var connectionId = _apiHttpHelper.ConvertToGuid(id);
            // The captured local is assigned inside the lambda but never read; the lambda's return
            // value is what gets mapped into the response.
            DataConnection connection = null;

            // Starts the metadata reload and returns the connection, which is mapped to
            // ApiDataConnection inside a session with error handling.
            return _apiHttpHelper.WithSessionAndErrorHandling<ApiDataConnection, DataConnection>(Request, "", () => connection = _service.RunGenerateCacheTask(connectionId, false));
        }

        /// <summary>
        /// Aborts all reload metadata for a specific connection.
        /// </summary>
        /// <remarks>Aborts all running reload metadata for the connection specified by the `id` parameter.</remarks>
        /// <response code= "200">Success. The specified connection is returned.</response>
        /// <response code= "400">The ID of the connection is malformed or the patch body is malformed. Currently, only patching the status to &amp;quot;aborted&amp;quot; is supported.</response>
        /// <response code= "403">The user is not authorized to reload metadata for this connection.</response>
        /// <response code= "404">A connection with the specified ID was not found.</response>
        /// <param name="id">The ID of the connection.</param>
        /// <param name="status">The status patch.</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiDataConnection>), Description = "Success. The specified connection is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse),
            Description = "The ID of the connection is malformed or the patch body is malformed. Currently, only patching the status to \"aborted\" is supported.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, Type = typeof(ApiHttpHelper.ApiErrorResponse),
            Description = "The user is not authorized to reload metadata for this connection.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(ApiHttpHelper.ApiErrorResponse),
            Description = "A connection with the specified ID was not found.")]
        [SwaggerOperation(Tags = new[] { "Connections" })]
        [SwaggerSummary(
            "Aborts all reload metadata for a specific connection. This is requested by setting the status field to \"aborted\".")]
        [SwaggerDescription("Aborts all running reload metadata for the connection specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the connection.")]
        [SwaggerParameter("status", "The status patch.")]
        [Route("{id}/reload")]
        [HttpPatch]
        public HttpResponseMessage AbortReload(string id, ApiDataConnectionStatusPatch status)
        {
            // Assigned inside the lambda only to mirror Reload; the returned connection is what
            // becomes the response.
            DataConnection connection = null;

            return _apiHttpHelper.WithSessionAndErrorHandling<ApiDataConnection, DataConnection>(Request, "",
                () =>
                {
                    // Unlike Reload, the id is converted inside the wrapper, so a malformed id
                    // yields an error response produced by the wrapper.
                    var connectionId = _apiHttpHelper.ConvertToGuid(id);

                    // Only "aborted", in any letter case, is accepted; a null body, a null status,
                    // or any other value is rejected as 400.
                    if (status == null || status.Status == null || status.Status.ToLowerInvariant() != "aborted")
                        throw new ApiException(HttpStatusCode.BadRequest, "Request is malformed, only patch to status: \"aborted\" is allowed.");

                    // Aborts every running reload for the connection, not a single one, and
                    // returns the updated connection.
                    connection = _service.AbortAllReloads(connectionId);
                    return connection;
                });
        }
    }
}
