/*
 * Runs the service-provider side of SAML single sign-on with ComponentSpace. The GET action finds
 * the SAML configuration for an entity ID and reads the identity provider's HTTP-Redirect endpoint
 * from its metadata. It then answers with a 302 whose URL carries an encoded AuthnRequest. The
 * POST action takes the provider's form post and passes it, with the certificate from the same
 * metadata and the configuration, to the authentication service's SamlLogin. Afterwards it
 * redirects to the configuration's RedirectUri and reports the user id in a header. Both actions
 * do their store work inside the session manager's WithSession.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Http;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Metadata;
using ComponentSpace.SAML2.Protocols;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.SAML;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Controllers.API;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("login/saml")]
    public class SamlLoginController : ApiController
    {
        private static readonly string LoginRoute = "login/saml";
        /// <summary>
        /// This is a shared static logger, used only for the hint written when no redirect target
        /// is known.
        /// </summary>
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(SamlLoginController));

        private readonly IAuthenticationService _authenticationService;
        private readonly ISamlConfigurationService _samlConfigurationService;
        private readonly ISessionManager _sessionManager;

        public SamlLoginController(IAuthenticationService authenticationService,
            ISamlConfigurationService samlConfigurationService, ISessionManager sessionManager)
        {
            _authenticationService = authenticationService;
            _samlConfigurationService = samlConfigurationService;
            _sessionManager = sessionManager;
        }

        /// <summary>
        /// Issuer is the service provider's entity ID. Index 0 selects the assertion consumer
        /// endpoint with that index in the service provider's metadata. Destination is set to the
        /// same URL the request is then sent to.
        /// </summary>
        private AuthnRequest CreateAuthnRequest(string entityId, string destination)
        {
            var request = new AuthnRequest
            {
                Issuer = new Issuer(entityId),
                AssertionConsumerServiceIndex = 0,
                Destination = destination
            };

            return request;
        }

        [Route("sso/{entityId}")]
        [HttpGet]
        public HttpResponseMessage SingleSignOn(string entityId)
        {
            var response = Request.CreateResponse();

            // The url stays null when the lambda throws, so the 401 set in the catch remains the
            // final status.
            string url = null;
            try
            {
                url = _sessionManager.WithSession(() =>
                {
                    var samlConfig = _samlConfigurationService.GetByEntityId(entityId);
                    // A missing configuration is turned into an exception, which the catch below
                    // maps to 401.
                    if (samlConfig == null) throw new Exception($"No configurations with the given Entity ID {entityId}.");

                    var idpMetadataStream = _samlConfigurationService.ReadMetadataFile(samlConfig);
                    var httpRedirectUrl = SamlSupport.ReadHttpRedirectUrl(idpMetadataStream);

                    var request = CreateAuthnRequest(samlConfig.EntityId, httpRedirectUrl);
                    // Per the HTTP-Redirect binding, the request XML is deflated, base64-encoded
                    // and placed in the URL's query string.
                    return HTTPRedirectBinding.CreateRequestRedirectURL(httpRedirectUrl, request.ToXml());
                });
            }
            catch (Exception)
            {
                response.StatusCode = HttpStatusCode.Unauthorized;
            }

            if (url != null)
            {
                // This branch only runs when no exception occurred, so a 302 never overwrites the
                // 401.
                response.StatusCode = HttpStatusCode.Found;
                response.Headers.Location = new Uri(url);
            }

            return response;
        }

        [HttpPost]
        [Route("{entityId}")]
        public HttpResponseMessage Login(string entityId, System.Net.Http.Formatting.FormDataCollection formData)
        {
            var response = new ActionResponse<Guid?>();
            Guid? userId = null;
            Uri redirectUri = null;
            try
            {
                // Runs under ReadCommitted isolation, and SamlLogin's result becomes the user id.
                userId = _sessionManager.WithSession(() =>
                {
                    var samlConfig = _samlConfigurationService.GetByEntityId(entityId);
                    if (samlConfig == null) throw new Exception($"No configurations with the given Entity ID {entityId}.");

                    // RedirectUri is captured before the metadata read and the login, so a failed
                    // login with a known configuration still redirects, just without X-USERID.
                    redirectUri = samlConfig.RedirectUri;

                    var idpMetadataStream = _samlConfigurationService.ReadMetadataFile(samlConfig);
                    X509Certificate2 certificate = SamlSupport.ReadX509Certificates(idpMetadataStream);
                    return _authenticationService.SamlLogin(formData, certificate, samlConfig);
                }, System.Data.IsolationLevel.ReadCommitted);

                // A null id returned without an exception also yields NotAuthorized.
                response.Code = userId.HasValue ? (int)ResponseCode.Success : (int)ResponseCode.NotAuthorized;
            }
            catch (Exception ex)
            {
                response.Code = (int)ResponseCode.NotAuthorized;
                response.Message = ex.Message;
            }
            response.Result = userId;
            // The 201 is only a starting value: one of the two branches below always replaces it
            // with 302 or 404, while the ActionResponse body is kept.
            var result = Request.CreateResponse(HttpStatusCode.Created, response);

            if (redirectUri != null)
            {
                result.StatusCode = HttpStatusCode.Found;
                result.Headers.Location = redirectUri;
            }
            else
            {
                // This branch is reached when the configuration lookup returned nothing or threw
                // before RedirectUri was read.
                result.StatusCode = HttpStatusCode.NotFound;
                Log.Info("Check that SAML configuration Entity ID matches the configuration on your Identity Provider");
            }
            if (userId != null)
            {
                // Format N writes the 32 hex digits without hyphens.
                result.Headers.Add("X-USERID", userId.Value.ToString("N"));
            }

            return result;
        }
    }
}

namespace Garvovex.JaldaRex.WebEngine.Model
{
    /// <summary>
    /// This is the web-layer shape of a SAML configuration, holding the uploaded metadata and logo
    /// files, attribute names and NodaTime timestamps.
    /// </summary>
    public class SamlConfiguration
    {
        public virtual Guid Id { get; set; }
        public virtual string Name { get; set; }
        public virtual string EntityId { get; set; }
        public virtual FileUpload IdentityProviderMetadata { get; set; }
        public virtual FileUpload IdentityProviderLogo { get; set; }
        public virtual string Portal { get; set; }
        public virtual string ServiceProviderUri { get; set; }
        public virtual string Strategy { get; set; }
        public virtual string UserIdAttribute { get; set; }
        public virtual string UserDirectoryAttribute { get; set; }
        public virtual string EmailAttribute { get; set; }
        public virtual string SigningAlgorithm { get; set; }
        public virtual NodaTime.LocalDateTime Created { get; set; }
        public virtual NodaTime.LocalDateTime LastUpdate { get; set; }
    }
}
