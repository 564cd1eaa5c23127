// Stands in for ComponentSpace.SAML2's AuthnRequest, Issuer and HTTPRedirectBinding: builds a SAML 2.0
// authentication request and the HTTP-Redirect binding URL that carries it (deflated, base64, URL-encoded).
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
    public class Issuer
    {
        public Issuer(string issuerValue)
        {
            NameIdentifier = issuerValue;
        }

        public string NameIdentifier { get; }
    }
}

namespace ComponentSpace.SAML2.Protocols
{
    using ComponentSpace.SAML2.Assertions;

    public class AuthnRequest
    {
        public Issuer Issuer { get; set; }
        public int AssertionConsumerServiceIndex { get; set; }
        public string Destination { get; set; }
        public string ID { get; set; } = "_" + Guid.NewGuid().ToString("N");
        public DateTime IssueInstant { get; set; } = DateTime.UtcNow;

        public XmlElement ToXml()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            var request = document.CreateElement("samlp", "AuthnRequest", SamlNs.Protocol);
            request.SetAttribute("ID", ID);
            request.SetAttribute("Version", "2.0");
            request.SetAttribute("IssueInstant", IssueInstant.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));
            if (Destination != null)
                request.SetAttribute("Destination", Destination);
            request.SetAttribute("AssertionConsumerServiceIndex", AssertionConsumerServiceIndex.ToString());
            if (Issuer != null)
            {
                var issuer = document.CreateElement("saml", "Issuer", SamlNs.Assertion);
                issuer.InnerText = Issuer.NameIdentifier;
                request.AppendChild(issuer);
            }
            document.AppendChild(request);
            return request;
        }
    }
}

namespace ComponentSpace.SAML2.Bindings
{
    public static class HTTPRedirectBinding
    {
        /// <summary>The destination URL with the request deflated and base64-encoded in SAMLRequest.</summary>
        public static string CreateRequestRedirectURL(string url, XmlElement samlRequest)
        {
            var xml = Encoding.UTF8.GetBytes(samlRequest.OuterXml);
            string encoded;
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
                    deflate.Write(xml, 0, xml.Length);
                encoded = Convert.ToBase64String(output.ToArray());
            }
            var separator = url.Contains("?") ? "&" : "?";
            return url + separator + "SAMLRequest=" + Uri.EscapeDataString(encoded);
        }
    }
}
