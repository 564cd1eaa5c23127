/*
 * Reads SAML 2.0 identity-provider metadata, checks the signatures on SAML responses, reads single
 * attribute values from their assertions and builds service-provider metadata from configuration.
 * Each metadata stream is rewound and parsed into an EntityDescriptor. From it, only the first IDP
 * SSO descriptor supplies the signing certificate or the HTTP-Redirect sign-on URL. That
 * certificate is passed to CheckSignatureAndReturnAssertions, and the assertion list it returns is
 * what GetAttributeValue reads. Failures are raised as exceptions, most of them logged first,
 * rather than returned as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Metadata;
using ComponentSpace.SAML2.Protocols;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.SAML {
    public static class SamlSupport {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof (SamlSupport));

        /// <summary>
        /// Maps a hash name to the XML Signature URI of the matching RSA signature method. Keys are
        /// matched by exact, case-sensitive name, so "sha256" finds no entry while "SHA-256" does.
        /// </summary>
        public static Dictionary<string, string> SigningAlgorithms = new Dictionary<string, string> {
                   { "SHA-1", @"http://www.w3.org/2000/09/xmldsig#rsa-sha1" },
                   { "SHA-256", @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256" },
                   { "SHA-384", @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha384" },
                   { "SHA-512", @"http://www.w3.org/2001/04/xmldsig-more#rsa-sha512" }
            };

        public static XmlDocument LoadXmlDocument(Stream stream) {
            // PreserveWhitespace keeps whitespace text nodes as they are. Signature digests cover
            // the exact content, so normalising it would make signature checks fail. A null
            // XmlResolver stops loading from fetching external resources such as DTDs.
            XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            xmlDocument.Load(stream);

            return xmlDocument;
        }

        public static EntityDescriptor ReadMetadata(Stream stream) {
            // Rewinds so that a stream already read or written is parsed from its start. The
            // stream must therefore be seekable, or setting Position throws.
            stream.Position = 0;

            var xmlDocument = LoadXmlDocument(stream);
            return ReadMetadata(xmlDocument.DocumentElement);
        }

        public static EntityDescriptor ReadMetadata(XmlElement xmlElement) {
            EntityDescriptor entityDescriptor = null;

            // Only an element the library accepts as an EntityDescriptor is read. Any other root
            // throws ArgumentException without logging.
            if (EntityDescriptor.IsValid(xmlElement))
                entityDescriptor = new EntityDescriptor(xmlElement);
            else {
                throw new ArgumentException("Expecting entities descriptor or entity descriptor");
            }

            return entityDescriptor;
        }

        /// <summary>
        /// Collects every X509 certificate from key descriptors whose use is "signing" or is not
        /// set; descriptors with any other use, such as "encryption", are skipped. Returns an
        /// empty list when none match.
        /// </summary>
        public static IList<X509Certificate2> ReadX509Certificates(
            RoleDescriptorType roleDescriptor) {
            var certificates = new List<X509Certificate2>();

            foreach (var keyDescriptor in roleDescriptor.KeyDescriptors) {
                if (!string.IsNullOrEmpty(keyDescriptor.Use) && keyDescriptor.Use != "signing")
                    continue;

                var keyInfo = new KeyInfo();
                // A KeyInfo that fails to load is logged and rethrown with its original stack,
                // which ends the whole read rather than skipping that descriptor.
                try {
                    keyInfo.LoadXml(keyDescriptor.KeyInfo);
                } catch (Exception ex) {
                    Log.Error($"Something went wrong when reading the key info from the certificate: {ex.Message}");
                    throw;
                }

                // Enumerates only the X509Data clauses, so KeyName or KeyValue clauses in the same
                // KeyInfo add nothing.
                var enumerator = keyInfo.GetEnumerator(typeof (KeyInfoX509Data));
                while (enumerator.MoveNext()) {
                    var keyInfoX509Data = enumerator.Current as KeyInfoX509Data;
                    if(keyInfoX509Data == null) {
                        Log.Error("Something went wrong when reading data from the certificate key, please check the certificate embedded in your metadata file");
                        throw new Exception("Something went wrong when reading data from the certificate key, please check the certificate embedded in your metadata file");
                    }
                    
                    // One X509Data clause can carry several certificates, and all of them are
                    // added in document order.
                    foreach (X509Certificate2 certificate in keyInfoX509Data.Certificates)
                    {
                        certificates.Add(certificate);
                    }
                }
            }

            return certificates;
        }

        /// <summary>
        /// Returns only the first certificate from the first IDP SSO descriptor. For example,
        /// metadata with an encryption key and then two signing keys yields the first signing
        /// certificate. Any further descriptors are not read.
        /// </summary>
        public static X509Certificate2 ReadX509Certificates(Stream stream) {
            var entityDescriptor = ReadMetadata(stream);

            if (!entityDescriptor.IDPSSODescriptors.Any()) {
                Log.Error("Missing IDPSSODescriptor in SAML metadata");
                throw new Exception("Missing IDPSSODescriptor in SAML metadata");
            }

            var certificates = ReadX509Certificates(entityDescriptor.IDPSSODescriptors[0]);
            if (certificates.Count == 0 || certificates.FirstOrDefault() == null) {
                Log.Error("No certificates for signing in SAML metadata");
                throw new Exception("No certificates for signing in SAML metadata");
            }

            return certificates.First();
        }

        /// <summary>
        /// Returns the Location of the first sign-on service in the first IDP SSO descriptor whose
        /// binding equals the HTTP-Redirect URI exactly. With an HTTP-POST entry followed by an
        /// HTTP-Redirect entry, the second entry's Location is returned.
        /// </summary>
        public static string ReadHttpRedirectUrl(Stream stream) {
            var entityDescriptor = ReadMetadata(stream);

            if (!entityDescriptor.IDPSSODescriptors.Any()) {
                Log.Error("Missing IDPSSODescriptor in SAML metadata");
                throw new Exception("Missing IDPSSODescriptor in SAML metadata");
            }

            var idpSsoDescriptor = entityDescriptor.IDPSSODescriptors[0];

            foreach (var singleSignOnService in idpSsoDescriptor.SingleSignOnServices) {
                if (singleSignOnService.Binding ==
                    @"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect") {
                    return singleSignOnService.Location;
                }
            }

            Log.Error("Missing HTTP-Redirect binding in SAML metadata");
            throw new Exception("Missing HTTP-Redirect binding in SAML metadata");
        }

        /// <summary>
        /// Rejects a response that carries neither a message signature nor any signed assertion,
        /// since nothing in it could be verified. A signed message may have zero signed assertions.
        /// </summary>
        private static IList<XmlElement> GetSignedAssertions(SAMLResponse samlResponse,
            bool isMessageSigned) {
            var assertions = samlResponse.GetSignedAssertions();
            if (assertions.Count == 0 && !isMessageSigned) {
                Log.Error("Message is not signed and there are no signed assertions.");
                throw new Exception("Message is not signed and there are no signed assertions.");
            }

            return assertions;
        }

        private static IList<SAMLAssertion> GetAssertions(SAMLResponse samlResponse) {
            return samlResponse.GetAssertions();
        }

        private static void CheckMessageSignature(XmlElement messageElement,
            X509Certificate2 certificate) {
            try {
                // A false result is turned into an exception, so a rejected signature and an error
                // thrown during verification both surface as one exception with this prefix. Only
                // the inner message is kept.
                if (!SAMLMessageSignature.Verify(messageElement, certificate))
                    throw new Exception("Verification method return false.");
            } catch (Exception ex) {
                throw new Exception(
                    "SAMLResponse message signature verification failed: " + ex.Message);
            }
        }

        private static void CheckAssertionsSignature(IList<XmlElement> assertionsXml,
            X509Certificate2 certificate) {
            foreach (var assertionXml in assertionsXml) {
                CheckAssertionSignature(assertionXml, certificate);
            }
        }

        private static void CheckAssertionSignature(XmlElement assertionXml,
            X509Certificate2 certificate) {
            try {
                if (!SAMLAssertionSignature.Verify(assertionXml, certificate))
                    throw new Exception("Verification method return false.");
            } catch (Exception ex) {
                // The assertion element's name goes into the message, not its ID, so a failure
                // does not identify which of several assertions was rejected.
                throw new Exception($"Signature verification failed for assertion {assertionXml.Name}: {ex.Message}");
            }
        }

        /// <summary>
        /// Verifies with the given certificate and returns assertions in one of three ways. If the
        /// message is unsigned, every signed assertion must verify and those are returned, and any
        /// unsigned assertions are dropped. If the message is signed and has signed assertions,
        /// only the message signature is checked and the signed assertions are returned. If the
        /// message is signed but has no signed assertions, the message signature is checked and all
        /// assertions are returned. Any failed check throws before anything is returned.
        /// </summary>
        public static IList<SAMLAssertion> CheckSignatureAndReturnAssertions(
            XmlElement samlResponseXml,
            X509Certificate2 certificate) {

            IList<SAMLAssertion> assertions = new List<SAMLAssertion>();

            var isMessageSigned = SAMLMessageSignature.IsSigned(samlResponseXml);

            var response = new SAMLResponse(samlResponseXml);

            var signedAssertions = GetSignedAssertions(response, isMessageSigned);

            if (!isMessageSigned) {
                CheckAssertionsSignature(signedAssertions, certificate);
            } else {
                CheckMessageSignature(samlResponseXml, certificate);

                if (signedAssertions.Count == 0) {
                    assertions = GetAssertions(response);
                }
            }

            // The list is still empty unless the third case filled it, so the signed assertion
            // elements are wrapped instead. If the signed message has no assertions at all, the
            // result is empty.
            assertions = assertions.Count != 0 ? assertions : signedAssertions
                .Select(assertion => new SAMLAssertion(assertion)).ToList();

            return assertions;
        }

        public static string GetAttributeValue(
            IList<SAMLAssertion> assertions,
            string attributeName,
            X509Certificate2 certificate,
            string attributeType = null) {

            try {
                // Every path through the loop body returns or throws, so only the first assertion
                // is read. The exception after the loop is reached only when the list is empty.
                foreach (var assertion in assertions) {
                    var attrs = assertion.GetAttributes(attributeName);

                    // An assertion without Conditions skips the time check. Otherwise a
                    // five-minute TimeSpan is passed to the library's validity-window test.
                    if (assertion.Conditions != null && !assertion.Conditions.IsWithinTimePeriod(new TimeSpan(0, 0, 5, 0))) {
                        throw new Exception($"Condition check failed. Not before: {assertion.Conditions.NotBefore} Not after: {assertion.Conditions.NotOnOrAfter}");
                    }

                    // Exactly one attribute with this name is required, and it must have exactly
                    // one value. A duplicate attribute or a multi-valued attribute is rejected the
                    // same way as a missing one.
                    if (attrs.Count != 1) {
                        throw new Exception($"There are no attributes with the given name {attributeName}");
                    }

                    if (((AttributeType)attrs[0]).Values.Count != 1) {
                        throw new Exception($"The attribute {attributeName} has no values");
                    }

                    var attributeValue = ((AttributeType)attrs[0]).Values[0];

                    // When a type is given, it must equal the value's Type string exactly. Null
                    // skips this check.
                    if (attributeType != null && attributeValue.Type != attributeType) {
                        throw new Exception("The attribute value is not of the given type");
                    }

                    if (string.IsNullOrEmpty(attributeValue.Data.ToString())) {
                        throw new Exception($"Empty attribute value {attributeName}");
                    }

                    return attributeValue.Data.ToString();
                }

                throw new Exception("No assertions with the given attribute name");
            } catch {
                Log.Info("Something went wrong when trying to read SAML attributes, enable debug logs for more information if you have not already done so.");
                throw;
            }
        }

        /// <summary>
        /// Builds SP metadata with the configured entity ID and one default HTTP-POST assertion
        /// consumer service at LoginUrl. It asks for signed assertions and offers the transient
        /// NameID format. The document that owns the generated element is returned.
        /// </summary>
        public static XmlDocument GenerateMetadataFromConfig(SamlConfiguration samlConfiguration) {
            var entityDescriptor = new EntityDescriptor();
            entityDescriptor.EntityID = new EntityIDType(samlConfiguration.EntityId);

            var spSsoDescriptor = new SPSSODescriptor();
            spSsoDescriptor.ProtocolSupportEnumeration = @"urn:oasis:names:tc:SAML:2.0:protocol";
            IndexedEndpointType assertionConsumerService = new IndexedEndpointType();
            assertionConsumerService.Binding =
                @"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
            assertionConsumerService.Location = samlConfiguration.LoginUrl.ToString();
            assertionConsumerService.IsDefault = true;
            spSsoDescriptor.WantAssertionsSigned = true;
            spSsoDescriptor.AssertionConsumerServices.Add(assertionConsumerService);
            spSsoDescriptor.NameIDFormats.Add(@"urn:oasis:names:tc:SAML:2.0:nameid-format:transient");

            entityDescriptor.SPSSODescriptors.Add(spSsoDescriptor);
            var xml = entityDescriptor.ToXml();

            return xml.OwnerDocument;
        }
    }
}
