/*
 * Wraps the engine connection behind one WebSocket session. TryGetConnection checks the session
 * path and query, finds the registered app named by the path identity and builds the wrapper. The
 * constructor starts creating the GarvovexConnection on a background task, so SendAsync and
 * GetGarvovexConnection block until that task ends. Engine push messages are raised again through
 * OnPushMessage. Close tears the connection down once and signals the handle that WaitForClose
 * waits on.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Garvovex.Engine;
using Garvovex.Engine.Communication;
using Garvovex.Engine.Communication.IO;
using SuperSocket.WebSocket;

namespace Engine.Navigator.SelneTro.SDK.Rendering.WebSocketProxy
{
    public class WebSocketProxyConnection
    {
        private const string AppIdentifierPathPart = "app";
        private const string IdentityPathPart = "identity";
        /// <summary>
        /// Guards _closed and the one-time teardown in Close.
        /// </summary>
        private readonly object _locker;
        /// <summary>
        /// Set to null by Close; SendAsync and DoOnPushMessage treat null as disposed.
        /// </summary>
        private Task<GarvovexConnection> _connection;
        public event PushMessageEventHandler OnPushMessage;
        private bool _closed;
        /// <summary>
        /// Auto-reset handle set by Close, so each Set releases a single WaitForClose waiter.
        /// </summary>
        private readonly EventWaitHandle _wh;
        /// <summary>
        /// For "/app/abc/identity/tok?reloadUri=x" this gives app "abc" and identity "tok"; for
        /// "/app/abc?x" only app matches, and an identity matches only when a "?" follows it.
        /// </summary>
        private static readonly Regex AppIdAndIdentityRegex = new Regex("app\\/(?<app>.+?)(\\?|\\/identity\\/(?<identity>.+?)\\?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public string Identity { get; private set; }

        WebSocketProxyConnection(ISenseApp senseApp)
        {
            _locker = new object();
            _wh = new AutoResetEvent(false);
            Identity = senseApp.SessionToken;
            // Runs on the thread pool; any failure stays in the task and surfaces when Result is
            // read.
            _connection = Task.Run
            (
                () =>
                {
                    var location = Location.FromUri(senseApp.EngineUri);
                    var connectionString = senseApp.GetConnectionString();
                    // The version check is turned off and a non-persistent direct connection is
                    // used; the app is opened with create set to true.
                    location.IsVersionCheckActive = false;

                    location.AsDirectConnection(connectionString.UserDirectory(), connectionString.UserId(),
                        accessTokenHeaderNeeded: false, isPersistent: false, certificates: QRSApi.GetWorkingCertificatesForConnection(connectionString.AppId));

                    var appId = location.AppWithId(((SenseApp)senseApp).GetAppId(), create: true);
                    var session = Session.WithApp(appId, senseApp.SessionToken);
                    var result = new GarvovexConnection(location, session);
                    // Close removes this handler before disposing the connection.
                    result.PushMessage += DoOnPushMessage;
                    return result;
                }
            );
        }

        /// <summary>
        /// Succeeds when the app part matches; identity stays null when the path has no identity
        /// part.
        /// </summary>
        private static bool TryGetAppIdAndIdentity(string path, out string appId, out string identity)
        {
            appId = null;
            identity = null;
            var match = AppIdAndIdentityRegex.Match(path);
            if (!match.Success)
                return false;

            var appIdMatch = match.Groups[AppIdentifierPathPart];
            if (!appIdMatch.Success)
                return false;
            appId = appIdMatch.Value;

            appIdMatch = match.Groups[IdentityPathPart];
            if (appIdMatch.Success)
                identity = appIdMatch.Value;

            return true;
        }

        public static bool TryGetConnection(WebSocketSession session, IDictionary<string, ISenseApp> senseApps, out WebSocketProxyConnection connection)
        {
            connection = null;

            string appId;
            string identity;
            if (!TryGetAppIdAndIdentity(session.Path, out appId, out identity))
                return false;

            // Validate reloadUri parameter if needed
            Uri uri;
            Uri baseUri;
            // Origin must be an absolute URI; the path is resolved against it so its query can be
            // read, and it must contain reloadUri as an absolute URI.
            if (!Uri.TryCreate(session.Origin, UriKind.Absolute, out uri)
                || !Uri.TryCreate(uri, session.Path, out baseUri))
                return false;

            NameValueCollection parameters = HttpUtility.ParseQueryString(baseUri.Query);
            var reloadUri = parameters["reloadUri"];
            if (reloadUri == null)
                return false;

            Uri reloadUriObj;
            if (!Uri.TryCreate(reloadUri, UriKind.Absolute, out reloadUriObj))
                return false;


            ISenseApp senseApp;
            // The identity from the path selects the registered app, and the wrapper is built from
            // it.
            if (!senseApps.TryGetValue(identity, out senseApp))
                return false;

            connection = new WebSocketProxyConnection(senseApp);
            return true;
        }

        /// <summary>
        /// Blocks until the connection task ends and returns null if it faulted or was cancelled,
        /// or after Close.
        /// </summary>
        public GarvovexConnection GetGarvovexConnection()
        {
            if (_connection == null)
                return null;

            var connection = _connection.ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                    return null;
                return t.Result;
            });

            return connection.Result;
        }

        /// <summary>
        /// Throws once Close has cleared the task.
        /// </summary>
        private void DoOnPushMessage(object sender, PushMessageEventArgs pushMessageEventArgs)
        {
            if (_connection == null)
                throw new ObjectDisposedException(GetType().Name);

            OnPushMessage?.Invoke(sender, pushMessageEventArgs);
        }

        public Task<Response> SendAsync(int wsHandle, string wsMethod, IEnumerable<string> argumentNames,
            object[] arguments)
        {
            // Copied to a local so that a concurrent Close clearing the field cannot change the
            // task used below.
            var connectionTask = _connection;
            if (connectionTask == null)
                throw new ObjectDisposedException(GetType().Name);

            // Blocks on the build task; a failed build makes Result throw an AggregateException.
            return connectionTask.Result.SendAsync(wsHandle, wsMethod, argumentNames, arguments);
        }

        /// <summary>
        /// Returns true at once if already closed; otherwise it waits up to timeoutMsec for Close
        /// to set the handle.
        /// </summary>
        public bool WaitForClose(int timeoutMsec)
        {
            lock (_locker)
            {
                if (_closed)
                {
                    return true;
                }
            }

            return _wh.WaitOne(timeoutMsec);
        }

        public void Close()
        {
            lock (_locker)
            {
                if (!_closed)
                {
                    // Exchange hands the task to exactly one caller.
                    var connectionTask = Interlocked.Exchange(ref _connection, null);
                    if (connectionTask == null)
                        return;

                    GarvovexConnection connection = null;
                    // A failed build is ignored because there is no connection to dispose.
                    try
                    {
                        connection = connectionTask.Result;
                    }
                    catch (AggregateException)
                    {
                    }

                    if (connection != null)
                    {
                        connection.PushMessage -= DoOnPushMessage;
                        connection.Dispose();
                    }

                    // Drops all subscribers so no further push messages are forwarded.
                    OnPushMessage = null;
                    _closed = true;
                }
            }

            // Set outside the lock on every call, including repeated ones, so a waiter is
            // released.
            _wh.Set();
        }
    }
}
