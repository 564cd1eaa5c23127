// Stands in for the ComponentSpace SAML 2.0 library (SAML sign-in, not available): a plain
// XmlDocument/SignedXml reading of SAML metadata and responses, with the members that the Repo
// library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace ComponentSpace.SAML2
{
    internal static class SamlNs
    {
        public const string Metadata = "urn:oasis:names:tc:SAML:2.0:metadata";
        public const string Assertion = "urn:oasis:names:tc:SAML:2.0:assertion";
        public const string Protocol = "urn:oasis:names:tc:SAML:2.0:protocol";
        public const string XmlDSig = "http://www.w3.org/2000/09/xmldsig#";
        public const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        public static IEnumerable<XmlElement> Children(XmlElement parent, string ns, string localName)
        {
            foreach (XmlNode n in parent.ChildNodes)
                if (n is XmlElement e && e.LocalName == localName && e.NamespaceURI == ns)
                    yield return e;
        }

        public static XmlElement Child(XmlElement parent, string ns, string localName)
        {
            foreach (var e in Children(parent, ns, localName)) return e;
            return null;
        }

        /// <summary>
        /// Only the signature's own check against the certificate is made: the true argument skips
        /// validation of the certificate's chain.
        /// </summary>
        public static bool Verify(XmlElement element, X509Certificate2 certificate)
        {
            var signatureElement = Child(element, XmlDSig, "Signature");
            if (signatureElement == null) return false;
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.AppendChild(doc.ImportNode(element, true));
            var signedXml = new SignedXml(doc);
            signedXml.LoadXml(Child(doc.DocumentElement, XmlDSig, "Signature"));
            return signedXml.CheckSignature(certificate, true);
        }
    }

    public static class SAMLMessageSignature
    {
        public static bool IsSigned(XmlElement element) => SamlNs.Child(element, SamlNs.XmlDSig, "Signature") != null;
        public static bool Verify(XmlElement element, X509Certificate2 certificate) => SamlNs.Verify(element, certificate);
    }

    public static class SAMLAssertionSignature
    {
        public static bool Verify(XmlElement element, X509Certificate2 certificate) => SamlNs.Verify(element, certificate);
    }
}

namespace ComponentSpace.SAML2.Utility
{
    /// <summary>The form fields of an HTTP-POST binding message.</summary>
    public class SAMLHttpRequest
    {
        public SAMLHttpRequest(string payload, string relayState)
        {
            Payload = payload;
            RelayState = relayState;
        }

        public string Payload { get; }
        public string RelayState { get; }
    }
}

namespace ComponentSpace.SAML2.Profiles.SSOBrowser
{
    using ComponentSpace.SAML2.Utility;

    public static class ServiceProvider
    {
        /// <summary>Decodes the base64 SAMLResponse form field into its XML element.</summary>
        public static void ReceiveSAMLResponseByHTTPPost(SAMLHttpRequest request, out XmlElement samlResponse, out string relayState)
        {
            var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            doc.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(request.Payload)));
            samlResponse = doc.DocumentElement;
            relayState = request.RelayState;
        }
    }
}

namespace ComponentSpace.SAML2.Protocols
{
    using ComponentSpace.SAML2.Assertions;

    public class SAMLResponse
    {
        private readonly XmlElement _element;

        public SAMLResponse(XmlElement element)
        {
            _element = element;
        }

        public IList<XmlElement> GetSignedAssertions()
        {
            var result = new List<XmlElement>();
            foreach (var a in SamlNs.Children(_element, SamlNs.Assertion, "Assertion"))
                if (SAMLMessageSignature.IsSigned(a)) result.Add(a);
            return result;
        }

        public IList<SAMLAssertion> GetAssertions()
        {
            var result = new List<SAMLAssertion>();
            foreach (var a in SamlNs.Children(_element, SamlNs.Assertion, "Assertion"))
                result.Add(new SAMLAssertion(a));
            return result;
        }
    }
}

namespace ComponentSpace.SAML2.Assertions
{
    public class SAMLAssertion
    {
        private readonly XmlElement _element;

        public SAMLAssertion(XmlElement element)
        {
            _element = element;
            var conditions = SamlNs.Child(element, SamlNs.Assertion, "Conditions");
            if (conditions != null) Conditions = new Conditions(conditions);
        }

        public Conditions Conditions { get; }

        /// <summary>The Attribute elements of every attribute statement that carry the name.</summary>
        public IList GetAttributes(string name)
        {
            var result = new ArrayList();
            foreach (var statement in SamlNs.Children(_element, SamlNs.Assertion, "AttributeStatement"))
                foreach (var attribute in SamlNs.Children(statement, SamlNs.Assertion, "Attribute"))
                    if (attribute.GetAttribute("Name") == name) result.Add(new AttributeType(attribute));
            return result;
        }
    }

    public class Conditions
    {
        public Conditions(XmlElement element)
        {
            if (element.HasAttribute("NotBefore")) NotBefore = XmlConvert.ToDateTime(element.GetAttribute("NotBefore"), XmlDateTimeSerializationMode.Utc);
            if (element.HasAttribute("NotOnOrAfter")) NotOnOrAfter = XmlConvert.ToDateTime(element.GetAttribute("NotOnOrAfter"), XmlDateTimeSerializationMode.Utc);
        }

        public DateTime? NotBefore { get; }
        public DateTime? NotOnOrAfter { get; }

        public bool IsWithinTimePeriod(TimeSpan clockSkew)
        {
            var now = DateTime.UtcNow;
            return (NotBefore == null || now + clockSkew >= NotBefore.Value)
                && (NotOnOrAfter == null || now - clockSkew < NotOnOrAfter.Value);
        }
    }

    public class AttributeType
    {
        public AttributeType(XmlElement element)
        {
            Values = new List<AttributeValue>();
            foreach (var v in SamlNs.Children(element, SamlNs.Assertion, "AttributeValue"))
                Values.Add(new AttributeValue(v.InnerText, v.GetAttribute("type", SamlNs.Xsi)));
        }

        public IList<AttributeValue> Values { get; }
    }

    public class AttributeValue
    {
        public AttributeValue(object data, string type)
        {
            Data = data;
            Type = string.IsNullOrEmpty(type) ? null : type;
        }

        public object Data { get; }
        public string Type { get; }
    }
}

namespace ComponentSpace.SAML2.Metadata
{
    public class EntityIDType
    {
        public EntityIDType(string uri) { URI = uri; }
        public string URI { get; }
    }

    public class KeyDescriptor
    {
        public string Use { get; set; }
        public XmlElement KeyInfo { get; set; }
    }

    public class EndpointType
    {
        public string Binding { get; set; }
        public string Location { get; set; }
    }

    public class IndexedEndpointType : EndpointType
    {
        public bool IsDefault { get; set; }
    }

    public class RoleDescriptorType
    {
        public IList<KeyDescriptor> KeyDescriptors { get; } = new List<KeyDescriptor>();
        public string ProtocolSupportEnumeration { get; set; }

        internal void Read(XmlElement element)
        {
            ProtocolSupportEnumeration = element.GetAttribute("protocolSupportEnumeration");
            foreach (var k in SamlNs.Children(element, SamlNs.Metadata, "KeyDescriptor"))
                KeyDescriptors.Add(new KeyDescriptor { Use = k.HasAttribute("use") ? k.GetAttribute("use") : null, KeyInfo = SamlNs.Child(k, SamlNs.XmlDSig, "KeyInfo") });
        }
    }

    public class IDPSSODescriptor : RoleDescriptorType
    {
        public IList<EndpointType> SingleSignOnServices { get; } = new List<EndpointType>();
    }

    public class SPSSODescriptor : RoleDescriptorType
    {
        public bool WantAssertionsSigned { get; set; }
        public IList<IndexedEndpointType> AssertionConsumerServices { get; } = new List<IndexedEndpointType>();
        public IList<string> NameIDFormats { get; } = new List<string>();
    }

    public class EntityDescriptor
    {
        public EntityDescriptor() { }

        /// <summary>
        /// Reads only entityID and the IdP and SP SSO descriptors with the fields below, and any
        /// other metadata content is dropped.
        /// </summary>
        public EntityDescriptor(XmlElement element)
        {
            EntityID = new EntityIDType(element.GetAttribute("entityID"));
            foreach (var e in SamlNs.Children(element, SamlNs.Metadata, "IDPSSODescriptor"))
            {
                var idp = new IDPSSODescriptor();
                idp.Read(e);
                foreach (var s in SamlNs.Children(e, SamlNs.Metadata, "SingleSignOnService"))
                    idp.SingleSignOnServices.Add(new EndpointType { Binding = s.GetAttribute("Binding"), Location = s.GetAttribute("Location") });
                IDPSSODescriptors.Add(idp);
            }
            foreach (var e in SamlNs.Children(element, SamlNs.Metadata, "SPSSODescriptor"))
            {
                var sp = new SPSSODescriptor();
                sp.Read(e);
                sp.WantAssertionsSigned = e.GetAttribute("WantAssertionsSigned") == "true";
                foreach (var a in SamlNs.Children(e, SamlNs.Metadata, "AssertionConsumerService"))
                    sp.AssertionConsumerServices.Add(new IndexedEndpointType { Binding = a.GetAttribute("Binding"), Location = a.GetAttribute("Location"), IsDefault = a.GetAttribute("isDefault") == "true" });
                foreach (var n in SamlNs.Children(e, SamlNs.Metadata, "NameIDFormat"))
                    sp.NameIDFormats.Add(n.InnerText);
                SPSSODescriptors.Add(sp);
            }
        }

        public EntityIDType EntityID { get; set; }
        public IList<IDPSSODescriptor> IDPSSODescriptors { get; } = new List<IDPSSODescriptor>();
        public IList<SPSSODescriptor> SPSSODescriptors { get; } = new List<SPSSODescriptor>();

        public static bool IsValid(XmlElement element) =>
            element != null && element.LocalName == "EntityDescriptor" && element.NamespaceURI == SamlNs.Metadata;

        /// <summary>
        /// Writes only the entity ID and the SP descriptors. IdP descriptors and key descriptors
        /// are left out, and each consumer service's index is its list position from 0.
        /// </summary>
        public XmlElement ToXml()
        {
            var doc = new XmlDocument();
            var root = doc.CreateElement("md", "EntityDescriptor", SamlNs.Metadata);
            if (EntityID != null) root.SetAttribute("entityID", EntityID.URI);
            doc.AppendChild(root);
            foreach (var sp in SPSSODescriptors)
            {
                var e = doc.CreateElement("md", "SPSSODescriptor", SamlNs.Metadata);
                e.SetAttribute("protocolSupportEnumeration", sp.ProtocolSupportEnumeration);
                if (sp.WantAssertionsSigned) e.SetAttribute("WantAssertionsSigned", "true");
                foreach (var f in sp.NameIDFormats)
                {
                    var n = doc.CreateElement("md", "NameIDFormat", SamlNs.Metadata);
                    n.InnerText = f;
                    e.AppendChild(n);
                }
                var index = 0;
                foreach (var acs in sp.AssertionConsumerServices)
                {
                    var a = doc.CreateElement("md", "AssertionConsumerService", SamlNs.Metadata);
                    a.SetAttribute("Binding", acs.Binding);
                    a.SetAttribute("Location", acs.Location);
                    a.SetAttribute("index", (index++).ToString());
                    if (acs.IsDefault) a.SetAttribute("isDefault", "true");
                    e.AppendChild(a);
                }
                root.AppendChild(e);
            }
            return root;
        }
    }
}

namespace ComponentSpace.SAML2.Schemas
{
    public class SAMLValidationMessage
    {
        public SAMLValidationMessage(string message) { Message = message; }
        public string Message { get; }
    }

    /// <summary>Checks that a document is SAML metadata with a named entity.</summary>
    public class SAMLValidator
    {
        public SAMLValidationMessage[] Errors { get; private set; } = new SAMLValidationMessage[0];
        public SAMLValidationMessage[] Warnings { get; private set; } = new SAMLValidationMessage[0];

        /// <summary>
        /// Checks only that the root is an EntitiesDescriptor, or an EntityDescriptor with a
        /// non-empty entityID. No XML schema validation is done, and Warnings is never filled.
        /// </summary>
        public bool Validate(XmlDocument document)
        {
            var errors = new List<SAMLValidationMessage>();
            var root = document.DocumentElement;
            if (root == null || root.NamespaceURI != SamlNs.Metadata || (root.LocalName != "EntityDescriptor" && root.LocalName != "EntitiesDescriptor"))
                errors.Add(new SAMLValidationMessage("The document is not SAML metadata."));
            else if (root.LocalName == "EntityDescriptor" && string.IsNullOrEmpty(root.GetAttribute("entityID")))
                errors.Add(new SAMLValidationMessage("The entityID attribute is missing."));
            Errors = errors.ToArray();
            return errors.Count == 0;
        }
    }
}
