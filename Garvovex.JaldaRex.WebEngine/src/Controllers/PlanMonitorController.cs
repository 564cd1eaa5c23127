/*
 * Returns the scheduler's plan-monitor message as JSON to admin users. A successful read from the
 * scheduler topology is stored in the static
 * PlanMonitorPersistenceHelper.LastValidResponseFromQueue, shared by all requests, and any
 * exception in the handler returns that stored value with 200 OK instead of an error.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Utils;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/exps-control/plan")]
    public class PlanMonitorController : ApiController
    {
        private readonly ISchedulerRabbitTopology _rabbitTopology;
        private readonly IAuthenticationService _authenticationService;


        public PlanMonitorController(IAuthenticationService authenticationService, ISchedulerRabbitTopology rabbitTopology)
        {
            _authenticationService = authenticationService;
            _rabbitTopology = rabbitTopology;
        }

        [Route("")]
        [HttpGet]
        public HttpResponseMessage Get()
        {
            try
            {
                // Non-admins get 403 before the queue is read.
                if (!CheckUserAdmin()) return new HttpResponseMessage(HttpStatusCode.Forbidden) { ReasonPhrase = "User must be admin" };
                PlanMonitorPersistenceHelper.LastValidResponseFromQueue = _rabbitTopology.GetPlanMonitorMessage();
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent(JsonConvert.SerializeObject(PlanMonitorPersistenceHelper.LastValidResponseFromQueue))
                };
            }
            catch (Exception)
            {
                // Serializes whatever was stored last, which is JSON null if no read has yet
                // succeeded.
                return new HttpResponseMessage()
                {
                    StatusCode = HttpStatusCode.OK,
                    Content = new StringContent(JsonConvert.SerializeObject(PlanMonitorPersistenceHelper.LastValidResponseFromQueue))
                };
            }
        }

        /// <summary>
        /// A request with no current user counts as not admin.
        /// </summary>
        private bool CheckUserAdmin()
        {
            var currentUser = _authenticationService.GetCurrentUser();

            if (currentUser != null)
            {
                return currentUser.IsAdminFromRoles();
            }

            return false;
        }

    }
}
