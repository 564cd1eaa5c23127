/*
 * Serves the lost-password flow over HTTP: looking up a reset request by token, creating a request
 * and mailing its link, and applying a new password. Every action runs its work as a delegate
 * inside HttpHelper's session and error wrapper, and hands the wrapper a failure message. The
 * lookup and the create actions both call DeleteExpiredRequests before they touch the store. A
 * reset then sends a confirmation email and removes the user's pending request.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/lostpassword")]
    public class PasswordResetController : ApiController
    {
        private readonly HttpHelper _httpHelper;
        private readonly IMapper _mapper;
        private readonly IPasswordResetService _service;
        private readonly ISmtpConfigurationService _smtpConfigurationService;

        public PasswordResetController(IPasswordResetService service,
            ISmtpConfigurationService smtpConfigurationService, HttpHelper httpHelper, IMapper mapper)
        {
            _service = service;
            _smtpConfigurationService = smtpConfigurationService;
            _httpHelper = httpHelper;
            _mapper = mapper;
        }

        [Route("{token}")]
        [HttpGet]
        public HttpResponseMessage GetResetToken(string token)
        {
            return _httpHelper.WithSessionAndErrorHandling<PasswordResetRequest, Repo.Model.PasswordResetRequest>(
                Request,
                "Invalid token",
                delegate
                {
                    // Cleanup runs before Get, so the token is looked up only after
                    // DeleteExpiredRequests has finished.
                    _service.DeleteExpiredRequests();
                    return _service.Get(token);
                });
        }

        [HttpPost]
        [Route("")]
        public HttpResponseMessage CreateResetToken(PasswordResetAddress t)
        {
            return _httpHelper.WithSessionErrorHandlingNoRemapping<PasswordResetAddress>(Request,
                "Can't send reset request",
                delegate
                {
                    _service.DeleteExpiredRequests();
                    var request = _service.CreateRequest(t.Email);
                    // A null request skips the whole mailing branch, but the posted address is
                    // still returned, so the response is the same whether or not a request was
                    // created.
                    if (request != null)
                    {
                        var baseUrl = _service.GetBaseUrl(t.Portal);
                        if (string.IsNullOrEmpty(baseUrl))
                        {
                            baseUrl = $"https://{Request.Headers.Host}";
                        }

                        // The URL is checked first and SMTP second, and both checks throw before
                        // SendResetLinkEmail, so no mail goes out with an invalid link or without
                        // an SMTP configuration.
                        if (!UriUtils.IsValidHttpUrl(baseUrl))
                        {
                            throw new InvalidOperationException(
                                $"The password reset address \"{baseUrl}\" is an invalid URL.");
                        }

                        if (!_smtpConfigurationService.IsSmtpConfigured())
                        {
                            throw new Repo.ServiceException("No smtp configuration present in the database",
                                Repo.ServiceExceptionCode.NoSmtpConfiguration);
                        }

                        _service.SendResetLinkEmail(request, baseUrl);
                    }

                    return t;
                });
        }

        /// <summary>
        /// The action has no verb attribute and its name starts with no verb, so Web API binds it
        /// to POST.
        /// </summary>
        [Route("reset")]
        public HttpResponseMessage ResetPassword(PasswordResetRequest t)
        {
            return _httpHelper.WithSessionAndErrorHandling<PasswordResetRequest, Repo.Model.PasswordResetRequest>(
                Request,
                "Can't reset",
                delegate
                {
                    // The order matters. DeleteRequest needs request.User from the reset result.
                    // If ResetPassword throws, no confirmation is sent and the pending request
                    // stays.
                    var request = _service.ResetPassword(_mapper.Map<Repo.Model.PasswordResetRequest>(t));
                    _service.SendConfirmationEmail(request);
                    _service.DeleteRequest(request.User);
                    return request;
                });
        }
    }
}
