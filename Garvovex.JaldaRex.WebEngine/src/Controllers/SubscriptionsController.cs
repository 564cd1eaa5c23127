/*
 * Serves subscription listings and edits under authorized routes by handing each request to one of
 * several generic paged or CRUD helpers, built in the constructor from the list, subscription and
 * task services. The listing routes differ only in which data-page source their helper calls.
 * Every write route also calls PingTask on the scheduler client: after a successful create it
 * passes the created task's id, and otherwise it passes the route id.
 */
using Autofac.Integration.WebApi;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.Repo.Service;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/subscriptions")]
    [Authorize]
    public class SubscriptionsController : ApiController
    {
        private readonly PagedController<
            BarePublishReportTask, Repo.Model.PublishReportTask>
            _corporateSubscriptionController;

        private readonly PagedController<
            BarePublishReportTask, Repo.Model.PublishReportTask>
            _personalSubscriptionController;

        private readonly ISchedulerClient _schedulerClient;

        private readonly ICrudPagedController<Model.Subscription, Repo.Model.Subscription>
            _subscriptionController;

        private readonly PagedController<
            BarePublishReportTask, Repo.Model.PublishReportTask> _subscriptionListController;

        private readonly CrudPagedController<
            BarePublishReportTask, Repo.Model.PublishReportTask> _taskController;

        private ISubscriptionService _subscriptionService;

        public SubscriptionsController(ISubscriptionService subscriptionService,
            ISubscriptionListService subscriptionListService,
            IPublishReportTaskService taskService,
            CrudPagedController<Model.Subscription, Repo.Model.Subscription>.Factory subscriptionControllerFactory,
            PagedController<BarePublishReportTask, Repo.Model.PublishReportTask>.Factory subscriptionListControllerFactory,
            PagedController<BarePublishReportTask, Repo.Model.PublishReportTask>.ActionFactory subscriptionActionControllerFactory,
            CrudPagedController<BarePublishReportTask, Repo.Model.PublishReportTask>.Factory taskControllerFactory,
            ISchedulerClient schedulerClient
        )
        {
            _subscriptionListController = subscriptionListControllerFactory(subscriptionListService);
            _subscriptionController = subscriptionControllerFactory(subscriptionService);
            // The personal and corporate helpers come from the same action factory, but each is
            // bound to a different list-service page method, so only the data source differs
            // between them.
            _personalSubscriptionController =
                subscriptionActionControllerFactory(subscriptionListService.GetDataPagePersonal);
            _corporateSubscriptionController =
                subscriptionActionControllerFactory(subscriptionListService.GetDataPageCorporate);
            _taskController = taskControllerFactory(taskService);
            _schedulerClient = schedulerClient;
        }

        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // Filters must be non-null, since ToArray on a null sequence throws before the helper
            // runs; Page, Count and OrderBy pass through unchanged.
            return _subscriptionListController.Get(Request, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("personal/filter")]
        public HttpResponseMessage PersonalFilter(FilterRequest filterRequest)
        {
            return _personalSubscriptionController.Get(Request, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("corporate/filter")]
        public HttpResponseMessage CorporateFilter(FilterRequest filterRequest)
        {
            return _corporateSubscriptionController.Get(Request, filterRequest.Page, filterRequest.Count,
                filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [HttpPut]
        [Route("personal/{id}/enable")]
        public HttpResponseMessage Enable(Guid id, BarePublishReportTask viewModel)
        {
            // Enabling updates the task through the task CRUD helper, not the subscription one,
            // and the scheduler is pinged with the id whatever status the update returned.
            var response = _taskController.Put(Request, id, viewModel);
            _schedulerClient.PingTask(id);
            return response;
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _subscriptionController.Get(Request, id);
        }

        [HttpPost]
        [Route("")]
        public HttpResponseMessage Create(Subscription s)
        {
            HttpResponseMessage response = _subscriptionController.Post(Request, s);
            if (response.IsSuccessStatusCode)
            {
                // A successful post is expected to carry an ObjectContent wrapping
                // ActionResponse<Subscription>; these casts throw if the helper returns any other
                // content type.
                var content = (ObjectContent<ActionResponse<Subscription>>)response.Content;
                var actionResponse = (ActionResponse<Subscription>)content.Value;
                // The ping uses the id of the subscription's task, not of the subscription itself,
                // and it is skipped when the post failed.
                Guid taskId = actionResponse.Result.Task.Id;
                _schedulerClient.PingTask(taskId);
            }
            return response;
        }

        [Route("{id}")]
        [HttpPut]
        public HttpResponseMessage Update(Guid id, Subscription viewModel)
        {
            // Unlike Create, the ping runs even when the update failed, and it uses the
            // subscription id from the route.
            var response = _subscriptionController.Put(Request, id, viewModel);
            _schedulerClient.PingTask(id);
            return response;
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            // The scheduler is pinged after the delete regardless of its outcome, with the deleted
            // subscription's id.
            var response = _subscriptionController.Delete(Request, id);
            _schedulerClient.PingTask(id);
            return response;
        }
    }
}
