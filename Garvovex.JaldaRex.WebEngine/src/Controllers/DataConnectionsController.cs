/*
 * Exposes data connections and the resources hanging off them under npe/connections, to authorized
 * callers only. Plain CRUD on connections goes through one CrudPagedController built once in the
 * constructor from IDataConnectionService. Nested resources (fields cache, variables, entity
 * lists, values cache, reports, time-based triggers) get a fresh paged controller per request: a
 * sub-service scoped to the route's connection or task id is passed to a stored factory. Value
 * searches and connection verification are two-step. A POST starts the work and returns a request,
 * and later GETs poll status or results by id. Each trigger change is followed by a ping to the
 * scheduler for that task.
 */
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/connections")]
    [Authorize]
    public class DataConnectionsController : ApiController
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(DataConnectionsController));
        
        private readonly CrudPagedController<DataConnection, Repo.Model.DataConnection> _crudController;
        private readonly PagedController<DataConnectionField, Repo.Model.DataConnectionField>.Factory _fieldControllerFactory;
        private readonly HttpHelper _httpHelper;
        private readonly PagedController<IxroRaEntity, Repo.Model.IxroRaEntity>.ActionFactory _qvEntityControllerFactory;
        private readonly IDataConnectionService _service;
        private readonly PagedController<DataConnectionFieldValue, Repo.Model.DataConnectionFieldValue>.Factory _valueControllerFactory;
        private readonly PagedController<Variable, Repo.Model.IxroRaVariable>.Factory _variableControllerFactory;
        private readonly PagedController<BareReport, Repo.Model.Report>.Factory _reportControllerFactory;
        private readonly CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory _timeBasedTriggerPagedControllerFactory;
        private readonly ISchedulerClient _schedulerClient;
        private readonly Options _options;
        private readonly IMapper _mapper;
        private readonly ConnectionStringDiagnoserService _connectionStringDiagnoserService;

        public DataConnectionsController(IDataConnectionService service,
            CrudPagedController<DataConnection, Repo.Model.DataConnection>.Factory crudControllerFactory,
            PagedController<DataConnectionField, Repo.Model.DataConnectionField>.Factory fieldControllerFactory,
            PagedController<DataConnectionFieldValue, Repo.Model.DataConnectionFieldValue>.Factory valueControllerFactory,
            PagedController<IxroRaEntity, Repo.Model.IxroRaEntity>.ActionFactory qvEntityControllerFactory,
            PagedController<Variable, Repo.Model.IxroRaVariable>.Factory variableControllerFactory,
            CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger>.Factory
                timeBasedTriggerPagedControllerFactory,
            PagedController<BareReport, Repo.Model.Report>.Factory reportControllerFactory,
            HttpHelper httpHelper,
            ISchedulerClient schedulerClient,
            Options options,
            IMapper mapper,
            ConnectionStringDiagnoserService connectionStringDiagnoserService)
        {
            _service = service;
            // Only the connection CRUD controller can be built up front, because its service
            // doesn't depend on a route id. The other factories are kept and invoked per request
            // with id-scoped services.
            _crudController = crudControllerFactory(service);
            _fieldControllerFactory = fieldControllerFactory;
            _valueControllerFactory = valueControllerFactory;
            _qvEntityControllerFactory = qvEntityControllerFactory;
            _variableControllerFactory = variableControllerFactory;
            _reportControllerFactory = reportControllerFactory;
            _timeBasedTriggerPagedControllerFactory = timeBasedTriggerPagedControllerFactory;
            _httpHelper = httpHelper;
            _schedulerClient = schedulerClient;
            _options = options;
            _mapper = mapper;
            _connectionStringDiagnoserService = connectionStringDiagnoserService;
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            // This overload serves a single connection by id. The paged list lives on the empty
            // route.
            return _crudController.Get(Request, id);
        }

        #region FieldsCache

        private PagedController<DataConnectionField, Repo.Model.DataConnectionField>
            CreateFieldsCacheController(Guid connectionId)
        {
            // The fields cache service is scoped to one connection, so each request gets a
            // controller bound to that connection.
            var service = _service.GetFieldsCacheService(connectionId);

            var result = _fieldControllerFactory(service);

            return result;
        }

        private PagedController<Variable, Repo.Model.IxroRaVariable>
            CreateVariableController(Guid connectionId)
        {
            var service = _service.GetVariablesService(connectionId);
            return _variableControllerFactory(service);
        }

        [Route("{connectionId}/fieldscache")]
        [HttpGet]
        public HttpResponseMessage Get(Guid connectionId, int page, int count, string orderBy)
        {
            // Paging and ordering come straight from the query string and are forwarded unchanged.
            return CreateFieldsCacheController(connectionId).Get(Request, page, count, orderBy);
        }

        [HttpGet]
        [Route("{connectionId}/variables")]
        public HttpResponseMessage GetVariables(Guid connectionId)
        {
            // Page 0 with a count of 10000, ordered by Name, returns the variables in one
            // fixed-size page. Anything beyond 10000 is not returned.
            return CreateVariableController(connectionId).Get(Request, 0, 10000, "Name");
        }

        [HttpGet]
        [Route("{connectionId}/reportsqventities")]
        public HttpResponseMessage GetQvEntitiesForReports(Guid connectionId)
        {
            // Entities are fetched as one fixed page of up to 10000, ordered by QvId.
            return CreateQvEntitiyControllerForReports(connectionId).Get(Request, 0, 10000, "QvId");
        }

        private PagedController<IxroRaEntity, Repo.Model.IxroRaEntity>
            CreateQvEntitiyControllerForReports(Guid connectionId)
        {
            var service = _service.GetQvEntityService(connectionId);

            // The ActionFactory takes a page-fetching delegate rather than a service. This
            // delegate forwards only lastId and count, so the third argument and the filters
            // passed in by the paged controller are not used.
            return
                _qvEntityControllerFactory((lastId, count, _, filters) => service.GetDataPageForReports(lastId, count));
        }

        [Route("{connectionId}/conditionsqventities")]
        [HttpGet]
        public HttpResponseMessage GetQvEntitiesForConditions(Guid connectionId)
        {
            return CreateQvEntitiyControllerForConditions(connectionId).Get(Request, 0, 10000, "QvId");
        }

        private PagedController<IxroRaEntity, Repo.Model.IxroRaEntity>
            CreateQvEntitiyControllerForConditions(Guid connectionId)
        {
            var service = _service.GetQvEntityService(connectionId);

            // The same as the reports variant, except pages come from GetDataPageForConditions.
            return
                _qvEntityControllerFactory(
                    (lastId, count, _, filters) => service.GetDataPageForConditions(lastId, count));
        }

        #endregion

        #region ValuesCache

        [Route("search/{searchId}")]
        [HttpGet]
        public HttpResponseMessage GetValuesCacheFromQv(Guid connectionId, Guid fieldId, Guid searchId, int page, int count, string orderBy)
        {
            return null;
        }

        [HttpGet]
        [Route("{connectionId}/fields/{fieldId}/valuescache")]
        public HttpResponseMessage GetValuesCache(Guid connectionId, Guid fieldId, int page, int count, string orderBy)
        {
            // The values cache is scoped by both connection and field, so both route ids select
            // the service.
            return CreateValuesCacheController(connectionId, fieldId).Get(Request, page, count, orderBy);
        }

        [Route("{connectionId}/fields/{fieldId}/search")]
        [HttpPost]
        public HttpResponseMessage SearchValuesCache(HttpRequestMessage request, Guid connectionId, Guid fieldId, FilterFieldValueSearch search)
        {
            // The search text is read before entering the session wrapper, so this access happens
            // outside its error handling.
            string query = search.SearchString;

            return _httpHelper.WithSessionErrorHandlingNoRemapping(request, "Cache not found", () =>
            {
                IDataConnectionFieldValuesService service = _service.GetValuesCacheService(connectionId, fieldId);

                // This only creates the search request with 1000 as the second argument. Progress
                // and results are fetched separately through the searchstatus and searchresult
                // routes by search id.
                var searchRequest = service.CreateSearchRequest(query, 1000);

                return searchRequest;
            });
        }

        [HttpGet]
        [Route("{connectionId}/fields/{fieldId}/searchstatus/{searchId}")]
        public HttpResponseMessage GetSearchStatus(HttpRequestMessage request, Guid connectionId, Guid fieldId, Guid searchId)
        {
            // Both type arguments are the repository status type, so the status is returned
            // without converting to a different view type.
            return _httpHelper.WithSessionAndErrorHandling<Repo.Model.FieldValueSearchRequestStatus, Repo.Model.FieldValueSearchRequestStatus>(request, "Cache not found", () =>
            {
                IDataConnectionFieldValuesService service = _service.GetValuesCacheService(connectionId, fieldId);
                return service.SearchStatus(searchId);
            });
        }

        [Route("{connectionId}/fields/{fieldId}/searchresult/{searchId}")]
        [HttpGet]
        public HttpResponseMessage GetSearchResult(HttpRequestMessage request, Guid connectionId, Guid fieldId, Guid searchId)
        {
            // The NoRemapping helper returns the service's search result directly, with no mapping
            // to a view model.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(request, "Cache not found", () =>
            {
                IDataConnectionFieldValuesService service = _service.GetValuesCacheService(connectionId, fieldId);
                return service.SearchResult(searchId);
            });
        }

        private PagedController<DataConnectionFieldValue, Repo.Model.DataConnectionFieldValue>
            CreateValuesCacheController(Guid connectionId, Guid fieldId)
        {
            // This is the same connection-plus-field scoping that SearchValuesCache and the status
            // routes use.
            var service = _service.GetValuesCacheService(connectionId, fieldId);

            var result = _valueControllerFactory(service);

            return result;
        }

        #endregion

        #region DataConnection

        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            // With no id in the route, this overload is the paged listing of all connections.
            return _crudController.Get(Request, page, count, orderBy);
        }


        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // The filter body carries paging, ordering and filters in one object. The filters are
            // copied to an array for the CRUD controller.
            return _crudController.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(DataConnection cn)
        {
            // Create and update are passed straight to the shared CRUD controller.
            return _crudController.Post(Request, cn);
        }

        [Route("{id}")]
        [HttpPut]
        public HttpResponseMessage Put(Guid id, DataConnection cn)
        {
            return _crudController.Put(Request, id, cn);
        }

        [HttpPut]
        [Route("{id}/cache")]
        public HttpResponseMessage CacheRebuild(HttpRequestMessage request, Guid id, DataConnection t)
        {
            // Cache generation is started for the route id alone, and the body and request
            // parameters are not read. The result is typed as a Repo.Model.DataConnection mapped
            // to the DataConnection view.
            return _httpHelper.WithSessionAndErrorHandling<DataConnection, Repo.Model.DataConnection>(Request, "Cache could not be refreshed", () =>
                _service.RunGenerateCacheTask(id, false)
            );
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _crudController.Delete(Request, id);
        }

        #endregion

        #region DataTasks

        private PagedController<BareReport, Repo.Model.Report> CreteReportsController(Guid connectionId)
        {
            // The reports service is scoped to the connection.
            var service = _service.GetReportsService(connectionId);

            var result = _reportControllerFactory(service);

            return result;
        }

        [HttpGet]
        [Route("{connectionId}/reports")]
        public HttpResponseMessage GetReports(Guid connectionId)
        {
            // Returns at most 100 reports in one page, ordered by title.
            return CreteReportsController(connectionId).Get(Request, 0, 100, nameof(BareReport.Title));
        }

        #endregion

        #region TimeBasedTrigger

        private CrudPagedController<TimeBasedTrigger, Repo.Model.TimeBasedTrigger> CreateTriggerController(
            Guid taskId)
        {
            // The trigger service is scoped to the route's task id, so every trigger route acts
            // only within that task.
            var service = _service.GetTriggerService(taskId);
            return _timeBasedTriggerPagedControllerFactory(service);
        }

        [Route("{taskId}/triggers")]
        public HttpResponseMessage GetTriggers(Guid taskId, int page, int count, string orderBy)
        {
            return
                CreateTriggerController(taskId)
                    .Get(Request, page, count, orderBy);
        }

        [Route("{taskId}/triggers/{id}")]
        public HttpResponseMessage GetTrigger(Guid taskId, Guid id)
        {
            return
                CreateTriggerController(taskId)
                    .Get(Request, id);
        }

        [Route("{taskId}/triggers")]
        [HttpPost]
        public HttpResponseMessage PostTrigger(Guid taskId, TimeBasedTrigger t)
        {
            // The scheduler is pinged after the save, whatever status the response carries.
            var response = CreateTriggerController(taskId).Post(Request, t);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}")]
        [HttpPut]
        public HttpResponseMessage PutTrigger(Guid taskId, Guid id, TimeBasedTrigger viewModel)
        {
            // The ping follows the update so the scheduler hears about the task after the trigger
            // has been changed.
            HttpResponseMessage response = CreateTriggerController(taskId).Put(Request, id, viewModel);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}/enable")]
        [HttpPut]
        public HttpResponseMessage EnableTriggers(Guid taskId, Guid id, TimeBasedTrigger viewModel)
        {
            // Enabling is a full Put of the posted view model to the same trigger. What changes
            // depends entirely on that model.
            HttpResponseMessage response = CreateTriggerController(taskId).Put(Request, id, viewModel);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        [Route("{taskId}/triggers/{id}")]
        [HttpDelete]
        public HttpResponseMessage DeleteTrigger(Guid taskId, Guid id)
        {
            // Deleting also pings the scheduler so it hears about the task after the trigger is
            // removed.
            var response = CreateTriggerController(taskId).Delete(Request, id);
            _schedulerClient.PingTask(taskId);
            return response;
        }

        #endregion
		#region TestConnection

        [HttpPost]
        [Route("verify")]
        public HttpResponseMessage VerifyConnection(DataConnection cn)
        {
            // The posted view is mapped to the repository model before testing. The Guid returned
            // identifies the verification request for polling.
            return _httpHelper.WithSessionErrorHandlingNoRemapping<Guid>(Request, "Verification failed", () =>
            {
                var cnToTest = _mapper.Map<Repo.Model.DataConnection>(cn);
                return _connectionStringDiagnoserService.VerificationRequest(cnToTest);
            });
        }

        [HttpGet]
        [Route("verify/{requestId}")]
        public HttpResponseMessage GetVerifyConnectionStatus(HttpRequestMessage request, Guid requestId)
        {
            // The status for a request id is mapped from the repository verification model to the
            // DataConnectionVerification view.
            return _httpHelper.WithSessionAndErrorHandling<DataConnectionVerification, Repo.Model.DataConnectionVerification>(request, "Verification status not found", () 
                => _connectionStringDiagnoserService.VerificationRequestStatus(requestId));
        }

        #endregion
    }
}
