/*
 * Builds a two-level certificate chain with BouncyCastle and installs it in the machine's personal
 * store. The chain is a self-signed authority and a localhost server certificate signed by the
 * authority's key. Each certificate is packed with its private key into an in-memory PKCS#12 blob,
 * then loaded as an X509Certificate2 whose key persists in the machine key store. Opening
 * LocalMachine\My for writing needs rights to the machine store.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Garvovex.JaldaRex.LocalhostCertificateGenerator
{
    public static class LocalhostCertificateGenerator
    {
        /// <summary>
        /// Creates the certificates the local web-socket proxy serves TLS with: a "CN=JaldaRex-CA"
        /// authority and a "CN=localhost" certificate issued by it, both in LocalMachine\My.
        /// </summary>
        public static class Cert
        {
            private const string CaSubject = "CN=JaldaRex-CA";
            private const string LocalhostSubject = "CN=localhost";

            /// <summary>
            /// Does nothing when a valid localhost certificate issued by the authority is already there.
            /// </summary>
            public static void InstallLocalhostCertificate()
            {
                var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                try
                {
                    // Issuer and subject are compared as strings and expiry against local time,
                    // and a private key is required. The authority itself is not looked for, so
                    // whenever this check fails both certificates are made anew.
                    var existing = store.Certificates.Cast<X509Certificate2>()
                        .Any(c => c.IssuerName.Name == CaSubject && c.Subject == LocalhostSubject && c.NotAfter > DateTime.Now && c.HasPrivateKey);
                    if (existing)
                        return;

                    var random = new SecureRandom();
                    var caKeys = NewKeys(random);
                    // Self-signed: issuer and subject are both the authority name, and it is
                    // signed with its own private key.
                    var caCertificate = Issue(random, CaSubject, CaSubject, caKeys.Public, caKeys.Private, true);
                    var localhostKeys = NewKeys(random);
                    // Signed with the authority's private key, so it chains to the authority added
                    // below.
                    var localhostCertificate = Issue(random, CaSubject, LocalhostSubject, localhostKeys.Public, caKeys.Private, false);

                    store.Add(ToX509Certificate2(random, caCertificate, caKeys.Private));
                    store.Add(ToX509Certificate2(random, localhostCertificate, localhostKeys.Private));
                }
                finally
                {
                    store.Close();
                }
            }

            private static AsymmetricCipherKeyPair NewKeys(SecureRandom random)
            {
                var generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(random, 2048));
                return generator.GenerateKeyPair();
            }

            private static Org.BouncyCastle.X509.X509Certificate Issue(SecureRandom random, string issuer, string subject, AsymmetricKeyParameter publicKey, AsymmetricKeyParameter signingKey, bool isAuthority)
            {
                var generator = new X509V3CertificateGenerator();
                // A random 120-bit probable prime, which is positive as a serial must be.
                generator.SetSerialNumber(BigInteger.ProbablePrime(120, random));
                generator.SetIssuerDN(new X509Name(issuer));
                generator.SetSubjectDN(new X509Name(subject));
                // Valid from a day before now to ten years ahead, so a clock running a little
                // behind does not reject it yet.
                generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                generator.SetNotAfter(DateTime.UtcNow.AddYears(10));
                generator.SetPublicKey(publicKey);
                // Critical basic constraints let only the authority issue certificates.
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(isAuthority));
                if (!isAuthority)
                {
                    // Names localhost as a DNS subject alternative name and restricts the
                    // certificate to server authentication.
                    generator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.DnsName, "localhost")));
                    generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.id_kp_serverAuth));
                }
                return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey, random));
            }

            private static X509Certificate2 ToX509Certificate2(SecureRandom random, Org.BouncyCastle.X509.X509Certificate certificate, AsymmetricKeyParameter privateKey)
            {
                var pkcs12 = new Pkcs12StoreBuilder().Build();
                // The alias is the subject DN, such as CN=localhost.
                var alias = certificate.SubjectDN.ToString();
                pkcs12.SetKeyEntry(alias, new AsymmetricKeyEntry(privateKey), new[] { new X509CertificateEntry(certificate) });
                // A one-time password of 32 hex digits that only guards the blob between saving
                // and loading.
                var password = Guid.NewGuid().ToString("N");
                using (var stream = new MemoryStream())
                {
                    pkcs12.Save(stream, password.ToCharArray(), random);
                    // MachineKeySet with PersistKeySet keeps the private key in the machine key
                    // store after the blob is gone.
                    var result = new X509Certificate2(stream.ToArray(), password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
                    // Mono's store keeps only the certificate; it finds the key in the machine key
                    // container named after the hash (the signature's, SHA-256) of the signed part.
                    var container = BitConverter.ToString(SHA256.Create().ComputeHash(certificate.GetTbsCertificate())).Replace("-", "");
                    // The container is named by the upper-case hex of that hash with the dashes
                    // removed, 64 characters for SHA-256's 32 bytes, and lives in the machine
                    // store.
                    var key = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container, Flags = CspProviderFlags.UseMachineKeyStore });
                    key.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)privateKey));
                    // Keeps the key in the container after this provider object is released.
                    key.PersistKeyInCsp = true;
                    return result;
                }
            }
        }
    }
}
