/*
 * Serves authenticated CRUD and paging for conditions and for the rules nested under each
 * condition at npe/conditions. Condition requests go to a single paged controller built once from
 * the condition service in the constructor. Rule requests instead build a fresh rule service for
 * the route's condition id and wrap it in a new paged controller on each call, so every rule
 * operation runs against that condition's service. Rule listing uses the bare rule model, while
 * single-rule get, create, update and delete use the full rule model.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/conditions")]
    [Authorize]
    public class ConditionsController : ApiController
    {
        /// <summary>
        /// Factories are kept rather than controllers because a rule controller needs a
        /// condition-scoped service that only exists once the route's conditionId is known.
        /// </summary>
        private readonly CrudPagedController<BareConditionRule, Repo.Model.ConditionRule>.Factory
            _bareRuleControllerFactory;

        private readonly CrudPagedController<BareCondition, Repo.Model.Condition> _pagedController;

        private readonly CrudPagedController<ConditionRule, Repo.Model.ConditionRule>.Factory
            _ruleControllerFactory;

        /// <summary>
        /// Takes a condition id and returns an IConditionRuleService for that condition; called
        /// once per rule request.
        /// </summary>
        private readonly ConditionRuleService.Factory _ruleServiceFactory;

        public ConditionsController(
            CrudPagedController<BareCondition, Repo.Model.Condition>.Factory pagedControllerFactory,
            CrudPagedController<BareConditionRule, Repo.Model.ConditionRule>.Factory bareRuleControllerFactory,
            CrudPagedController<ConditionRule, Repo.Model.ConditionRule>.Factory ruleControllerFactory,
            ConditionRuleService.Factory ruleServiceFactory,
            IConditionService service)
        {
            _bareRuleControllerFactory = bareRuleControllerFactory;
            _ruleControllerFactory = ruleControllerFactory;
            _ruleServiceFactory = ruleServiceFactory;
            // The condition service is used only here, to build the one condition controller
            // shared by all condition routes.
            _pagedController = pagedControllerFactory(service);
        }

        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _pagedController.Get(Request, page, count, orderBy);
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _pagedController.Get(Request, id);
        }

        [Route("filter")]
        [HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            return _pagedController.Get(Request,
                filterRequest.Page, 
                filterRequest.Count, 
                filterRequest.OrderBy,
                filterRequest.Filters.ToArray());
        }

        [HttpPost]
        [Route("")]
        public HttpResponseMessage Post(BareCondition t)
        {
            return _pagedController.Post(Request, t);
        }

        [HttpPut]
        [Route("{id}")]
        public HttpResponseMessage Put(Guid id, BareCondition viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [HttpPut]
        [Route("{id}/enable")]
        public HttpResponseMessage Enable(Guid id, BareCondition viewModel)
        {
            // Only Enabled is copied from the posted model onto the stored condition; a body with
            // Enabled false disables it and leaves the other stored fields as they are.
            return _pagedController.ChangeAction(Request, id, viewModel,
                (tv, td) => { td.Enabled = tv.Enabled; });
        }

        [Route("{id}")]
        [HttpDelete]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        [Route("{conditionId}/rules")]
        [HttpGet]
        public HttpResponseMessage GetConditionRules(Guid conditionId, int page, int count,
            string orderBy)
        {
            // Lists one condition's rules with the bare model; page, count and orderBy pass
            // through unchanged.
            return CreateBareRuleController(conditionId).Get(Request, page, count, orderBy);
        }

        [Route("{conditionId}/rules/{id}")]
        [HttpGet]
        public HttpResponseMessage GetField(Guid conditionId, Guid id)
        {
            // The methods named with Field act on condition rules; each builds its controller from
            // conditionId before acting on the rule id.
            return CreateRuleController(conditionId).Get(Request, id);
        }

        [HttpPost]
        [Route("{conditionId}/rules")]
        public HttpResponseMessage PostField(Guid conditionId, ConditionRule t)
        {
            return CreateRuleController(conditionId).Post(Request, t);
        }

        [Route("{conditionId}/rules/{id}")]
        [HttpPut]
        public HttpResponseMessage PutField(Guid conditionId, Guid id, ConditionRule viewModel)
        {
            return CreateRuleController(conditionId).Put(Request, id, viewModel);
        }

        [Route("{conditionId}/rules/{id}")]
        [HttpDelete]
        public HttpResponseMessage DeleteField(Guid conditionId, Guid id)
        {
            return CreateRuleController(conditionId).Delete(Request, id);
        }

        /// <summary>
        /// Both helpers build a new service and controller on every call; nothing is cached between
        /// requests.
        /// </summary>
        private CrudPagedController<BareConditionRule, Repo.Model.ConditionRule> CreateBareRuleController(Guid conditionId)
        {
            IConditionRuleService ruleService = _ruleServiceFactory(conditionId);

            return _bareRuleControllerFactory(ruleService);
        }

        private CrudPagedController<ConditionRule, Repo.Model.ConditionRule> CreateRuleController(
            Guid conditionId)
        {
            IConditionRuleService ruleService = _ruleServiceFactory(conditionId);

            return _ruleControllerFactory(ruleService);
        }
    }
}
