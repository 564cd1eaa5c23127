// Stands in for System.Web.Http.SelfHost's request size limit, its WCF-style binding hook
// (System.Web.Http.SelfHost.Channels.HttpBinding) and its per-request context, whose Principal is
// the thread's principal, as the original self-host request context has it.
using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Hosting;
using System.Web.Http.SelfHost.Channels;

namespace System.Web.Http.SelfHost.Channels
{
    public enum HttpBindingSecurityMode
    {
        None,
        Transport,
        TransportCredentialOnly
    }

    public class HttpTransportSecurity
    {
        public HttpClientCredentialType ClientCredentialType { get; set; }
    }

    public class HttpBindingSecurity
    {
        public HttpBindingSecurityMode Mode { get; set; }
        public HttpTransportSecurity Transport { get; } = new HttpTransportSecurity();
    }

    public class HttpBinding
    {
        public HttpBindingSecurity Security { get; } = new HttpBindingSecurity();
    }
}

namespace System.Web.Http.SelfHost
{
    public partial class HttpSelfHostConfiguration
    {
        private HttpBinding _binding;

        /// <summary>Largest request body accepted; larger ones are answered 413.</summary>
        public long MaxReceivedMessageSize { get; set; } = 65536;

        /// <summary>
        /// Lets a derived configuration set the binding's security. Over https the transport
        /// security mode is set here first.
        /// </summary>
        protected virtual BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            if (BaseAddress.Scheme == Uri.UriSchemeHttps && httpBinding.Security.Mode == HttpBindingSecurityMode.None)
                httpBinding.Security.Mode = HttpBindingSecurityMode.Transport;
            return new BindingParameterCollection();
        }

        internal HttpBinding Binding
        {
            get
            {
                if (_binding == null)
                {
                    var binding = new HttpBinding();
                    OnConfigureBinding(binding);
                    _binding = binding;
                }
                return _binding;
            }
        }
    }

    public partial class HttpSelfHostServer
    {
        private static readonly IPrincipal Anonymous = new GenericPrincipal(new GenericIdentity(string.Empty), new string[0]);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var configuration = (HttpSelfHostConfiguration)Configuration;

            // Windows credentials (NTLM/Negotiate) cannot be checked by this listener, so a binding
            // that requires them lets no request through.
            var credentialType = configuration.Binding.Security.Transport.ClientCredentialType;
            if (credentialType == HttpClientCredentialType.Ntlm || credentialType == HttpClientCredentialType.Windows)
            {
                var refused = request.CreateResponse(HttpStatusCode.Unauthorized);
                refused.Headers.WwwAuthenticate.Add(new Net.Http.Headers.AuthenticationHeaderValue(
                    credentialType == HttpClientCredentialType.Ntlm ? "NTLM" : "Negotiate"));
                return Task.FromResult(refused);
            }

            var length = request.Content?.Headers.ContentLength;
            if (length > configuration.MaxReceivedMessageSize)
                return Task.FromResult(request.CreateResponse(HttpStatusCode.RequestEntityTooLarge));

            Thread.CurrentPrincipal = Anonymous;
            if (request.GetRequestContext() == null)
            {
                request.SetRequestContext(new SelfHostHttpRequestContext(configuration, request));
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>The request context of a self-hosted request: its principal is the thread's.</summary>
    internal class SelfHostHttpRequestContext : HttpRequestContext
    {
        private readonly HttpRequestMessage _request;

        public SelfHostHttpRequestContext(HttpConfiguration configuration, HttpRequestMessage request)
        {
            _request = request;
            Configuration = configuration;
            IsLocal = request.RequestUri.IsLoopback;
            VirtualPathRoot = configuration.VirtualPathRoot;
            Url = new Routing.UrlHelper(request);
        }

        public override IPrincipal Principal
        {
            get { return Thread.CurrentPrincipal; }
            set { Thread.CurrentPrincipal = value; }
        }
    }
}
