/*
 * Tests QvClient against a scripted loopback TCP server whose helpers frame each message as a
 * 4-byte big-endian length followed by the body. Each test starts a LoopbackServer with a script
 * and points a QvClient at its Host. It then drives Connect and Execute, or RequestDocument and
 * RecieveData, and joins the server thread so that failures inside the script reach the test. The
 * helpers play the server's half: Negotiate trades the XML envelope and eof documents, and
 * ExchangeKey returns a session key encrypted to the client's RSA key. Encrypt and Decrypt lay
 * ciphertext out as IV followed by data. Tests that shorten the static QvClient.Timeout restore it
 * in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using LanriNix.NetClient;
using Xunit;

namespace LanriNix.NetClient.Tests
{
    public class QvClientTests
    {
        const string Prot = "<?xml version=\"1.0\"?><prot>";
        const string Eof = "<?xml version=\"1.0\"?><eof/>";

        // A one-connection server on 127.0.0.1; the script runs on its own thread and any failure
        // in it is rethrown by Join.
        sealed class LoopbackServer
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, and Host reads it back after Start.
            /// </summary>
            readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            readonly Thread _thread;
            Exception _error;

            public LoopbackServer(Action<Stream> script)
            {
                _listener.Start();
                // Accepts one client only and then stops the listener. An exception on this thread
                // would not reach the test, so it is stored for Join to rethrow.
                _thread = new Thread(() =>
                {
                    try
                    {
                        using (var client = _listener.AcceptTcpClient())
                            script(client.GetStream());
                    }
                    catch (Exception e) { _error = e; }
                    finally { _listener.Stop(); }
                }) { IsBackground = true };
                _thread.Start();
            }

            public string Host => "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;

            public void Join()
            {
                // Waits at most 10 s: a script that is still blocked fails here, and a script
                // error is rethrown wrapped.
                Assert.True(_thread.Join(10000), "server did not finish");
                if (_error != null) throw new Exception("server failed", _error);
            }
        }

        static byte[] Read(Stream s)
        {
            var head = ReadExactly(s, 4);
            // The length is read big-endian, so the bytes 0,0,1,44 give 300.
            return ReadExactly(s, (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3]);
        }

        static byte[] ReadExactly(Stream s, int n)
        {
            var buf = new byte[n];
            // Stream.Read may return fewer bytes than asked, so this loops until n have arrived; a
            // return of 0 means the peer closed early.
            for (int at = 0; at < n;)
            {
                int r = s.Read(buf, at, n - at);
                if (r == 0) throw new EndOfStreamException();
                at += r;
            }
            return buf;
        }

        static void Write(Stream s, byte[] body)
        {
            // Uses the same big-endian prefix as Read: a 300-byte body writes 0,0,1,44 first.
            s.Write(new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length }, 0, 4);
            s.Write(body, 0, body.Length);
        }

        static string ReadText(Stream s) => Encoding.UTF8.GetString(Read(s));
        static void Write(Stream s, string text) => Write(s, Encoding.UTF8.GetBytes(text));

        // Negotiation as the server sees it: returns the client's envelope.
        static string Negotiate(Stream s, string reply)
        {
            // The client sends its envelope first, and the server's reply ends in a NUL. Both
            // sides then trade the eof document, the server's copy also NUL-ended.
            string envelope = ReadText(s);
            Write(s, reply);
            Assert.Equal(Eof, ReadText(s));
            Write(s, Eof + "\0");
            return envelope;
        }

        // Server side of the key exchange: the session key goes back encrypted to the client's
        // public key, and the client confirms with 'D'.
        static SymmetricAlgorithm ExchangeKey(Stream s, SymmetricAlgorithm keys)
        {
            // The hello is 'B' followed by the client's RSA public key as a CSP blob.
            byte[] hello = Read(s);
            Assert.Equal((byte)'B', hello[0]);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(hello.Skip(1).ToArray());
                // The reply is 'D' plus the session key encrypted with OAEP padding (the true
                // argument). Only the key is sent, not an IV.
                Write(s, new[] { (byte)'D' }.Concat(rsa.Encrypt(keys.Key, true)).ToArray());
            }
            Assert.Equal(new[] { (byte)'D' }, Read(s));
            return keys;
        }

        static byte[] Encrypt(SymmetricAlgorithm keys, string text)
        {
            // A fresh IV is made for each message and sent in front of the ciphertext, for Decrypt
            // to split off.
            keys.GenerateIV();
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (var e = keys.CreateEncryptor())
                return keys.IV.Concat(e.TransformFinalBlock(data, 0, data.Length)).ToArray();
        }

        static string Decrypt(SymmetricAlgorithm keys, byte[] data)
        {
            // The IV length is the block size in bytes: 16 for AES and 8 for TripleDES.
            int iv = keys.BlockSize / 8;
            using (var d = keys.CreateDecryptor(keys.Key, data.Take(iv).ToArray()))
                return Encoding.UTF8.GetString(d.TransformFinalBlock(data, iv, data.Length - iv));
        }

        static Aes NewAes()
        {
            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.GenerateKey();
            return aes;
        }

        [Fact]
        public void Execute_NegotiatesAesAndExchangesEncryptedXml()
        {
            string envelope = null, request = null;
            byte[] wire = null;
            var server = new LoopbackServer(s =>
            {
                // This reply offers AES, and the client's envelope is expected to ask for it with
                // wanted="true".
                envelope = Negotiate(s, Prot + "qvpx<encrypted algorithm=\"aes\"/></prot>\0");
                var keys = ExchangeKey(s, NewAes());
                wire = Read(s);
                request = Decrypt(keys, wire);
                Write(s, Encrypt(keys, "<result>ok</result>"));
            });

            using (var client = new QvClient(server.Host))
            {
                client.Connect(QvClient.Mode.Anonymous);
                Assert.Equal("<result>ok</result>", client.Execute("<request/>"));
            }
            server.Join();

            Assert.StartsWith(Prot + "qvpx", envelope);
            Assert.Contains("<encrypted wanted=\"true\" algorithm=\"aes\" />", envelope);
            Assert.Equal("<request/>", request);
            // The wire bytes must differ from the plain request, showing that it was encrypted.
            Assert.NotEqual(Encoding.UTF8.GetBytes("<request/>"), wire);
        }

        [Fact]
        public void Connect_FallsBackToTripleDesWhenServerRefusesAes()
        {
            string request = null;
            var server = new LoopbackServer(s =>
            {
                // The encrypted element names no algorithm, and the client is expected to go on
                // with TripleDES using the key it receives.
                Negotiate(s, Prot + "qvpx<encrypted/></prot>\0");
                var des = TripleDES.Create();
                var keys = ExchangeKey(s, des);
                request = Decrypt(keys, Read(s));
                Write(s, Encrypt(keys, "<r/>"));
            });

            using (var client = new QvClient(server.Host))
            {
                client.Connect(QvClient.Mode.Anonymous);
                Assert.Equal("<r/>", client.Execute("<q/>"));
            }
            server.Join();
            Assert.Equal("<q/>", request);
        }

        [Fact]
        public void Execute_WithoutCrypto_SendsPlainTextAndCutsSizedReply()
        {
            string envelope = null, request = null;
            var server = new LoopbackServer(s =>
            {
                envelope = Negotiate(s, Prot + "qvpx</prot>\0");
                request = ReadText(s);
                // The "#5" prefix gives a 5-character reply, so only "<ok/>" is returned and
                // "attachment" is cut off.
                Write(s, "#5<ok/>attachment");
            });

            // With Crypto set to None, the envelope asks for no encryption and the request goes
            // out as plain UTF-8.
            using (var client = new QvClient(server.Host) { Crypto = QvClient.CryptoType.None })
            {
                client.Connect(QvClient.Mode.Anonymous);
                Assert.Equal("<ok/>", client.Execute("<q/>"));
            }
            server.Join();
            Assert.DoesNotContain("<encrypted", envelope);
            Assert.Equal("<q/>", request);
        }

        [Theory]
        [InlineData("denied", "Negotiation failed: No access")]
        [InlineData("nocrypto", "Authentication Failed (no crypto)")]
        [InlineData("keyrefused", "KeyExchange Failed")]
        public void Connect_FailsWhenServerDeniesOrCannotEncrypt(string server_, string message)
        {
            var server = new LoopbackServer(s =>
            {
                // denied answers the envelope with a denial and skips the eof exchange. nocrypto
                // offers no encryption to the default client. keyrefused answers the key hello
                // with 'E'.
                if (server_ == "denied")
                {
                    ReadText(s);
                    Write(s, "<?xml version=\"1.0\"?><denied>No access</denied>\0");
                    return;
                }
                Negotiate(s, Prot + (server_ == "nocrypto" ? "qvpx</prot>\0" : "qvpx<encrypted algorithm=\"aes\"/></prot>\0"));
                if (server_ == "keyrefused")
                {
                    Assert.Equal((byte)'B', Read(s)[0]);
                    Write(s, new[] { (byte)'E' });
                }
            });

            using (var client = new QvClient(server.Host))
            {
                var e = Assert.Throws<Exception>(() => client.Connect(QvClient.Mode.Anonymous));
                Assert.Equal(message, e.Message);
            }
            server.Join();
        }

        [Fact]
        public void Execute_TimesOutWhenServerStaysSilent()
        {
            var done = new ManualResetEventSlim();
            var server = new LoopbackServer(s =>
            {
                Negotiate(s, Prot + "qvpx</prot>\0");
                Read(s);
                // Holds the connection open without answering until the test signals done or 10 s
                // pass.
                done.Wait(10000);
            });

            int timeout = QvClient.Timeout;
            // Timeout is static, so the old value is restored in finally. done is set there as
            // well, so the server script ends and Join returns.
            QvClient.Timeout = 1;
            try
            {
                using (var client = new QvClient(server.Host) { Crypto = QvClient.CryptoType.None })
                {
                    client.Connect(QvClient.Mode.Anonymous);
                    Assert.ThrowsAny<Exception>(() => client.Execute("<q/>"));
                }
            }
            finally
            {
                QvClient.Timeout = timeout;
                done.Set();
            }
            server.Join();
        }

        [Fact]
        public void Qvp_ReplyAfterAnIdleLongerThanTheTimeoutStillArrives()
        {
            var done = new ManualResetEventSlim();
            var server = new LoopbackServer(s =>
            {
                Negotiate(s, Prot + "qvp</prot>\0");
                // Byte 1 of the request is read here and sent back in the reply.
                byte seq = Read(s)[1];
                // Sleeps 2.5 s, longer than the shortened Timeout, yet the qvp reply must still be
                // received.
                Thread.Sleep(2500);
                // Reply to the call: no exception, "<r/>", no images, events or macros.
                Write(s, new byte[] { 2, seq, 0, 4 }.Concat(Encoding.UTF8.GetBytes("<r/>")).Concat(new byte[] { 0, 0, 0 }).ToArray());
                done.Wait(10000);
            });

            int timeout = QvClient.Timeout;
            QvClient.Timeout = 1;
            try
            {
                using (var client = new QvClient(server.Host) { Crypto = QvClient.CryptoType.None, Protocol = QvClient.QvProtocol.qvp })
                {
                    client.Connect(QvClient.Mode.Anonymous);
                    client.RequestDocument("a.qvw");
                    Assert.Contains("<r/>", client.RecieveData());
                }
            }
            finally
            {
                QvClient.Timeout = timeout;
                done.Set();
            }
            server.Join();
        }

        [Fact]
        public void Connect_Https_RefusesAnUntrustedServerCertificate()
        {
            // A self-signed certificate for CN=127.0.0.1 that no trust store holds.
            var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "untrusted.pfx"), "test");
            // The client is expected to drop the handshake, so the server's authentication must
            // fail as well.
            var server = new LoopbackServer(s =>
            {
                using (var ssl = new SslStream(s))
                    Assert.ThrowsAny<Exception>(() => ssl.AuthenticateAsServer(certificate));
            });

            // The second constructor argument turns on HTTPS, and Connect must reject the
            // self-signed certificate with AuthenticationException.
            using (var client = new QvClient(server.Host, true))
                Assert.Throws<AuthenticationException>(() => client.Connect(QvClient.Mode.Anonymous));
            server.Join();
        }
    }
}
