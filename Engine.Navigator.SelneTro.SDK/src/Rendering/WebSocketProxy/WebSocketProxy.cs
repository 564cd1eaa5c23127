/*
 * Runs a TLS WebSocket server on port 2727 that relays JSON-RPC style requests from browser
 * sessions to engine connections. Start first installs or locates a localhost certificate, then
 * wires the server events. A new session gets a WebSocketProxyConnection, stored in a map under
 * that session. Each text message is forwarded through that connection and answered with a JSON
 * response that carries the request id. A closed session is removed from the map and its
 * connection closed. An app must be registered under its session token before a session naming
 * that token can connect. Stop and UnregisterSenseApp close sockets, then force-close any
 * connection still open after the timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Garvovex.Engine;
using Garvovex.Engine.Communication;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.LocalhostCertificateGenerator;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;

namespace Engine.Navigator.SelneTro.SDK.Rendering.WebSocketProxy
{
    internal class WebSocketProxy
    {
        /// <summary>
        /// Milliseconds that Stop and UnregisterSenseApp wait in WaitForClose before closing a
        /// connection abruptly.
        /// </summary>
        public const int WebsocketSocketConnectionShutdownTimeoutMsec = 3000;

        /// <summary>
        /// Filled by the connect handler; entries are removed by the SessionClosed handler and by
        /// UnregisterSenseApp.
        /// </summary>
        private readonly ConcurrentDictionary<WebSocketSession, WebSocketProxyConnection> _connectionMap = new ConcurrentDictionary<WebSocketSession, WebSocketProxyConnection>();
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(WebSocketProxy));
        /// <summary>
        /// Keys are session tokens compared case-insensitively; the connect handler looks up the
        /// path identity here.
        /// </summary>
        private readonly ConcurrentDictionary<string, ISenseApp> _senseApps = new ConcurrentDictionary<string, ISenseApp>(StringComparer.InvariantCultureIgnoreCase);
        private WebSocketServer _server;

        public void Start()
        {
            try
            {
                // A failed install is only logged; the store lookup below decides whether startup
                // can continue.
                LocalhostCertificateGenerator.Cert.InstallLocalhostCertificate();
            }
            catch (Exception ex)
            {
                _log.Error($"**** Unable to install LocalhostCertificate!!! If i's not installed already MashupServer may fail. Error:{ex.Message}");
            }

            var certificate = GetStoredLocalhostCertificate();
            if (certificate == null)
                throw new InvalidOperationException("Could not find a valid certificate for localhost.");

            // Listens on all addresses on port 2727 with TLS 1.2, using the certificate found by
            // thumbprint in the LocalMachine My store, and accepts at most 400 connections.
            var webSocketFactoryServerConfig = new ServerConfig
            {
                Ip = "Any",
                Port = 2727,
                Security = "Tls12",
                Certificate = new CertificateConfig
                {
                    Thumbprint = certificate.Thumbprint,
                    StoreLocation = StoreLocation.LocalMachine,
                    StoreName = "My"
                },
                LogAllSocketException = true,
                Name = "SelneTroPrintingWebSocketProxy",
                Mode = SuperSocket.SocketBase.SocketMode.Tcp,
                MaxRequestLength = 80485760,
                MaxConnectionNumber = 400
            };

            _server = new WebSocketServer();
            _server.NewDataReceived += (session, value) =>
            {
            };
            _server.NewSessionConnected += session =>
            {
                // The session is the monitor shared with the message handler, so a message
                // arriving before setup ends can wait here; Pulse wakes it once the map entry
                // exists, while a rejected session is closed without a pulse.
                lock (session)
                {
                    WebSocketProxyConnection connection;
                    if (!WebSocketProxyConnection.TryGetConnection(session, _senseApps, out connection))
                    {
                        session.Close(SuperSocket.SocketBase.CloseReason.ApplicationError);
                        return;
                    }

                    // Engine push messages are sent to the browser as text frames on this session.
                    connection.OnPushMessage +=
                        (sender, args) => session.Send(args.Message.ToString());

                    _connectionMap.TryAdd(session, connection);
                    Monitor.Pulse(session);
                }
            };
            // Each text frame is parsed as a JsonRequest, e.g.
            // {"jsonrpc":"2.0","id":5,"handle":1,"method":"m","params":[]} is sent to handle 1 as
            // method "m" with the params array.
            _server.NewMessageReceived += (session, value) =>
            {
                // DESERIALIZE THE MESSAGE
                var req = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonRequest>(value);

                WebSocketProxyConnection connection;
                // The lookup is first done without the lock, then repeated under it. If the entry
                // is still missing, the handler waits up to 10000 ms for the connect handler's
                // Pulse and closes the session if none arrives.
                if (!_connectionMap.TryGetValue(session, out connection))
                {
                    lock (session)
                    {
                        if (!_connectionMap.TryGetValue(session, out connection))
                        {
                            if (!Monitor.Wait(session, 10000) || !_connectionMap.TryGetValue(session, out connection))
                            {
                                session.Close(SuperSocket.SocketBase.CloseReason.ApplicationError);
                                return;
                            }
                        }
                    }
                }


                // Arguments are sent by position, so no argument names are passed.
                var responseTask = connection.SendAsync(req.handle, req.method, null, req.@params);
                // On success the reply copies jsonrpc and id from the request so the client can
                // match it, and takes its result from the engine response's "result" property.
                responseTask.ContinueWith(t =>
                    {
                        var response = new JsonResponse
                        {
                            jsonrpc = req.jsonrpc,
                            id = req.id
                        };
                        response.result = t.Result.Value<object>("result");
                        session.Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    },
                    TaskContinuationOptions.OnlyOnRanToCompletion);
                // A faulted or cancelled send only produces a log entry and sends nothing to the
                // client. The logged message prefers the inner exception's message and is empty
                // when there is no exception, as after cancellation.
                responseTask.ContinueWith(t =>
                    {
                        if (_log.IsErrorEnabled)
                        {
                            var garvovexConnection = connection.GetGarvovexConnection();
                            var error = t.Exception != null
                                ? t.Exception.InnerException != null
                                    ? t.Exception.InnerException.Message
                                    : t.Exception.Message
                                : "";
                            _log.Error($"Error sending request to {garvovexConnection?.ServerUri.AbsoluteUri} with JSON {value}. Error: {error}");
                        }
                    }, TaskContinuationOptions.NotOnRanToCompletion);
            };
            // If the session was already removed, for example by UnregisterSenseApp, nothing
            // further happens.
            _server.SessionClosed += (session, value) =>
            {
                WebSocketProxyConnection connection;
                if (!_connectionMap.TryRemove(session, out connection))
                    return;

                connection.Close();
            };
            // Setup and Start report failure by returning false, which is turned into an exception
            // here.
            if (!_server.Setup(webSocketFactoryServerConfig))
                throw new Exception("WebSocketProxy setup failed");
            if (!_server.Start())
                throw new Exception("WebSocketProxy start failed");
        }

        /// <summary>
        /// Does nothing if Start never created the server. Otherwise it stops the server, closes
        /// the remaining sessions in parallel with the same timeout, and blocks until all of them
        /// finish.
        /// </summary>
        public void Stop()
        {
            if (_server == null)
                return;

            _server.Stop();
            _server.Dispose();

            // Sort out the socket connections
            var connections = _connectionMap.ToArray();
            var closeTasks = new List<Task>();
            foreach (var pair in connections)
            {
                closeTasks.Add(Task.Factory.StartNew(() =>
                 {
                     pair.Key.Close(SuperSocket.SocketBase.CloseReason.ServerShutdown);
                     if (!pair.Value.WaitForClose(WebsocketSocketConnectionShutdownTimeoutMsec)) // Give some time to allow the connection close gracefully
                         pair.Value.Close(); // Close socket connection abruptly.
                 }));
            }
            Task.WaitAll(closeTasks.ToArray());
        }

        /// <summary>
        /// Returns false if an app is already registered under the same token, ignoring case.
        /// </summary>
        public bool RegisterSenseApp(ISenseApp senseApp)
        {
            return _senseApps.TryAdd(senseApp.SessionToken, senseApp);
        }

        /// <summary>
        /// Returns false for an unknown token; otherwise it closes every session whose connection
        /// Identity equals the token, ignoring case.
        /// </summary>
        public bool UnregisterSenseApp(string sessionToken)
        {
            ISenseApp senseApp;
            if (!_senseApps.TryRemove(sessionToken, out senseApp))
                return false;

            var keysToTry = _connectionMap.Where(c => string.Compare(c.Value.Identity, sessionToken,
                    StringComparison.InvariantCultureIgnoreCase) == 0)
                .Select(c => c.Key)
                .ToArray();
            foreach (var key in keysToTry)
            {
                WebSocketProxyConnection proxy;
                // Checked again because SessionClosed may have removed the entry after the
                // snapshot was taken.
                if (_connectionMap.TryGetValue(key, out proxy))
                {
                    key.Close(SuperSocket.SocketBase.CloseReason.ServerClosing);
                    if (!proxy.WaitForClose(WebsocketSocketConnectionShutdownTimeoutMsec)) // Give some time to allow the connection close gracefully
                        proxy.Close(); // Close socket connection abruptly.
                    _connectionMap.TryRemove(key, out proxy);
                }
            }

            return true;
        }

        /// <summary>
        /// Property names are lower case so they match the JSON member names directly.
        /// </summary>
        class JsonRequest
        {
            public string method { get; set; }
            public object[] @params { get; set; }
            public int handle { get; set; }
            public long id { get; set; }
            public string jsonrpc { get; set; }
        }

        class JsonResponse
        {
            public string jsonrpc { get; set; }
            public long id { get; set; }
            public object result { get; set; }
        }

        /// <summary>
        /// Returns the first certificate in the LocalMachine My store with the expected issuer,
        /// subject CN=localhost and a private key, or null if there is none.
        /// </summary>
        private static X509Certificate2 GetStoredLocalhostCertificate()
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var certificate = store.Certificates.Cast<X509Certificate2>()
                .FirstOrDefault(c => c.IssuerName.Name == "CN=JaldaRex-CA" && c.Subject == "CN=localhost" && c.HasPrivateKey);

            store.Close();
            return certificate;
        }
    }
}
