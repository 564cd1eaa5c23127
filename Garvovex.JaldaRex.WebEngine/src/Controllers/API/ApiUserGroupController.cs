/*
 * Serves the group endpoints under api/v1/groups over HTTP: list with filters, fetch one, create,
 * update, delete, and list a group's users. Each action does a few request checks itself, such as
 * parsing the enabled query value or requiring the Enabled flag in a body. When a check fails, it
 * returns 400 with an error body built by ApiHttpHelper. Otherwise it hands the raw request values
 * to a paged CRUD controller built from the injected group service, or, for the users route, to a
 * child controller. The Swagger attributes feed the generated API description and do not change
 * behaviour.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Model.API;
using Garvovex.JaldaRex.WebEngine.Security;
using Garvovex.JaldaRex.WebEngine.Swagger;
using Swashbuckle.Swagger.Annotations;
using UserGroup = Garvovex.JaldaRex.Repo.Model.UserGroup;
using User = Garvovex.JaldaRex.Repo.Model.User;
using QueryFilter = Garvovex.JaldaRex.WebEngine.Model.QueryFilter;

namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// ApiAuthorize is applied at class level, so it covers every action below.
    /// </summary>
    [ApiAuthorize]
    [RoutePrefix(GroupsPath)]
    public class ApiUserGroupController : ApiController
    {
        /// <summary>
        /// This one constant sets the route prefix and is also passed as the base path to the CRUD
        /// controller's Post and Put, so editing it changes both at once.
        /// </summary>
        private const string GroupsPath = "api/v1/groups";
        /// <summary>
        /// Used only by the Swagger response-header attributes to name the header in the docs.
        /// </summary>
        private const string LocationHeader = "Location";

        /// <summary>
        /// Handles list, get, post, put and delete. It is created per controller instance by the
        /// factory, bound to the injected group service.
        /// </summary>
        private readonly ApiCrudPagedController<ApiGroup, UserGroup> _crudController;
        /// <summary>
        /// Injected ready-made rather than built from a factory; only the users-of-a-group route
        /// uses it.
        /// </summary>
        private readonly ApiCrudChildController<ApiGroup, ApiUser, UserGroup, User> _groupChildController;
        /// <summary>
        /// Sort whitelist handed to both list calls; per the docs, sort fields may carry a + or -
        /// prefix, as in sort=+name,-created.
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string> { "created", "name" };
        /// <summary>
        /// Shared helper for converting request strings and building the error bodies returned on
        /// 400.
        /// </summary>
        private readonly ApiHttpHelper _httpHelper;

        public ApiUserGroupController(ApiCrudPagedController<ApiGroup, UserGroup>.Factory crudControllerFactory,
            IApiUserGroupService service, ApiHttpHelper httpHelper,
            ApiCrudChildController<ApiGroup, ApiUser, UserGroup, User> groupChildController)
        {
            // The factory is a delegate taking the service, so the CRUD controller works against
            // whichever IApiUserGroupService the container supplies.
            _crudController = crudControllerFactory(service);
            _httpHelper = httpHelper;
            _groupChildController = groupChildController;
        }

        /// <summary>
        /// Builds equality filters from the optional query values and forwards paging and sort
        /// strings unparsed; for ?groupname=admins&amp;enabled=true this yields Name Equals
        /// "admins" and Enabled Equals "true".
        /// </summary>
        [SwaggerSummary("Gets the groups.")]
        [SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of groups is returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiGroup>>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The query string is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerOperation(Tags = new[] { "Groups" })]
        [SwaggerParameter("sort", "A comma separated list of fields to use for sorting the entries. " +
                                  "Allowed field values are \"name\" and \"created\".\n" +
                                  "Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\n" +
                                  "Usage example: /groups?sort=+name,-created", null)]
        [Route("")]
        [HttpGet]
        [SwaggerDescription("Returns the list of groups.")]
        [SwaggerParameter("groupname", "The group name to use as a filter.", null)]
        [SwaggerParameter("enabled", "Indicates whether to retrieve the active groups (true) or inactive groups (false).", null)]
        [SwaggerParameterType("enabled", "boolean", null)]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        [SwaggerParameterType("limit", "integer", "int32")]
        public HttpResponseMessage GetList(string groupname = null, string enabled = null, string offset = "0",
            string limit = "50", string sort = "")
        {
            // Stays empty when neither groupname nor enabled is supplied; it is turned into an
            // array for the CRUD call.
            List<QueryFilter> filters = new List<QueryFilter>();
            // Only a null value skips the filter; any supplied string is matched exactly.
            if (groupname != null)
            {
                filters.Add(new QueryFilter()
                {
                    Field = "Name",
                    Type = QueryFilterFieldType.String,
                    Op = QueryFilterOperation.Equals,
                    Value = groupname
                });
            }

            if (enabled != null)
            {
                try
                {
                    // The converted value is not kept; the call serves only as validation,
                    // throwing ApiException for strings such as "maybe".
                    _httpHelper.ConvertToBoolean(enabled, "Invalid parameter in query string");
                }
                catch (ApiException exc)
                {
                    // Returning here means no Enabled filter is added and the CRUD controller is
                    // never called.
                    return
                        Request.CreateResponse(HttpStatusCode.BadRequest,
                            _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, exc.Message));
                }

                // The filter keeps the original string, with Type Boolean telling the consumer how
                // to read it.
                filters.Add(new QueryFilter()
                {
                    Field = "Enabled",
                    Type = QueryFilterFieldType.Boolean,
                    Op = QueryFilterOperation.Equals,
                    Value = enabled
                });
            }

            // offset, limit and sort are passed as received, along with the whitelist; turning
            // those strings into paging and ordering happens in the CRUD controller.
            return _crudController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, null, filters.ToArray());
        }

        [Route("{id}")]
        [SwaggerParameter("id", "The ID of the group.", null)]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The group with the specified ID is returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiGroup>))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The ID parameter is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound, "The specified group was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerOperation(Tags = new[] { "Groups" })]
        [HttpGet]
        [SwaggerSummary("Get a specific group.")]
        [SwaggerDescription("Returns the group specified by the ID parameter.")]
        public HttpResponseMessage Get(string id)
        {
            // The id is forwarded as a raw string; the documented 400 and 404 answers come from
            // the CRUD controller.
            return _crudController.Get(Request, id);
        }

        /// <summary>
        /// Only a present body is checked here; a null group goes to the CRUD controller unchanged.
        /// </summary>
        [SwaggerSummary("Adds a new group.")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "One of the following errors has occurred:\n" +
            "- The request syntax is malformed.\n" +
            "- The specified group name already exists.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Forbidden, 
            "The user is not authorized to create a new group.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [Route("")]
        [SwaggerOperation(Tags = new[] {"Groups"})]
        [HttpPost]
        [SwaggerDescription("Adds a new group, and returns the group object created.")]
        [SwaggerParameter("group", "Details about the group to create.", null)]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Created, "Success. The group has been created.")]
        [SwaggerResponseHeader(HttpStatusCode.Created, LocationHeader, "The location of the group entity.")]
        public HttpResponseMessage Post(ApiGroup group)
        {
            if (group != null)
            {
                // Null check
                try
                {
                    // Enabled is the one field required at this level; other fields are left to
                    // the CRUD controller and service.
                    _httpHelper.ThrowApiExceptionIfNull(group.Enabled, "Malformed request");
                }
                catch (ApiException exc)
                {
                    // On failure the answer is 400 with the helper's error body and the exception
                    // message, and nothing is created.
                    return
                        Request.CreateResponse(HttpStatusCode.BadRequest,
                            _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, exc.Message));
                }
            }

            // GroupsPath is passed so the CRUD controller has the collection path for the created
            // entity.
            return _crudController.Post(Request, GroupsPath, group);
        }

        /// <summary>
        /// Checks the body first, then copies the route id into it, so the check order decides
        /// which error a bad request reports.
        /// </summary>
        [SwaggerSummary("Updates a group.")]
        [SwaggerResponse(HttpStatusCode.Forbidden,
            "The user is not authorized to perform an update request.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.NotFound,
            "The specified group was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpPut]
        [SwaggerOperation(Tags = new[] { "Groups" })]
        [Route("{id}")]
        [SwaggerDescription("Update the group specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the group to be updated.", null)]
        [SwaggerParameter("body", "The group details to update.", null)]
        [SwaggerResponse(HttpStatusCode.OK, "Success. The details of the updated group are returned.")]
        [SwaggerResponseHeader(HttpStatusCode.OK, LocationHeader, "The location of the group entity.")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "The ID of the request is malformed or the body is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        public HttpResponseMessage Put(string id, ApiGroup body)
        {
            // Body check
            if (body != null)
            {
                // Null checks
                try
                {
                    // Because this runs first, a body lacking Enabled gets "Malformed request."
                    // even when the id is also malformed.
                    _httpHelper.ThrowApiExceptionIfNull(body.Enabled, "Malformed request.");

                    // The route id overwrites any Id in the body, so PUT api/v1/groups/{a} with a
                    // body Id of b updates a. When the body is null, this parse is skipped.
                    body.Id = _httpHelper.ConvertToGuid(id, null);
                }
                catch (ApiException exc)
                {
                    // Either failure, a missing Enabled or a non-GUID id, ends here with 400 and
                    // the update is not attempted.
                    return
                        Request.CreateResponse(HttpStatusCode.BadRequest,
                            _httpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, exc.Message));
                }

            }
            // The id goes along both inside the body and as the raw route string.
            return _crudController.Put(Request, GroupsPath, id, body);
        }

        /// <summary>
        /// Delete does no checks of its own; the whole id handling sits in the CRUD controller.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.NotFound,
            "The specified group was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.Forbidden,
            "The user is not authorized to delete a group.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpDelete]
        [Route("{id}")]
        [SwaggerOperation(Tags = new[] { "Groups" })]
        [SwaggerSummary("Deletes a group.")]
        [SwaggerDescription("Deletes the group specified by the `id` parameter.")]
        [SwaggerParameter("id", "The ID of the group to delete.", null)]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "Success. The group has been deleted.")]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "The ID of the request is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        public HttpResponseMessage Delete(string id)
        {
            // The documented 204 and the 400 and 404 answers are produced by the CRUD controller,
            // not here.
            return _crudController.Delete(Request, id);
        }

        /// <summary>
        /// Lists a group's users through the child controller; no sort query parameter is accepted,
        /// so ordering cannot be chosen by the caller.
        /// </summary>
        [SwaggerResponse(HttpStatusCode.OK, "Success. The list of users for the specified group is returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<Guid>>))]
        [SwaggerSummary("Gets the users in a group.")]
        [SwaggerParameterType("limit", "integer", "int32")]
        [SwaggerResponse(HttpStatusCode.NotFound,
            "The specified ID was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpGet]
        [Route("{id}/users")]
        [SwaggerOperation(Tags = new[] { "Groups" })]
        [SwaggerResponse(HttpStatusCode.BadRequest,
            "One of the following errors has occurred:\n" +
            "- There is an invalid parameter in query string.\n" +
            "- The specified ID is not a valid GUID.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerDescription("Returns the list of users for the specified group.")]
        [SwaggerParameter("id", "The ID of the group.", null)]
        [SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0)]
        [SwaggerParameterType("offset", "integer", "int32")]
        [SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50)]
        public HttpResponseMessage GetUsersGroup(string id, string offset = "0",
            string limit = "50")
        {
            // Sort is fixed to an empty string while the group sort whitelist is still passed,
            // with offset and limit forwarded as received.
            return _groupChildController.GetChildList(Request, id, offset, limit, "", _allowedOrderbyStrings, null);
        }
    }
}
