using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;
using Garvovex.JaldaRex.WebEngine.Security;
using UserGroup = Garvovex.JaldaRex.Repo.Model.UserGroup;
using User = Garvovex.JaldaRex.Repo.Model.User;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// Every route below is relative to UsersApiPath, and ApiAuthorize applies to all of them, so a
    /// new action needs no attribute of its own to be protected.
    /// </summary>
    [RoutePrefix(UsersApiPath)]
    [ApiAuthorize]
    public class ApiUsersController : ApiController
    {
        /// <summary>
        /// The child controllers get this same value as their ApiPath in the constructor, so
        /// changing it moves both the routes and the paths the child controllers are given.
        /// </summary>
        private const string UsersApiPath = "api/v1/users";
        private const string LocationHeader = "Location";

        /// <summary>
        /// Two paged controllers share one user service: this one works on ApiUser and serves Get,
        /// Put and Delete, while the next works on ApiUserRequest and serves only Post.
        /// </summary>
        private readonly ApiCrudPagedController<ApiUser, User> _pagedController;
        private readonly ApiCrudPagedController<ApiUserRequest, User> _pagedUserRequestController;
        private readonly ApiCrudChildController<ApiUser, ApiGroup, User, UserGroup> _groupChildController;
        private readonly ApiCrudChildController<ApiUser, ApiRole, User, Role> _roleChildController;
        private readonly ApiCrudChildController<ApiUser, ApiFilter, User, Filter> _filterChildController;

        private readonly ApiHttpHelper _apiHttpHelper;
        private readonly IApiUserService _apiUserService;
        private readonly IEmailService _emailService;
        /// <summary>
        /// Lowercase field names accepted in the sort query string. GetList and GetGroupList pass
        /// this list, but GetRolesList passes null, so the two lists may be validated differently.
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string> { "created", "name" };

        /// <summary>
        /// Both factories are invoked with the same apiUserService instance, so the list query,
        /// creation and the other CRUD calls all go through one service.
        /// </summary>
        public ApiUsersController(
            IApiUserService apiUserService,
            IEmailService emailService,
            ApiCrudPagedController<ApiUser, User>.Factory crudPagedControllerFactory,
            ApiCrudPagedController<ApiUserRequest, User>.Factory createPagedControllerFactory,
            ApiCrudChildController<ApiUser, ApiGroup, User, UserGroup> groupChildController,
            ApiCrudChildController<ApiUser, ApiRole, User, Role> roleChildController,
            ApiCrudChildController<ApiUser, ApiFilter, User, Filter> filterChildController,
            ApiHttpHelper apiHttpHelper)
        {
            _apiUserService = apiUserService;
            _emailService = emailService;
            _pagedController = crudPagedControllerFactory.Invoke(apiUserService);
            _pagedUserRequestController = createPagedControllerFactory.Invoke(apiUserService);

            _groupChildController = groupChildController;
            // The child controllers arrive already built and are configured here by setting
            // ApiPath. Each must be set before an action runs, or the child controller works
            // without this prefix.
            _groupChildController.ApiPath = UsersApiPath;

            _roleChildController = roleChildController;
            _roleChildController.ApiPath = UsersApiPath;

            _filterChildController = filterChildController;
            _filterChildController.ApiPath = UsersApiPath;

            _apiHttpHelper = apiHttpHelper;
        }

        /// <summary>
        /// Gets the user list.
        /// </summary>
        /// <param name="email">The email of the user to be used as a filter.</param>
        /// <param name="username">The username to use as a filter.</param>
        /// <param name="enabled">Indicates whether to retrieve the active users (true) or inactive users (false).</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="sort"><para>A comma separated list of fields to be used for sorting the users. Allowed field values are "name" and "created". Fields can be prefixed by "+" and "-" to indicate, respectively, ascending and descending order.</para>
        /// <para>Usage example: /users?sort=+name,-created</para></param>
        /// <response code="200">Success. A paginated list of users is returned.</response>
        /// <response code="400">The query string is malformed.</response>
        /// <returns>Returns the list of users.</returns>
        [HttpGet, Route("")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Gets the user list.")]
        [SwaggerDescription("Returns the list of users.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of users is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiUser>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The query string is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("email", "The email of the user to be used as a filter.")]
        [SwaggerParameter("username", "The username to use as a filter.")]
        [SwaggerParameter("enabled", "Indicates whether to retrieve the active users (true) or inactive users (false).")]
        [SwaggerParameterType("enabled", "boolean")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("sort", "A comma separated list of fields to be used for sorting the users. Allowed field values are \"name\" and \"created\". Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /users?sort=+name,-created")]
        public HttpResponseMessage GetList([FromUri] string email = null, [FromUri] string username = null, [FromUri]string enabled = null, [FromUri] string offset = "0", [FromUri] string limit = "50", [FromUri] string sort = "")
        {
            // The lambda builds a page of the domain User type. The helper converts it to the
            // ApiUser page and turns exceptions into error responses, which covers the 400 for a
            // malformed query string.
            return _apiHttpHelper.WithSessionAndErrorHandling<ApiPagedResponse<ApiUser>, ApiPagedResponse<User>>(Request, "", () =>
            {
                // offset and limit come in as strings so that a bad value reaches the converter
                // inside the error handling instead of failing model binding first.
                var start = ApiParametersHelper.ConvertOffsetOrLimit(offset);
                var count = ApiParametersHelper.ConvertOffsetOrLimit(limit);
                // Sort fields are checked against _allowedOrderbyStrings. An empty string, the
                // default, means no ordering is requested.
                var order = ApiParametersHelper.ConvertSorting(sort, _allowedOrderbyStrings);

                var page = _apiUserService.GetUserDataPage(start, count, order, email, username, enabled);

                // Limit and Offset echo the raw query values through Convert.ToInt32 rather than
                // the converted start and count. For "?offset=10&limit=20" the response reports
                // Offset 10 and Limit 20, whatever the converter did.
                var pageResponse = new ApiPagedResponse<User>
                {
                    Items = page.Result.ToArray(),
                    TotalItems = page.Total,
                    Limit = Convert.ToInt32(limit),
                    Offset = Convert.ToInt32(offset)
                };

                return pageResponse;
            });
        }

        /// <summary>
        /// Adds a user.
        /// </summary>
        /// <param name="userRequest">The details about the user to add.</param>
        /// <response code="201">Success. User has been created.</response>
        /// <response code="403">The user is not authorized to create a new user.</response>
        /// <response code="400">The request syntax is malformed.</response>
        /// <returns>Adds a new user, and returns its ID.</returns>
        [HttpPost(), Route("")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Adds a user.")]
        [SwaggerDescription("Adds a new user, and returns its ID.")]
        [SwaggerResponse(HttpStatusCode.Created, "Success. User has been created.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The request syntax is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to create a new user.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponseHeader(HttpStatusCode.Created, LocationHeader, "The location of the user entity.")]
        [SwaggerParameter("userRequest", "The details about the user to add.")]
        [SwaggerResponseRemoveDefaults]
        public HttpResponseMessage Post([FromBody] ApiUserRequest userRequest)
        {
            // Enabled is nullable on the request and must be sent explicitly. A null body still
            // goes on to the paged controller, which handles the missing-body case itself.
            if (userRequest != null && !userRequest.Enabled.HasValue)
                return Request.CreateResponse(HttpStatusCode.BadRequest, _apiHttpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, "Malformed request"));

            // The paged controller takes UsersApiPath to build the Location header of the created
            // user.
            return _pagedUserRequestController.Post(Request, UsersApiPath, userRequest);
        }

        /// <summary>
        /// Gets a specified user.
        /// </summary>
        /// <param name="id">The ID of the user to return.</param>
        /// <response code="200">Success. Details about the specified user are returned.</response>
        /// <response code="400">The `id` parameter is malformed.</response>
        /// <response code="404">The specified user was not found.</response>
        /// <returns>Returns the user specified by the `id` parameter.</returns>
        [HttpGet(), Route("{id}")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Gets a specified user.")]
        [SwaggerDescription("Returns the user specified by the `id` parameter.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. Details about the specified user are returned.", typeof(ApiHttpHelper.ApiResponse<ApiUser>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The `id` parameter is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified user was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user to return.")]
        public HttpResponseMessage Get(string id)
        {
            return _pagedController.Get(Request, id);
        }

        /// <summary>
        /// Update an existing user.
        /// </summary>
        /// <param name="id">The ID of the user object to update.</param>
        /// <param name="body">The user details to update.</param>
        /// <response code="200">Success. The user has been updated.</response>
        /// <response code="403">The user is not authorized to perform an update request.</response>
        /// <response code="404">The specified user was not found.</response>
        /// <response code="400">The ID of the request is malformed or the body is malformed.</response>
        /// <returns>Update the user specified by the `id` parameter.</returns>
        [HttpPut(), Route("{id}")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Update an existing user.")]
        [SwaggerDescription("Update the user specified by the `id` parameter.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The user has been updated.")]
        [SwaggerResponseHeader(HttpStatusCode.OK, LocationHeader, "The location of the updated user entity.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to perform an update request.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified user was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The ID of the request is malformed or the body is malformed.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user object to update.")]
        [SwaggerParameter("body", "The user details to update.")]
        public HttpResponseMessage Put(string id, [FromBody] ApiUserRequest body)
        {
            // A null body skips these checks and goes straight to the paged controller, which
            // reports a missing body.
            if (body != null)
            {
                try
                {
                    // Enabled must be present in a PUT body, just as in POST. The helper throws an
                    // ApiException when it is null.
                    _apiHttpHelper.ThrowApiExceptionIfNull(body.Enabled, "Malformed request.");
                    // The route id replaces any Id in the body, so the update always targets the
                    // URL's user. A non-GUID id throws here and becomes a 400.
                    body.Id = _apiHttpHelper.ConvertToGuid(id);
                }
                catch (ApiException apiEx)
                {
                    // Both checks raise ApiException, so either failure comes back as a 400 with
                    // the exception's message.
                    return Request.CreateResponse(HttpStatusCode.BadRequest, _apiHttpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, apiEx.Message));
                }
            }

            // body is typed ApiUserRequest while _pagedController is built for ApiUser, so this
            // relies on the paged controller's Put accepting that type.
            return _pagedController.Put(Request, UsersApiPath, id, body);
        }

        /// <summary>
        /// Delete a user.
        /// </summary>
        /// <param name="id">The ID of the user to delete.</param>
        /// <response code="204">Success. The specified user has been deleted.</response>
        /// <response code="403">The user is not authorized to delete a user.</response>
        /// <response code="404">The specified user was not found.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - The ID of the request is malformed.
        /// - The specified email is in use.
        /// </response>
        /// <returns>Delete the user specified by the `id` parameter.</returns>
        [HttpDelete(), Route("{id}")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Delete a user.")]
        [SwaggerDescription("Delete the user specified by the `id` parameter.")]
        [SwaggerResponse(HttpStatusCode.NoContent, "Success. The specified user has been deleted.")]
        [SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to delete a user.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified user was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The ID of the request is malformed.\n- The specified email is in use.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user to delete.")]
        [SwaggerResponseRemoveDefaults]
        public HttpResponseMessage Delete(string id)
        {
            return _pagedController.Delete(Request, id);
        }

        /// <summary>
        /// Gets a list of groups.
        /// </summary>
        /// <param name="id">The ID of the user to return groups for.</param>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <response code="200">Success. A list of the groups for the specified user is returned.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - There is an invalid parameter in the query string.
        /// - The specified ID is not a valid GUID.
        /// </response>
        /// <returns>Returns the list of groups for the user specified by the `id` parameter.</returns>
        [HttpGet(), Route("{id}/groups")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Gets a list of groups.")]
        [SwaggerDescription("Returns the list of groups for the user specified by the `id` parameter.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. A list of the groups for the specified user is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<Guid>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- There is an invalid parameter in the query string.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user to return groups for.")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        public HttpResponseMessage GetGroupList(string id, [FromUri] string offset = "0", [FromUri] string limit = "50")
        {
            // Group sorting is disabled by passing an empty sort string, yet the allowed list is
            // still supplied.
            return _groupChildController.GetChildList(Request, id, offset, limit, "", _allowedOrderbyStrings);
        }

        /// <summary>
        /// Updates a user's list of groups.
        /// </summary>
        /// <param name="id">The ID of the user.</param>
        /// <param name="groupIds">The unordered list of groups for the specified user.</param>
        /// <response code="200">Success. The location of the updated user is returned.</response>
        /// <response code="404">The specified user was not found.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - The ID of the request is malformed.
        /// - The body of the request is malformed.
        /// - One or more groups were not found.
        /// </response>
        [HttpPut(), Route("{id}/groups")]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Updates a user's list of groups.")]
        [SwaggerDescription("Updates the unordered list of group IDs for the specified user.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The location of the updated user is returned.")]
        [SwaggerResponseHeader(HttpStatusCode.OK, LocationHeader, "The location of the updated user.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified user was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The ID of the request is malformed.\n- The body of the request is malformed.\n- One or more groups were not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user.")]
        [SwaggerParameter("groupIds", "The unordered list of groups for the specified user.")]
        public HttpResponseMessage PutGroupList(string id, [FromBody]string[] groupIds)
        {
            return _groupChildController.Put(Request, id, groupIds);
        }

        /// <summary>
        /// Adds or removes one group association at a time. SwaggerInternal marks both routes as
        /// internal for the API documentation.
        /// </summary>
        [HttpPost(), Route("{id}/groups/{groupId}")]
        [SwaggerInternal]
        public HttpResponseMessage PostGroup(string id, string groupId)
        {
            return _groupChildController.PostChildAssociation(Request, id, groupId);
        }

        [HttpDelete(), Route("{id}/groups/{groupId}")]
        [SwaggerInternal]
        public HttpResponseMessage DeleteGroup(string id, string groupId)
        {
            return _groupChildController.DeleteChildAssociation(Request, id, groupId);
        }

        /// <summary>
        /// Gets the roles for a user.
        /// </summary>
        /// <param name="id">The ID of the user.</param>
        /// <param name="offset">The number of entries to skip. Default is 0.</param>
        /// <param name="limit">The maximum number of entries to return. Default is 50.</param>
        /// <response code="200">The list of roles for the specified user.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - There is an invalid parameter in the query string.
        /// - The specified ID is not a valid GUID.
        /// </response>
        /// <response code="404">The specified ID was not found.</response>
        /// <returns>Returns the ordered list of role IDs for the specified user.</returns>
        [HttpGet()]
        [SwaggerOperation(Tags = new[] { "Users", "Roles" })]
        [SwaggerSummary("Gets the roles for a user.")]
        [SwaggerDescription("Returns the ordered list of role IDs for the specified user.")]
        [SwaggerResponse(HttpStatusCode.OK, "The list of roles for the specified user.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<Guid>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- There is an invalid parameter in the query string.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified ID was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user.")]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        [Route("{id}/roles")]
        public HttpResponseMessage GetRolesList(string id, [FromUri] string offset = "0", [FromUri] string limit = "50")
        {
            // An empty sort string with no allowed-field list. The roles come back in the order
            // the child controller yields them.
            return _roleChildController.GetChildList(Request, id, offset, limit, "", null);
        }

        /// <summary>
        /// Updates the roles for a user.
        /// </summary>
        /// <param name="id">The ID of the user.</param>
        /// <param name="roleIds">The unordered list of roles for the specified user.</param>
        /// <response code="200">Success. The location of the updated user is returned.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - The ID of the request is malformed.
        /// - The body of the request is malformed.
        /// - One or more roles were not found.
        /// </response>
        /// <response code="404">The specified user was not found.</response>
        /// <returns>Updates the list of role IDs for the specified user.</returns>
        [HttpPut()]
        [SwaggerOperation(Tags = new[] { "Users", "Roles" })]
        [SwaggerSummary("Updates the roles for a user.")]
        [SwaggerDescription("Updates the list of role IDs for the specified user.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The location of the updated user is returned.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The ID of the request is malformed.\n- The body of the request is malformed.\n- One or more roles were not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified user was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponseHeader(HttpStatusCode.OK, LocationHeader, "The location of the updated user.")]
        [SwaggerParameter("id", "The ID of the user.")]
        [SwaggerParameter("rolesId", "The unordered list of roles for the specified user.")]
        [Route("{id}/roles")]
        public HttpResponseMessage PutRolesList(string id, [FromBody]string[] roleIds)
        {
            return _roleChildController.Put(Request, id, roleIds);
        }

        /// <summary>
        /// Gets the filters for a user.
        /// </summary>
        /// <param name="id">The ID of the user.</param>
        /// <response code="200">Success. The list of filters for the specified user is returned.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - There is an invalid parameter in the query string.
        /// - The specified ID is not a valid GUID.
        /// </response>
        [HttpGet()]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Gets the filters for a user.")]
        [SwaggerDescription("Returns the ordered list of filter IDs for the specified user.\nNote that the filter sequence, in general, is not commutative, so the order will affect the result.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The list of filters for the specified user is returned.", typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<Guid>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- There is an invalid parameter in the query string.\n- The specified ID is not a valid GUID.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user.")]
        [Route("{id}/filters")]
        public HttpResponseMessage GetFiltersList(string id)
        {
            // Filters are not paged: offset 0 and limit int.MaxValue return every filter, because
            // their order matters and a partial list would hide part of the sequence.
            return _filterChildController.GetChildList(Request, id, 0.ToString(), int.MaxValue.ToString(), "", null);
        }

        /// <summary>
        /// Update the filters for a user.
        /// </summary>
        /// <param name="id">The ID of the user</param>
        /// <param name="filtersIds">The ordered list of the filters for the specified user.</param>
        /// <response code="200">Success. The location of the updated user is returned.</response>
        /// <response code="400">One of the following errors has occurred:
        /// - The ID of the request is malformed.
        /// - The body of the request is malformed.
        /// - One or more filters were not found.
        /// </response>
        /// <response code="404">The user ID was not found.</response>
        [HttpPut()]
        [SwaggerOperation(Tags = new[] { "Users" })]
        [SwaggerSummary("Update the filters for a user.")]
        [SwaggerDescription("Updates the ordered list of filter IDs for the specified user.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The location of the updated user is returned.")]
        [SwaggerResponseHeader(HttpStatusCode.OK, LocationHeader, "The location of the updated user.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "One of the following errors has occurred:\n- The ID of the request is malformed.\n- The body of the request is malformed.\n- One or more filters were not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The user ID was not found.", typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerParameter("id", "The ID of the user")]
        [SwaggerParameter("filtersIds", "The ordered list of the filters for the specified user.")]
        [Route("{id}/filters")]
        public HttpResponseMessage PutFiltersList(string id, [FromBody]string[] filtersIds)
        {
            // The array order is the filter order, since the filters are ordered and the sequence
            // affects the result.
            return _filterChildController.Put(Request, id, filtersIds);
        }
    }
}
