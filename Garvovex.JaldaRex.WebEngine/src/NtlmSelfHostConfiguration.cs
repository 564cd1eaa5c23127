/*
 * Self-host configuration that makes the HTTP binding demand NTLM credentials from clients. Over
 * https it keeps the base security setup and only switches the credential type. Otherwise it uses
 * TransportCredentialOnly, which authenticates over plain http without encrypting traffic.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Web.Http.SelfHost;
using System.Web.Http.SelfHost.Channels;

namespace Garvovex.JaldaRex.WebEngine
{
    public class NtlmSelfHostConfiguration : HttpSelfHostConfiguration
    {
        public NtlmSelfHostConfiguration(string baseAddress) : base(baseAddress)
        {
        }

        public NtlmSelfHostConfiguration(Uri baseAddress) : base(baseAddress)
        {
        }

        protected override BindingParameterCollection OnConfigureBinding(HttpBinding httpBinding)
        {
            if (BaseAddress.Scheme == Uri.UriSchemeHttps)
            {
                // The base call runs first and NTLM is set afterwards, so any credential type the
                // base applies is replaced.
                var result = base.OnConfigureBinding(httpBinding);
                httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;

                return result;
            }

            // Set before the base call, so the base configures the binding with NTLM already in
            // place.
            httpBinding.Security.Mode = HttpBindingSecurityMode.TransportCredentialOnly;
            httpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Ntlm;

            return base.OnConfigureBinding(httpBinding);
        }
    }
}
