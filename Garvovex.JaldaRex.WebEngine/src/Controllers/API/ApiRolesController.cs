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
using QueryFilter = Garvovex.JaldaRex.WebEngine.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// Controller for Roles API endpoint
    /// </summary>
    [RoutePrefix("api/v1/roles")]
    [ApiAuthorize]
    public class ApiRolesController : ApiController
    {
        private readonly ApiCrudPagedController<ApiRole, Role> _pagedController;
        private readonly ApiHttpHelper _httpHelper;

        /// <summary>
        /// Only these sort fields are accepted; a sort on any other field is checked against this
        /// list in the paged controller.
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string>
        {
            "description",
            "name"
        };

        /// <summary>
        /// Instantiates an ApiRolesController
        /// </summary>
        public ApiRolesController(IRoleService service, ApiCrudPagedController<ApiRole, Role>.Factory crudPagedControllerFactory, ApiHttpHelper httpHelper)
        {
            // The generic paged controller is built per role service, so list and fetch share its
            // paging and error handling.
            _pagedController = crudPagedControllerFactory.Invoke(service);
            _httpHelper = httpHelper;            
        }

        /// <summary>
        /// A paginated list of roles
        /// </summary>
        /// <remarks> Returns the list of all roles.</remarks>
        /// <response code="200"> Success. A paginated list of roles is returned.</response>
        /// <response code="400"> The query string is malformed.</response>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="sort">A comma separated list of fields to use for sorting the entries. Allowed field values are &amp;#39;name&amp;#39; and &amp;#39;description&amp;#39;.
        /// Fields can be prefixed by &amp;#39;+&amp;#39; and &amp;#39;-&amp;#39; to indicate, respectively, ascending and descending order.
        /// Usage example: /roles?sort=+name,-description</param>
        /// <param name="appId">The ID of the app to filter on.</param>
        /// <param name="rolename">The role name to use as a filter.</param>
        /// <param name="enabled">Indicates whether to retrieve the active roles (true) or inactive roles (false).</param>
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiRole>>),  Description = "Success. A paginated list of roles is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The query string is malformed.")]
        [SwaggerOperation(Tags = new[] {"Roles"})]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("sort", "A comma separated list of fields to use for sorting the entries. Allowed field values are \"name\" and \"description\".\nFields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /roles?sort=+name,-description")]
        [SwaggerParameter("appId", "The ID of the app to filter on.")]
        [SwaggerParameter("rolename", "The role name to use as a filter.")]
        [SwaggerParameter("enabled", "Indicates whether to retrieve the active roles (true) or inactive roles (false).")]
        [SwaggerParameterType("enabled", "boolean")]
        [SwaggerSummary("Get the roles.")]
        [SwaggerDescription("Returns the list of all roles.")]
        [Route("")]
        [HttpGet]
        public HttpResponseMessage Get(string offset = "0", string limit = "50", string sort = "", string appId = null, string rolename = null, string enabled = null)
        {
            // Filters are gathered only for parameters that were supplied; with none, the list is
            // unfiltered.
            var filters = new List<QueryFilter>();

            // The role name filters by prefix, so "adm" matches "admin" and "administrators".
            if (rolename != null)
            {
                filters.Add(new QueryFilter
                {
                    Field = "Name",
                    Type = QueryFilterFieldType.String,
                    Op = QueryFilterOperation.Like,
                    Value = rolename
                });
            }

            // The value is parsed only to validate it; the original string is what gets passed on
            // as the filter value.
            if (enabled != null)
            {
                try
                {
                    // An unparsable value raises ApiException, which is turned into a 400 below
                    // before any query runs.
                    _httpHelper.ConvertToBoolean(enabled, "Invalid parameter in query string");
                }
                catch (ApiException ex)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest, _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, ex.Message));
                }

                filters.Add(new QueryFilter
                {
                    Field = "Enabled",
                    Type = QueryFilterFieldType.Boolean,
                    Op = QueryFilterOperation.Equals,
                    Value = enabled
                });
            }

            // Offset and limit stay strings here; they are parsed and validated in the paged
            // controller along with sort and appId.
            return _pagedController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, appId, filters.ToArray());
        }

        /// <summary>
        /// Get a specific role.
        /// </summary>
        /// <remarks>Returns the role specified by the `id` parameter.</remarks>
        /// <response code="200">Success. The specified role is returned.</response>
        /// <response code="400">The `id` parameter is malformed.</response>
        /// <response code="404">The specified role was not found.</response>
        /// <param name="id">The ID of the role.</param>
        [SwaggerOperation(Tags = new[] { "Roles" })]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(ApiHttpHelper.ApiResponse<ApiRole>), Description = "Success. The specified role is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The `id` parameter is malformed.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Type = typeof(ApiHttpHelper.ApiErrorResponse), Description = "The specified role was not found.")]
        [SwaggerSummary("Get a specific role.")]
        [SwaggerDescription("Returns the role specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the role.")]
        [Route("{id}")]
        [HttpGet]
        public HttpResponseMessage Get(string id)
        {
            // Parsing and validating the id, and answering 404 when it is not found, are left to
            // the paged controller.
            return _pagedController.Get(Request, id);
        }
    }
}
