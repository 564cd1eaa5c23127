/*
 * Holds the shared networking for rendering and one mashup server per proxy connection.
 * StartNetworking starts the web-socket proxy and, in CefGrpc mode, opens the gRPC channel. A
 * mashup created before that receives a null channel, and RegisterSenseApp returns false.
 * GetMashupServer and UnregisterMashupServer count users, so the last release disposes the server.
 * StopNetworking disposes every mashup whatever its count. One lock covers start, stop and the
 * mashup table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing.Rendering.CefSharp.Communication;
using Grpc.Core;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    /// <summary>
    /// Owns the networking the renderers need (the local web-socket proxy to the engine and, in
    /// CefGrpc mode, the channel to the renderer process) and shares one mashup server per proxy
    /// connection among the navigators that use it.
    /// </summary>
    public class RenderingManager
    {
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(RenderingManager));
        private readonly RemotingServer _remotingServer;
        private readonly DriverManager _driverManager;
        private readonly Dictionary<string, AbstractMashup> _mashupServers = new Dictionary<string, AbstractMashup>();
        private readonly object _lock = new object();
        private WebSocketProxy.WebSocketProxy _webSocketProxy;
        private Channel _grpcChannel;

        public RenderingManager(RemotingServer remotingServer, DriverManager driverManager, WebRendererSettings webRendererSettings)
        {
            _remotingServer = remotingServer;
            _driverManager = driverManager;
            WebRendererSettings = webRendererSettings;
        }

        public WebRendererSettings WebRendererSettings { get; }

        public void StartNetworking()
        {
            lock (_lock)
            {
                // A second call returns here, so starting twice does not make a second proxy.
                if (_webSocketProxy != null)
                    return;

                _webSocketProxy = new WebSocketProxy.WebSocketProxy();
                _webSocketProxy.Start();

                if (WebRendererSettings.Type == WebRendererType.CefGrpc)
                {
                    if (string.IsNullOrEmpty(WebRendererSettings.Options))
                        throw new ConfigurationErrorsException("webrenderer-options must give the renderer's gRPC address (host:port) when webrenderer-type is CefGrpc");
                    // Options is taken as the address, such as "localhost:50051", and the channel
                    // is opened without transport security.
                    _grpcChannel = new Channel(WebRendererSettings.Options, ChannelCredentials.Insecure);
                }
            }
        }

        public void StopNetworking()
        {
            lock (_lock)
            {
                // Every mashup is disposed no matter how many users still hold it; the table is
                // then emptied.
                foreach (var mashup in _mashupServers.Values.ToArray())
                    mashup.Dispose();
                _mashupServers.Clear();

                _webSocketProxy?.Stop();
                _webSocketProxy = null;

                if (_grpcChannel != null)
                {
                    // Blocks until the channel has shut down, while still holding the lock.
                    _grpcChannel.ShutdownAsync().Wait();
                    _grpcChannel = null;
                }

                // The renderer process is shut down only when this side starts it, meaning CefGrpc
                // without SkipProcessStart.
                if (WebRendererSettings.Type == WebRendererType.CefGrpc && !WebRendererSettings.SkipProcessStart)
                    _driverManager.ShutDownWebRenderProcess();
            }
        }

        /// <summary>
        /// One mashup server per connection (the identity left out), counted by its users.
        /// </summary>
        public AbstractMashup GetMashupServer(SenseApp senseApp)
        {
            var connectionString = senseApp.GetConnectionString();
            // The key leaves out the identity, so users on the same proxy connection share one
            // mashup.
            var key = connectionString.GetConnectionStringUniqueId();
            lock (_lock)
            {
                if (!_mashupServers.TryGetValue(key, out var mashup))
                {
                    mashup = WebRendererSettings.Type == WebRendererType.CefGrpc
                        ? (AbstractMashup)new MashupGrpcServer(connectionString, _driverManager, senseApp.EngineUri, WebRendererSettings, _grpcChannel)
                        : new MashupServer(connectionString, _remotingServer, WebRendererSettings);
                    _mashupServers.Add(key, mashup);
                    _log.DebugFormat("Mashup server {0} created for {1}", mashup.Id, key);
                }
                // Counted on every call, so a newly created server starts at 1.
                mashup.ReferenceCount++;
                return mashup;
            }
        }

        public void UnregisterMashupServer(AbstractMashup mashupServer)
        {
            if (mashupServer == null)
                return;
            lock (_lock)
            {
                // Only the last release removes and disposes; for example, two gets and one
                // release leave the count at 1 and the server alive.
                if (--mashupServer.ReferenceCount > 0)
                    return;
                // Found by reference; the key is null when StopNetworking already emptied the
                // table, and the server is still disposed.
                var key = _mashupServers.FirstOrDefault(pair => pair.Value == mashupServer).Key;
                if (key != null)
                    _mashupServers.Remove(key);
                mashupServer.Dispose();
            }
        }

        public bool RegisterSenseApp(ISenseApp senseApp)
        {
            // Reads the proxy without the lock, and returns false before StartNetworking or after
            // StopNetworking.
            return _webSocketProxy != null && _webSocketProxy.RegisterSenseApp(senseApp);
        }

        public bool UnregisterSenseApp(string sessionToken)
        {
            return _webSocketProxy != null && _webSocketProxy.UnregisterSenseApp(sessionToken);
        }
    }
}
