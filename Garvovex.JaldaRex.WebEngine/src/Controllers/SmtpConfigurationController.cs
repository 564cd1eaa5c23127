/*
 * Exposes SMTP settings over authorized HTTP routes. Plain CRUD by id goes through a paged CRUD
 * helper built on the same configuration service. The default lookup, host check and test send
 * call that service directly inside the shared HttpHelper wrappers. Each action returns the
 * HttpResponseMessage the helper builds, so status codes and error bodies come from the helper
 * rather than from this class.
 */
using Autofac.Integration.WebApi;
using AutoMapper;
using Garvovex.JaldaRex.Repo.Service;
using System;
using System.Net.Http;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/emailsettings")]
    [Authorize]
    public class SmtpConfigurationController : ApiController
    {
        private readonly ICrudPagedController<Model.SmtpConfiguration, Repo.Model.SmtpConfiguration> _pagedController;
        private readonly HttpHelper _httpHelper;
        private readonly ISmtpConfigurationService _service;
        private readonly IMapper _mapper;

        private readonly Common.Utils.NPLog _log = Common.Utils.NPLogManager.GetLogger(typeof(SmtpConfigurationController));

        public SmtpConfigurationController(ISmtpConfigurationService service, IMapper mapper,
            HttpHelper httpHelper,
            CrudPagedController<Model.SmtpConfiguration, Repo.Model.SmtpConfiguration>.Factory pagedControllerFactory)
        {
            // The factory binds the generic CRUD helper to this service, so Get, Post, Put and
            // Delete by id work on the same store as the direct service calls.
            _pagedController = pagedControllerFactory(service);
            _httpHelper = httpHelper;
            _service = service;
            _mapper = mapper;
        }

        /// <summary>
        /// There is no verb attribute here: Web API picks GET from the Get name prefix, which keeps
        /// this action apart from the POST on the same empty route.
        /// </summary>
        [Route("")]
        public HttpResponseMessage GetFirstorDefault(HttpRequestMessage request)
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.SmtpConfiguration, Repo.Model.SmtpConfiguration>(request, "Smtp not found", () => _service.Get());
        }

        [HttpGet]
        [Route("defaultemail")]
        public HttpResponseMessage GetDefaultEmailAddress(HttpRequestMessage request)
        {
            return _httpHelper.WithSessionAndErrorHandling<Model.EmailAddress, Repo.Model.EmailAddress>(request, "Smtp not found", () => _service.GetDefaultEmailAddress());
        }

        [Route("{id}")]
        public HttpResponseMessage Get(Guid id)
        {
            return _pagedController.Get(Request, id);
        }

        [Route("")]
        [HttpPost]
        public HttpResponseMessage Post(Model.SmtpConfiguration t)
        {
            return _pagedController.Post(Request, t);
        }

        [Route("{id}")]
        [HttpPut]
        public HttpResponseMessage Put(Guid id, Model.SmtpConfiguration viewModel)
        {
            return _pagedController.Put(Request, id, viewModel);
        }

        [HttpDelete]
        [Route("{id}")]
        public HttpResponseMessage Delete(Guid id)
        {
            return _pagedController.Delete(Request, id);
        }

        [HttpPost]
        [Route("checksmtphost")]
        public HttpResponseMessage CheckValidSmtpHost([FromBody]string address)
        {
            // The body is bound as a single string and sent through the NoRemapping wrapper, which
            // takes no view or repository type arguments, unlike WithSessionAndErrorHandling.
            return _httpHelper.WithSessionErrorHandlingNoRemapping(Request, "Id not found", () => _service.CheckSmtpHost(address));
        }

        [Route("testemail")]
        [HttpPost]
        public HttpResponseMessage TestSmtpServer(Model.SmtpConfiguration t)
        {
            return _httpHelper.WithSessionErrorHandlingNoRemapping(
                Request
                , "Id not found"
                , () =>
                    {
                        var target = _mapper.Map<Repo.Model.SmtpConfiguration>(t);
                        var resultTask = _service.TestSmtpServer(target);
                        try
                        {
                            // Reading Result blocks until the send finishes; a null result counts
                            // as success and yields true, and any other result yields false. If
                            // the task faulted, Result throws, and the catch logs a warning and
                            // rethrows it wrapped as a generic ServiceException, leaving the
                            // wrapper to build the error response.
                            return resultTask.Result == null;
                        }
                        catch (Exception ex)
                        {
                            _log.WarnFormat("Error sending test email: {0}", ex.Message);
                            throw new Repo.ServiceException("SMTP error", Repo.ServiceExceptionCode.GenericError, ex);
                        }
                    }
                );
        }
    }
}
