/*
 * Several Web API controllers that mostly pass each HTTP request on to a paged CRUD helper and
 * return its response. Each helper is built in the controller's constructor by a factory delegate
 * that receives the controller's service. The "npe/..." controllers sit under [Authorize] and use
 * CrudPagedController and HttpHelper. The "api/v1/..." controllers sit under [ApiAuthorize], use
 * ApiCrudPagedController and carry Swagger metadata. The filters controller checks request bodies
 * itself before delegating, and turns any ApiException into a 400 response. App import reads an
 * uploaded file by its id, imports it, and then deletes the stored file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Hub = Garvovex.JaldaRex.WebEngine.Model.Hub;
using AppImportResult = Garvovex.JaldaRex.WebEngine.Model.AppImportResult;
using QueryFilter = Garvovex.JaldaRex.WebEngine.Model.QueryFilter;
using App = Garvovex.JaldaRex.Repo.Model.App;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Engine endpoints: list, single item, filtered list, create, update, enable and delete go
    /// through the paged controller, and only Online calls the service directly.
    /// </summary>
    [Authorize]
    [RoutePrefix("npe/engines")]
    public class EnginesController : ApiController
    {
	    #region Fields

	    private readonly HttpHelper _httpHelper;
	    private readonly IEngineService _svc;
	    /// <summary>
	    /// Built in the constructor from the same service held in _svc, so paged CRUD calls and the
	    /// Online query work against one service instance.
	    /// </summary>
	    private readonly ICrudPagedController<EngineView, Repo.Model.Engine> _pagedController;

	    #endregion // Fields

	    #region Constructor

	    public EnginesController(IEngineService service, CrudPagedController<EngineView, Repo.Model.Engine>.Factory pagedControllerFactory, HttpHelper httpHelper)
	    {
		    _httpHelper = httpHelper;
		    _svc = service;
		    // The factory binds the paged controller to this service, and every CRUD route below
		    // relies on that binding.
		    _pagedController = pagedControllerFactory(service);
	    }

	    #endregion // Constructor

	    [Route("")]
	    public HttpResponseMessage Get(int page, int count, string orderBy)
	    {
		    // page, count and orderBy go to the paged controller unchanged and are not checked
		    // here.
		    return _pagedController.Get(Request, page, count, orderBy);
	    }

	    [Route("{id}")]
	    public HttpResponseMessage Get(Guid id)
	    {
		    return _pagedController.Get(Request, id);
	    }

	    /// <summary>
	    /// Filter criteria come in the request body, so this route is a POST. The body and its
	    /// Filters list must be non-null, because ToArray is called on Filters directly.
	    /// </summary>
	    [HttpPost, Route("filter")]
	    public HttpResponseMessage Filter(FilterRequest filterRequest)
	    {
		    return _pagedController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy,
			    filterRequest.Filters.ToArray());
	    }

	    [HttpPost, Route("")]
	    public HttpResponseMessage Post(EngineView t)
	    {
		    return _pagedController.Post(Request, t);
	    }

	    [HttpPut, Route("{id}")]
	    public HttpResponseMessage Put(Guid id, EngineView viewModel)
	    {
		    return _pagedController.Put(Request, id, viewModel);
	    }

	    [Route("{id}/enable"), HttpPut]
	    public HttpResponseMessage Enable(Guid id, EngineView viewModel)
	    {
		    // The callback copies only Enabled from its first argument to its second, so this
		    // route updates just that one property through ChangeAction.
		    return _pagedController.ChangeAction(Request, id, viewModel,
			    (tv, td) => { td.Enabled = tv.Enabled; });
	    }

	    [HttpDelete, Route("{id}")]
	    public HttpResponseMessage Delete(Guid id)
	    {
		    return _pagedController.Delete(Request, id);
	    }

	    [Route("online"), HttpGet]
	    public HttpResponseMessage Online()
	    {
		    // The boolean from IsAnyEngineOnline is wrapped by the helper's session and error
		    // handling. Null is passed where other calls supply a not-found message.
		    return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, null, () => _svc.IsAnyEngineOnline());
	    }
    }
}
namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    /// <summary>
    /// Read-only public API for apps: a paged list and a single app, both delegated to
    /// ApiCrudPagedController.
    /// </summary>
    [ApiAuthorize]
    [RoutePrefix("api/v1/apps")]
    public class ApiAppsController : ApiController
    {
        private readonly ApiCrudPagedController<ApiApp, App> _pagedController;

        /// <summary>
        /// The sort fields this endpoint permits. GetList receives them next to the raw sort
        /// string, such as "+name,-created".
        /// </summary>
        private readonly List<string> _allowedOrderbyStrings = new List<string>() {"created", "name"};

        public ApiAppsController(IAppService service, ApiCrudPagedController<ApiApp, App>.Factory crudPagedControllerFactory)
        {
            _pagedController = crudPagedControllerFactory(service);
        }

        #region API V1 Documented Methods

        [Route("")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The string of query parameters is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpGet, SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0),
         SwaggerParameterType("offset", "integer", "int32"), SwaggerParameterType("limit", "integer", "int32"),
         SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50),
         SwaggerParameter("sort",
            "A comma separated list of fields to use for sorting the apps. Allowed field values are \"name\" and \"created\". " +
            "Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /apps?sort=+name,-created", null),
        SwaggerDescription(
            "This endpoint returns the complete list of Garvovex JaldaRex apps that the current user has permission to see. The list is always filtered based on user permissions.\n\n" +
            "The response includes the title and other details about each app, and lists the apps in the order specified by the `sort` parameter."),
        SwaggerOperation(Tags = new[] { "Apps" }),
        SwaggerSummary("Generates the list of Garvovex JaldaRex Apps."),
        SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of apps is returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiApp>>))]
        public HttpResponseMessage Get(string offset = "0", string limit = "50", string sort = "")
        {
            // offset, limit and sort stay strings here, with defaults "0", "50" and "", and all
            // parsing happens in GetList. Per the Swagger metadata, malformed values give a 400
            // with ApiErrorResponse.
            return _pagedController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings);
        }

        [Route("{id}")]
        [SwaggerResponse(HttpStatusCode.NotFound, "An app with the specified ID does not exist.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "The `id` parameter is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse))]
        [HttpGet, 
        SwaggerParameter("id", "The ID of the app.", null),
        SwaggerDescription(
            "This endpoint returns detailed information about the app specified by the `id` parameter. The calling user must be authorized to view the specified app."),
        SwaggerOperation(Tags = new[] { "Apps" }),
        SwaggerSummary("Returns details about a specific app."),
        SwaggerResponse(HttpStatusCode.OK, "Success. The app details are returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiApp>))]
        public HttpResponseMessage Get(string id)
        {
            // The id is passed on as a string, and the paged controller parses it. The documented
            // responses are 400 for a malformed id and 404 for an unknown one.
            return _pagedController.Get(Request, id);
        }

        #endregion // API V1 Documented Methods
    }
}
namespace Garvovex.JaldaRex.WebEngine.Controllers.API
{
    [ApiAuthorize]
    [RoutePrefix("api/v1/filters")]
    public class ApiFiltersController : ApiController
    {
        #region Fields

        /// <summary>
        /// Same text as the route prefix. It is given to Post and Put of the request controller,
        /// whose documented responses include a Location header.
        /// </summary>
        private const string FiltersApiPath = "api/v1/filters";
        private const string LocationHeader = "Location";

        private readonly ApiHttpHelper _apiHttpHelper;
        /// <summary>
        /// Used for reading and deleting filters, and its view type is ApiFilter.
        /// </summary>
        private readonly ApiCrudPagedController<ApiFilter, Filter> _pagedFilterController;
        /// <summary>
        /// Built over the same apiFilterService, but with ApiFilterRequest as its view type. It
        /// serves only create and update, where the body has the request shape.
        /// </summary>
        private readonly ApiCrudPagedController<ApiFilterRequest, Filter> _pagedFilterRequestController;
        private readonly List<string> _allowedOrderbyStrings = new List<string>() {"created", "name"};

        #endregion   // Fields

        #region Constructor

        public ApiFiltersController(ApiHttpHelper apiHttpHelper, 
                                    IApiFilterService apiFilterService, 
                                    ApiCrudPagedController<ApiFilter, Filter>.Factory filterCrudPagedControllerFactory, 
                                    ApiCrudPagedController<ApiFilterRequest, Filter>.Factory createPagedControllerFactory)
        {
            _apiHttpHelper = apiHttpHelper;
            _pagedFilterController = filterCrudPagedControllerFactory(apiFilterService);
            _pagedFilterRequestController = createPagedControllerFactory(apiFilterService);
        }

        #endregion   // Constructor

        #region Methods

        [Route("")]
        [HttpGet, 
        SwaggerParameter("offset", "The number of entries to skip. Default is 0.", 0),
        SwaggerParameterType("offset", "integer", "int32"), 
        SwaggerParameterType("limit", "integer", "int32"),
        SwaggerParameter("limit", "The maximum number of entries to return. Default is 50.", 50),
        SwaggerParameter("appId", "The ID of the app to filter on.", null),
        SwaggerParameterType("enabled", "boolean", null),
        SwaggerParameter("sort",
        "A comma separated list of fields used for sorting the filters. Allowed field values are \"name\" and \"created\". " +
        "Fields can be prefixed by \"+\" and \"-\" to indicate, respectively, ascending and descending order.\n\nUsage example: /filters?sort=+name,-created", null),
        SwaggerParameter("enabled", "Indicates whether to retrieve the active filters (true) or inactive filters (false).", null),
        SwaggerDescription("Returns the list of filters that are visible to the user.\n\n" +
                           "The response includes the title and other details about each filter. The list can be filtered by a particular app, and is sorted in the order specified by the `sort` parameter."),
        SwaggerOperation(Tags = new[] { "Filters" }),
        SwaggerSummary("Gets the list of filters."),
        SwaggerResponse(HttpStatusCode.BadRequest, "Parameters of the query string are malformed.",
        typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.OK, "Success. A paginated list of filters is returned.",
        typeof(ApiHttpHelper.ApiResponse<ApiPagedResponse<ApiFilter>>))]
        public HttpResponseMessage Get(string offset = "0", string limit = "50", string sort = "", string appId = null,
            string enabled = null)
        {
            // Extra query conditions for GetList. The list stays empty unless enabled is supplied.
            var queryFilters = new List<QueryFilter>();

            if (enabled != null)
            {
                try
                {
                    // The conversion serves only as a check, because its result is discarded. The
                    // original string, not a parsed bool, is what goes into the filter below.
                    _apiHttpHelper.ConvertToBoolean(enabled, "Invalid parameter in query string");
                }
                catch (ApiException ex)
                {
                    // A bad value such as enabled=maybe makes the conversion throw ApiException.
                    // The request then gets a 400 with that exception's message, and GetList is
                    // never called.
                    return Request.CreateResponse(HttpStatusCode.BadRequest,
                        _apiHttpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, ex.Message));
                }

                // Example: enabled=true adds the condition Enabled Equals "true", typed Boolean.
                // When enabled is absent, no Enabled condition is added.
                queryFilters.Add(new QueryFilter
                {
                    Field = nameof(Filter.Enabled),
                    Type = QueryFilterFieldType.Boolean,
                    Op = QueryFilterOperation.Equals,
                    Value = enabled
                });
            }

            // appId is passed unparsed next to the Enabled condition, and GetList applies both
            // together with paging and sorting.
            return _pagedFilterController.GetList(Request, offset, limit, sort, _allowedOrderbyStrings, appId,
                queryFilters.ToArray());
        }
        
        [Route("{id}")]
        [HttpGet, 
        SwaggerParameter("id", "The ID of the filter.", null),
        SwaggerDescription("Returns the details of the filter specified by the `id` parameter."),
        SwaggerOperation(Tags = new[] { "Filters" }),
        SwaggerSummary("Gets details of the specified filter."),
        SwaggerResponse(HttpStatusCode.BadRequest, "The filter ID parameter is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.NotFound, "The specified filter ID was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.OK, "Success. The specified filter is returned.",
            typeof(ApiHttpHelper.ApiResponse<ApiFilter>))]
        public HttpResponseMessage Get(string id)
        {
            return _pagedFilterController.Get(Request, id);
        }

        [Route("")]
        [HttpPost,
        SwaggerParameter("filterRequest", "the filter request", null), 
        SwaggerDescription("Creates a new filter, and returns its ID."),
        SwaggerResponseRemoveDefaults,
        SwaggerResponse(HttpStatusCode.Created, "Success. The filter has been created."),
        SwaggerResponseHeader(HttpStatusCode.Created, "Location", "The location of the filter."),
        SwaggerResponse(HttpStatusCode.BadRequest,
        "One of the following errors has occurred:\n" +
        "- The body of the request is malformed.\n" +
        "- The app with the specified 'appId' does not exist.\n" +
        "- One or more connections does not belong to the app with the specified `appId`.\n" +
        "- The cache for one or more connection IDs is not in status \"Generated\".\n" +
        "- The connection does not contain a field with the specified name.",
        typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to create a new filter.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerOperation(Tags = new[] { "Filters" }),
        SwaggerSummary("Creates a new filter.")]
        public HttpResponseMessage Post(ApiFilterRequest filterRequest)
        {
            // A null body skips validation and goes straight to the request controller, which then
            // deals with the missing body.
            if (filterRequest != null)
            {
                try
                {
                    // Each validation failure is an ApiException, so a malformed body gets a 400
                    // here before the service is reached.
                    ValidateApiFilterRequest(filterRequest);
                }
                catch (ApiException ex)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest,
                        _apiHttpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, ex.Message));
                }
            }
            // FiltersApiPath is handed over so the created filter's location can be built from the
            // API path.
            return _pagedFilterRequestController.Post(Request, FiltersApiPath, filterRequest);
        }


        [Route("{id}")]
        [HttpPut,
        SwaggerParameter("id", "ID of the filter to update.", null),
        SwaggerParameter("body", "The filter details to update.", null),
        SwaggerDescription("Updates the filter specified by the `id` parameter."),
        SwaggerResponse(HttpStatusCode.OK, "Success. The details of the updated filter are returned."),
        SwaggerResponseHeader(HttpStatusCode.OK, "Location", "The location of the filter."),
        SwaggerResponse(HttpStatusCode.BadRequest,
        "One of the following errors has occurred:\n" +
        "- The 'id' of the request is malformed.\n" +
        "- The body of the request is malformed.\n" +
        "- The app with the specified 'appId' does not exist.\n" +
        "- The filter does not belong to the app with specified 'appId'.\n" +
        "- One or more connections does not belong to the app with the specified 'appId'.\n" +
        "- The cache of one or more connection is not in status \"Generated\".\n" +
        "- A connection does not contain a field with the specified name.",
        typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to perform an update request.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.NotFound, "The specified filter was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerOperation(Tags = new[] { "Filters" }),
        SwaggerSummary("Updates an existing filter.")]
        public HttpResponseMessage Put(string id, ApiFilterRequest body)
        {
            // With a null body, the id is not converted here, and both values go to the request
            // controller unchanged.
            if (body != null)
            {
                try
                {
                    // The route id overwrites any Id in the body, so the URL alone decides which
                    // filter is updated. If the id is not a valid Guid, the conversion throws and
                    // the request gets a 400 before validation starts.
                    body.Id = _apiHttpHelper.ConvertToGuid(id);
                    ValidateApiFilterRequest(body);
                }
                catch (ApiException ex)
                {
                    return Request.CreateResponse(HttpStatusCode.BadRequest,
                        _apiHttpHelper.GetApiErrorResponse(HttpStatusCode.BadRequest, ex.Message));
                }
            }
            // The id is still passed as a string, next to the body that now carries its parsed
            // Guid.
            return _pagedFilterRequestController.Put(Request, FiltersApiPath, id, body);
        }

        [Route("{id}")]
        [HttpDelete, SwaggerParameter("id", "The ID of the filter to delete.", null),
        SwaggerDescription("Deletes the filter specified by the `id` parameter."),
        SwaggerResponseRemoveDefaults,
            SwaggerResponse(HttpStatusCode.NoContent, "Success. The filter has been deleted."),
        SwaggerResponse(HttpStatusCode.BadRequest, "The ID of the request is malformed.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.Forbidden, "The user is not authorized to delete a filter.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerResponse(HttpStatusCode.NotFound, "The specified filter was not found.",
            typeof(ApiHttpHelper.ApiErrorResponse)),
        SwaggerOperation(Tags = new[] { "Filters" }),
         SwaggerSummary("Deletes a filter.")]
        public HttpResponseMessage Delete(string id)
        {
           // Deletion goes through the ApiFilter controller, not the request controller, because
           // no body is involved.
           return _pagedFilterController.Delete(Request, id);
        }
        #endregion // Methods

        #region Private Methods

        /// <summary>
        /// Checks the shape of a create or update body and stops at the first failure with
        /// ApiException(400, "Malformed request."), so callers cannot tell which rule failed.
        /// Order: Name, then the Enabled, AppId and Fields checks, then each field and each of its
        /// values.
        /// </summary>
        private void ValidateApiFilterRequest(ApiFilterRequest filterRequest)
        {
            // Both a null name and an empty name are rejected.
            if(string.IsNullOrEmpty(filterRequest.Name))
                throw new ApiException(HttpStatusCode.BadRequest, "Malformed request.");

            // Enabled, AppId and Fields go to the same helper with the same message as the other
            // checks, so any failure it reports looks identical to them.
            _apiHttpHelper.ThrowApiExceptionIfNull(filterRequest.Enabled, "Malformed request.");
            _apiHttpHelper.ThrowApiExceptionIfNull(filterRequest.AppId, "Malformed request.");
            _apiHttpHelper.ThrowApiExceptionIfNull(filterRequest.Fields, "Malformed request.");

            // An empty Fields array passes, because the loop simply does not run.
            foreach (var field in filterRequest.Fields)
            {
                // A null entry in Fields, or a field without a name, fails the whole request.
                if (field == null || string.IsNullOrEmpty(field.Name))
                    throw new ApiException(HttpStatusCode.BadRequest, "Malformed request.");

                _apiHttpHelper.ThrowApiExceptionIfNull(field.ConnectionId, "Malformed request.");
                _apiHttpHelper.ThrowApiExceptionIfNull(field.OverrideValues, "Malformed request.");
                _apiHttpHelper.ThrowApiExceptionIfNull(field.Values, "Malformed request.");

                // An empty Values array is allowed only when OverrideValues is true. Example:
                // OverrideValues=false with Values=[] gives a 400, while OverrideValues=true with
                // Values=[] passes.
                if (field.OverrideValues == false && field.OverrideValues != null && field.Values.Length == 0)
                    throw new ApiException(HttpStatusCode.BadRequest, "Malformed request.");

                foreach (var value in field.Values)
                {
                    // Every value needs a non-null Value and a non-empty Type. A null entry in
                    // Values is rejected before any of its members are read.
                    if (value == null || value.Value == null || string.IsNullOrEmpty(value.Type))
                        throw new ApiException(HttpStatusCode.BadRequest, "Malformed request.");

                    // Lower-casing makes the type check case-insensitive, so "Number" or "TEXT"
                    // pass, and the invariant culture keeps that independent of the server's
                    // locale.
                    var type = value.Type.ToLowerInvariant();
                    // Only "number", "expression" and "text" are accepted. Any other type, such as
                    // "date", fails the request.
                    if (type != "number" && type != "expression" && type != "text")
                        throw new ApiException(HttpStatusCode.BadRequest, "Malformed request.");
                }
            }
        }

        #endregion // Private Methods
    }
}
namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Hub endpoints: the list route returns a single hub through the service, and the id, create
    /// and update routes go through the CRUD controller.
    /// </summary>
    [RoutePrefix("npe/hubs")]
    [Authorize]
    public class HubsController : ApiController
    {
        /// <summary>
        /// Built in the constructor by the factory from the same IHubService held in _service.
        /// </summary>
        private readonly CrudPagedController<Hub, Repo.Model.Hub> _crudController;

        private readonly HttpHelper _httpHelper;
        private readonly IHubService _service;

        public HubsController(IHubService service, CrudPagedController<Hub, Repo.Model.Hub>.Factory crudControllerFactory, HttpHelper httpHelper)
        {
            _service = service;
            _httpHelper = httpHelper;

            _crudController = crudControllerFactory(service);
        }

        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            // The list route answers with the one hub returned by GetFirst, wrapped in session and
            // error handling. "Hub not found" is the message handed to the helper.
            return _httpHelper.WithSessionAndErrorHandling<Hub, Repo.Model.Hub>(Request, "Hub not found",
                () => _service.GetFirst());
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            // Lookup by id goes through the shared CRUD controller, not the service, unlike the
            // list route above.
            return _crudController.Get(Request, id);
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(Hub t)
        {
            return _crudController.Post(Request, t);
        }

        [HttpPut, Route("{id}")]
        public HttpResponseMessage Put(Guid id, Hub viewModel)
        {
            return _crudController.Put(Request, id, viewModel);
        }
    }
}
namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Imports an app from a file that was uploaded earlier and is referenced by its file id.
    /// </summary>
    [Authorize]
    [RoutePrefix("npe/import/app")]
    public class AppImportController : ApiController
    {
	    private readonly IAppImportService _appImportService;
	    private readonly IFileService _fileService;
	    private readonly HttpHelper _httpHelper;
	    private readonly ISessionManager _sessionManager;

	    public AppImportController(IFileService fileService, ISessionManager sessionManager, IAppImportService appImportService, HttpHelper httpHelper)
	    {
		    _fileService = fileService;
		    _sessionManager = sessionManager;
		    _appImportService = appImportService;
		    _httpHelper = httpHelper;
	    }

	    [HttpPost, Route("")]
	    public HttpResponseMessage Post(AppImport appImport)
	    {
		    // The whole import runs inside the helper's session and error handling. The helper is
		    // given the view and domain result types and "Failed to import app" as its message.
		    return _httpHelper.WithSessionAndErrorHandling<AppImportResult, Repo.Service.AppImportResult>(Request, "Failed to import app",
			    () =>
			    {
				    // Declared outside the using block so the import result is still in scope
				    // after the stream is disposed.
				    Repo.Service.AppImportResult result = null;
				    var inputStreamFileId = appImport.FileId;
				    // The stream is disposed when the using block ends, so the file is no longer
				    // held open by this code when Delete runs.
				    using (var inputStream = _fileService.Read(inputStreamFileId))
				    {
					    // The import settings carry the app name from the request and the open
					    // file stream as the interchange source.
					    var settings = new AppImportSettings
					    {
						    AppName = appImport.Name,
						    InterchangeFileStream = inputStream,
					    };
					    // If ImportApp throws, the block is left before Delete, so the uploaded
					    // file stays in the file service.
					    result = _appImportService.ImportApp(settings);
				    }
				    // Delete runs only after a successful import, so each uploaded file is
				    // consumed once.
				    _fileService.Delete(inputStreamFileId);
				    return result;
			    }
		    );
	    }
    }
}
