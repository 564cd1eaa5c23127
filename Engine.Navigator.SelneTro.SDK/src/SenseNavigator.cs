/*
 * Connects the reporting engine to one Sense app and answers its filter and content requests. The
 * constructor picks a random valid engine from QRSApi and calls OpenApp, which connects to that
 * engine, finds the app by id or name and calls ReconnectApp to create a session. It then
 * registers the app and its mashup server with the rendering manager and adds the navigator to a
 * static pool. Filter and Process first fail if a CommunicationError marked the navigator broken,
 * reconnect if MustReconnectApp is set, and then pass each request to a resolver chosen by its
 * type and object type. ReconnectApp and Close share _reconnectLock, and apps replaced by
 * ReconnectApp are kept in _previousApps until Close disposes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Garvovex.Engine;
using Garvovex.Engine.Communication;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using SelneTro.Client;
using SelneTro.JsonRpc;
using Engine.Navigator.SelneTro.SDK.Extensions;
using Engine.Navigator.SelneTro.SDK.Resolvers.Contents;
using Engine.Navigator.SelneTro.SDK.Resolvers.Filters;
using Engine.Navigator.SelneTro.SDK.Rendering;
using Engine.Navigator.SelneTro.SDK.Toolkit;
using Newtonsoft.Json;

namespace Engine.Navigator.SelneTro.SDK
{
    internal class SenseNavigator : ISenseNavigator, IContentNavigator
    {
        /// <summary>
        /// ReconnectApp builds every session token from this prefix followed by a new Guid.
        /// </summary>
        private const string SessionTokenPrefix = "np17-";
        /// <summary>
        /// OpenApp assigns this to the static RpcConnection.Timeout before connecting, so the
        /// setting is shared through the process rather than held per navigator.
        /// </summary>
        private const int TimeoutLimit = 600000;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SenseNavigator));
        /// <summary>
        /// Shared by every navigator: the constructor adds an instance only after all setup
        /// succeeds, Close takes from it, and metadata requests use it to flag navigators of the
        /// same AppId for reconnection.
        /// </summary>
        private static readonly SenseNavigatorsPool NavigatorsPool = new SenseNavigatorsPool();
        private readonly RenderingManager _renderingManager;
        /// <summary>
        /// Holds every session token this navigator has created, compared case-insensitively. Each
        /// ReconnectApp adds an entry and nothing here removes one, so Close can unregister all of
        /// them from the rendering manager.
        /// </summary>
        private readonly Dictionary<string, ISession> _sessionTokens = new Dictionary<string, ISession>(StringComparer.InvariantCultureIgnoreCase);
        private string _sessionToken;
        private readonly object _reconnectLock = new object();
        /// <summary>
        /// Apps replaced by ReconnectApp. They stay undisposed because in-flight requests may still
        /// use them, and Close disposes them under _reconnectLock.
        /// </summary>
        private readonly List<IApp> _previousApps = new List<IApp>();

        public Garvovex.Engine.ILocation EngineLocation { get; internal set; }

        private readonly SenseApp _senseApp;
        private readonly Uri _engineUri;
        private IAppIdentifier _appIdentifier;

        public readonly Guid NavigatorId;
        private readonly AbstractMashup _mashupServer;

        /// <summary>
        /// lastReloadTime text read from QRSApi when the app was opened;
        /// OpenDocumentReloadTimestamp parses it on each call.
        /// </summary>
        private string _openAppReloadTimestamp;

        /// <summary>
        /// Filled on the first GetAppIdentifiers call and never refreshed afterwards, so apps
        /// created later are not seen by this navigator.
        /// </summary>
        private IAppIdentifier[] _appsIdentifiers = null; //Cache to improve performance
        private static DebugConsole _debugConsole = null;
        Random rnd = new Random();

        /// <summary>
        /// Set only by the CommunicationError handler attached in ReconnectApp and checked by
        /// CheckSenseHealth at the start of Filter and Process; nothing here resets it.
        /// </summary>
        private bool _isBroken = false;

        /// <summary>Initializes a new SenseNavigator.</summary>        
        /// <param name="connectionString">Well defined connection string
        /// used for the generation of a Sense Navigator.</param>        
        /// <param name="renderingManager">IxroRa mashup inteface.</param>        
        public SenseNavigator(SelneTroConnectionString connectionString, RenderingManager renderingManager)
        {
            _renderingManager = renderingManager;

            // Any failure below is logged and rethrown, and adding to the pool is the last step,
            // so a navigator that fails during construction is never pooled.
            try
            {
                NavigatorId = Guid.NewGuid();
                _senseApp = new SenseApp(connectionString, renderingManager.WebRendererSettings.RenderRequestOverallTimeoutMSec);

                // Materialized once, so the emptiness check and the random index both use the same
                // engine list; an empty list fails construction.
                var validEngines = QRSApi.GetValidEngines(connectionString).ToArray();
                if (!validEngines.Any())
                {
                    throw new Exception($"No valid Engine found for App {connectionString.AppId}");
                }
                // rnd.Next(n) returns 0 to n-1, so with three engines the index is 0, 1 or 2.
                var engine = validEngines[rnd.Next(validEngines.Count())];

                // Replace engine address with a random one.
                _engineUri = new Uri($"https://{engine}");
                _senseApp.EngineUri = _engineUri;

                StartupTimestamp = DateTime.UtcNow;

                // OpenApp runs first, so _senseApp already holds an App and a session token when
                // it is passed to GetMashupServer and RegisterSenseApp.
                OpenApp();
                _mashupServer = _renderingManager.GetMashupServer(_senseApp);
                _renderingManager.RegisterSenseApp(_senseApp);
                _senseApp.MashupServer = _mashupServer;

                SenseNavigator.NavigatorsPool.Add(this);
            }
            catch (Exception e)
            {
                _log.ErrorFormat("ERROR IN SenseNavigator : {0} - {1}", e.Message, e.StackTrace);
                throw;
            }
        }

        public ISenseApp GetSenseApp()
        {
            return _senseApp;
        }
        
        public Uri GetEngineUri()
        {
            return _engineUri;
        }

        public IEnumerable<string> GetAllChartIDs()
        {
            // GetSheets is called now, but sheet children are walked lazily when the caller
            // enumerates the result, and null children are skipped.
            return _senseApp.GetSheets()
                .SelectMany(sheet => sheet.Children)
                .Where(child => !(child is null))
                .Select(chart => chart.Id);
        }

        public string GetSessionToken()
        {
            return _sessionToken;
        }

        /// <summary>
        /// When true, the next Filter or Process call clears it and opens a fresh session through
        /// ReconnectApp.
        /// </summary>
        public bool MustReconnectApp { get; set; }

        public void OpenApp()
        {
            _log.DebugFormat("OpenApp started : {0}", _engineUri);
            _log.DebugFormat("1/4 - Connecting to Sense Engine {0} ...", _engineUri);

            // setup how long to wait for messages from the Garvovex Associative Engine when the app is initially selected.
            // Increase the preset value if the app generation has a bigger scope.
            RpcConnection.Timeout = TimeoutLimit;

            _log.DebugFormat("2/4 - Connecting to Sense Engine {0} ...", _engineUri);

            // Create a direct connection to a QIX engine.
            // AsDirectConnection is only used in Sense and other server products.
            // It Creates a server side reference to the Garvovex Associative Engine via QIXs engine API. All further QIX requests will pass through this rpc channel.
            // The default values on which the channel is created from is what was submitted as the uri in the code above.
            EngineLocation = Location.FromUri(_engineUri);
            EngineLocation.IsVersionCheckActive = false;

            _log.DebugFormat("3/4 - Connecting to Sense Engine {0} ...", _engineUri);

            // AsDirectConnection : create a new WebSocketCallContextProvider that will create a direct connection to Garvovex Associative Engines web socket that holds the QIX engine api.
            EngineLocation.AsDirectConnection(
                _senseApp.GetConnectionString().UserDirectory(),
                _senseApp.GetConnectionString().UserId(),
                false,
                false,
                QRSApi.GetWorkingCertificatesForConnection(_senseApp.GetConnectionString().AppId)); 

            _log.DebugFormat("4/4 - Connecting to Sense Engine {0} ...", _engineUri);
            _log.DebugFormat("Connected to Sense Engine {0}", EngineLocation.ServerUri);

            //search for the app identifier with the requested title

            var appIdOrAppName = _senseApp.GetConnectionString().AppId;

            // A value that parses as a Guid is matched only against identifier ids, and any other
            // value only against names, both ignoring case. When several apps share a name, the
            // first match wins.
            if (Guid.TryParse(appIdOrAppName, out _))
            {
                _appIdentifier = GetAppIdentifiers().Where((identifier, i) => string.Compare(identifier.AppId, appIdOrAppName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
                if (_appIdentifier is null)
                    throw new Exception($"Cannot find a Sense app with id {appIdOrAppName}");
            }
            else
            {
                _appIdentifier = GetAppIdentifiers().Where((identifier, i) => string.Compare(identifier.AppName, appIdOrAppName, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
                if (_appIdentifier is null)
                    throw new Exception($"Wrong Sense app id format or cannot find a Sense app with name {appIdOrAppName}");
            }

            try
            {
                // Needs _appIdentifier, which was resolved above; a failure here or in GetAppInfo
                // is logged with the app id and name and then rethrown.
                ReconnectApp();

                var senseAppInfo = QRSApi.GetAppInfo(_senseApp.GetConnectionString(), _appIdentifier.AppId);
                _openAppReloadTimestamp = senseAppInfo.lastReloadTime;
            }
            catch (Exception e)
            {
                _log.Error($"ERROR in OpenApp() : AppId={_appIdentifier.AppId} AppName={_appIdentifier.AppName} - {e.Message} - {e.StackTrace}");
                throw;
            }
        }

        /// <summary>
        /// Each call creates a new token, session and app object. The lock serializes callers,
        /// because metadata requests can call this from parallel Process work.
        /// </summary>
        public void ReconnectApp()
        {
            lock (_reconnectLock)
            {
                // Access to QIX Engine
                _sessionToken = $"{SessionTokenPrefix}{Guid.NewGuid()}";
                _senseApp.SessionToken = _sessionToken;

                var session = Session.WithApp(_appIdentifier, _sessionToken);

                // Add throws on a duplicate key; tokens built from new Guids make a clash very
                // unlikely.
                _sessionTokens.Add(_sessionToken, session);

                // A replaced app may still be in use by other requests, so it is disposed in Close.
                if (!(_senseApp.App is null))
                {
                    _previousApps.Add(_senseApp.App);
                }

                // The app is opened in the new session, and the SenseApp is registered again after
                // its App and SessionToken have changed.
                _senseApp.App = EngineLocation.AppEx(_appIdentifier, session);
                _renderingManager.RegisterSenseApp(_senseApp);

                // The handler only flags the navigator, and the failure surfaces on the next
                // Filter or Process call through CheckSenseHealth. Every app created here gets its
                // own handler.
                _senseApp.App.CommunicationError += (sender, args) =>
                {
                    _log.WarnFormat("Error: CommunicationError with Sense. Marking this SenseNavigator as broken : AppId={0} AppName={1}", _appIdentifier.AppId, _appIdentifier.AppName);
                    _isBroken = true;
                };
            }
        }

        public IAppIdentifier[] GetAppIdentifiers()
        {
            // The first call queries the engine through EngineLocation, so it must come after
            // OpenApp has set up the connection.
            return _appsIdentifiers ?? (_appsIdentifiers = EngineLocation.GetAppIdentifiers().ToArray());
        }

        public void ReloadApp()
        {
            // Only starts the reload through QRSApi. _openAppReloadTimestamp keeps the value read
            // at open, so OpenDocumentReloadTimestamp and LastDocumentReloadTimestamp can differ
            // afterwards.
            QRSApi.ReloadApp(_senseApp.GetConnectionString(), _senseApp.GetAppId());
        }

        private void CheckSenseHealth()
        {
            if (_isBroken)
            {
                // Close runs before the throw, so the caller gets NavigatorStuckException after
                // this navigator's registrations and apps have been released.
                Close();
                throw new NavigatorStuckException(_senseApp.GetConnectionString(), new Exception("ERROR: This Navigator was marked as broken. Throwing a NavigatorStuckException"));
            }
        }

        private void CheckMustReconnectApp()
        {
            if (MustReconnectApp)
            {
                // The flag is cleared before reconnecting, so it stays false even if ReconnectApp
                // throws.
                MustReconnectApp = false;
                ReconnectApp();
            }
        }

        public IFilterResponse Filter(IFilterRequest request)
        {
            CheckSenseHealth();
            CheckMustReconnectApp();
            // The health and reconnect checks run before this null check, so they happen even for
            // a null request.
            if (request is null) throw new ArgumentNullException(nameof(request));

            var watch = Stopwatch.StartNew();

            try
            {
                return CreateFilterResolverAndResponse(request, watch);
            }
            catch (Exception)
            {
                // Any resolver exception becomes an UnappliedFilterResponse carrying the elapsed
                // milliseconds, and the exception is not logged.
                return new UnappliedFilterResponse { ExecutionTime = (int)watch.ElapsedMilliseconds };
            }
        }

        public IEnumerable<IContentResponse> Process(IEnumerable<IContentRequest> requests)
        {
            CheckSenseHealth();
            CheckMustReconnectApp();

            if (requests is null) throw new ArgumentNullException(nameof(requests));

            var responses = new List<IContentResponse>();

            // Types listed here are resolved one at a time on the calling thread after the
            // parallel batch; FieldFiltredValuesRequest is the only one listed.
            var Unparallelizables = new[]
                { 
                    typeof(FieldFiltredValuesRequest)
                };

            // Both queries are lazy, and requests is enumerated several times in this method, so
            // the sequence must yield the same items on each pass.
            var parallelizableRequests = requests.Where(request => !Unparallelizables.Contains(request.GetType()));
            var notParallelizableRequests = requests.Where(request => Unparallelizables.Contains(request.GetType()));

            Parallel.ForEach(parallelizableRequests, (req) =>
            {
                var response = CreateProcessResolverAndResponse(req);
                // List<T> is not thread-safe, so parallel workers add under a lock and responses
                // arrive in completion order.
                lock (responses) { responses.Add(response); }
            });
            responses.AddRange(notParallelizableRequests.Select(CreateProcessResolverAndResponse));

            var reqs = requests.ToArray();
            // Restores input order by placing each response at the index of the first request with
            // the same RequestId. For requests A, B, C with responses arriving as C, A, B, the
            // sort yields A, B, C. Requests that share a RequestId all map to the first one's
            // index, and a RequestId found in no request makes First throw.
            responses.Sort((r1, r2) => Array.IndexOf(reqs, reqs.First(r => r.RequestId == r1.RequestId)).CompareTo(Array.IndexOf(reqs, reqs.First(r => r.RequestId == r2.RequestId))));
            
            return responses;
        }

        /* Will return the timestamp when the data the application were loaded */
        public DateTime OpenDocumentReloadTimestamp()
        {
            var timestamp = _openAppReloadTimestamp;
            // Parsed with the invariant culture on each call; DateTime.Parse throws if the stored
            // text is null or is not a date.
            var dt = DateTime.Parse(timestamp, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToDateTime(dt);
        }

        /* Will return the last timestamp from Sense about this App data reload*/
        public DateTime LastDocumentReloadTimestamp()
        {
            // Queries QRSApi on every call, so it reflects reloads done after the app was opened.
            var senseAppInfo = QRSApi.GetAppInfo(_senseApp.GetConnectionString(), _senseApp.GetAppId());
            string timestamp = senseAppInfo.lastReloadTime;
            var dt = DateTime.Parse(timestamp, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ToDateTime(dt);
        }

        /* Will return the timestamp when the metadata of the document were loaded in SelneTro */
        public DateTime OpenMetadataReloadTimestamp()
        {
            // Always returns DateTime.MinValue.
            return DateTime.MinValue;
        }

        /* Will return the last timestamp from SelneTro about this App Metadata reload */
        public DateTime LastMetadataReloadTimestamp()
        {
            // Always returns DateTime.MinValue.
            return DateTime.MinValue;
        }

        /* Close will clean up the connection to SelneTro */
        public void Close()
        {
            _log.DebugFormat("Closing navigator... {0}", _engineUri);

            // Returns without releasing anything when the pool's TryTake yields no item.
            if (!NavigatorsPool.TryTake(out _))
            {
                return;
            }

            // Clean up the mashup server
            if (!(_renderingManager is null))
            {
                _log.Debug("Releasing mashup server...");
                _renderingManager.UnregisterMashupServer(_mashupServer);
                // Unregisters every token this navigator has created, not only the current one.
                foreach (string sessionToken in _sessionTokens.Keys)
                {
                    _renderingManager.UnregisterSenseApp(sessionToken);
                }
                _log.Debug("Releasing mashup server released!");
            }

            // Takes the same lock as ReconnectApp, so no replaced app is added to the list while
            // the list is being disposed and cleared.
            lock (_reconnectLock)
            {
                foreach (var previousApp in _previousApps)
                {
                    previousApp.Dispose();
                }
                _previousApps.Clear();
            }

            // Clean up the app
            if (!(_senseApp.App is null))
            {
                _log.Debug("Disposing app...");
                _senseApp.App.Dispose();
                _log.Debug("App disposed!");
            }

            _log.DebugFormat("Navigator closed. {0}", _engineUri);
        }

        public DateTime StartupTimestamp { get; private set; }        
        #region private methods

        private IFilterResponse CreateFilterResolverAndResponse(IFilterRequest request, Stopwatch watch)
        {
            IFilterRequestResolver resolver = null;

            // The first matching request type picks the resolver.
            if (request is ApplyBookmarkRequest)
                resolver = new ApplyBookmarkRequestResolver();
            else if (request is ApplyFilterRequest)
                resolver = new ApplyFilterRequestResolver();
            else if (request is ApplyVariableValueRequest)
                resolver = new ApplyVariableValueRequestResolver();
            else if (request is ApplyVoidRequest)
                resolver = new ApplyVoidRequestResolver();
            else if (request is ClearAllSelectionsRequest)
                resolver = new ClearAllSelectionsRequestResolver();
            else if (request is ClearFieldSelectionRequest)
                resolver = new ClearFieldSelectionRequestResolver();
            else if (request is CreateBookmarkRequest)
                resolver = new CreateBookmarkRequestResolver();
            else if (request is DeleteBookmarkRequest)
                resolver = new DeleteBookmarkRequestResolver();

            // Request types with no resolver get an UnappliedFilterResponse instead of an
            // exception.
            if (resolver is null) return new UnappliedFilterResponse { ExecutionTime = (int)watch.ElapsedMilliseconds };

            return resolver.Resolve(_senseApp, request);
        }

        private IContentResponse CreateProcessResolverAndResponse(IContentRequest request)
        {
            IContentResponse response;
            // Unknown for requests that are not IObjectNodeRequest, so the branches below that
            // also test the object type do not match them.
            var requestObjectType = GetObjectType(request);

            if (request is IxroRaDocumentMetadataRequest)
            {
                // Remark: Connected to a certain App (for this import case)
                if (!QRSApi.IsProxyUrlSchemeAllowed(_senseApp.GetConnectionString()))
                {
                    response = MakeFailureContentNodeResponse(request, "The connection is using the http protocol, but the Sense Server is configure over https only.");
                }
                else
                {
                    // A fresh session is opened before reading metadata. Afterwards the pool flags
                    // navigators with the same AppId to reconnect, and this navigator's own flag
                    // is cleared because it already has a new session.
                    ReconnectApp();
                    response = Resolve(request, new SelneTroMetadataRequestResolver());
                    NavigatorsPool.SetMustReconnectApp(_senseApp.GetConnectionString().AppId);
                    MustReconnectApp = false;
                }
            }
            else if (request is DatasetFieldNodeRequest && requestObjectType == ObjectType.Field)
                response = Resolve(request, new FieldDatasetFieldNodeRequestResolver());
            else if (request is DatasetFieldNodeRequest && requestObjectType == ObjectType.SheetObject)
                response = Resolve(request, new SheetObjectDatasetFieldNodeRequestResolver());
            else if (request is ImageNodeRequest && requestObjectType == ObjectType.SheetObject)
                response = Resolve(request, new SheetObjectImageNodeRequestResolver());
            else if (request is ImageNodeRequest && requestObjectType == ObjectType.Sheet)
                response = Resolve(request, new SheetImageNodeRequestResolver());
            else if (request is SomethingReportNodeRequest && requestObjectType == ObjectType.Report)
                response = Resolve(request, new ReportSomethingReportNodeRequestResolver());
            else if (request is SomethingReportNodeRequest && requestObjectType == ObjectType.SheetObject)
                response = Resolve(request, new SheetObjectSomethingReportNodeRequestResolver());
            else if (request is SomethingReportNodeRequest && requestObjectType == ObjectType.Sheet)
                response = Resolve(request, new SheetSomethingReportNodeRequestResolver());
            else if (request is TitleNodeRequest && requestObjectType == ObjectType.SheetObject)
                response = Resolve(request, new SheetObjectTitleNodeRequestResolver());
            else if (request is TitleNodeRequest && requestObjectType == ObjectType.Sheet)
                response = Resolve(request, new SheetTitleNodeRequestResolver());
            else if (request is CustomDatasetNodeRequest)
                response = Resolve(request, new CustomDatasetNodeRequestResolver());
            else if (request is ColumnNodeRequest)
                response = Resolve(request, new SheetObjectColumnNodeRequestResolver());
            else if (request is DatasetNodeRequest)
                response = Resolve(request, new SheetObjectDatasetNodeRequestResolver());
            else if (request is FieldFiltredValuesRequest)
                response = Resolve(request, new FieldFiltredValuesRequestResolver());
            else if (request is FormulaNodeRequest)
                response = Resolve(request, new FormulaNodeRequestResolver());
            else if (request is CellNodeRequest)
                response = Resolve(request, new SheetObjectCellNodeRequestResolver());
            else if (request is TableNodeRequest)
                response = Resolve(request, new SheetObjectTableNodeRequestResolver());
            else if (request is SingleValueNodeRequest)
                response = Resolve(request, new VariableSingleValueNodeRequestResolver());
            else if (request is ConditionPlanNodeRequest)
                response = Resolve(request, new ConditionNodeRequestResolver());
            else if (request is FilterMaterializationRequest)
                response = Resolve(request, new FilterMaterializationRequestResolver());
            else
                response = MakeFailureContentNodeResponse(request, "Response not implemented yet for the request");

            // Every branch assigns a response, so a null here can only come from a resolver; the
            // exception text includes the request serialized as JSON.
            if (response is null)
                throw new Exception($"ERROR: unexpected null response for the request of class = {request.GetType().FullName} , request = {JsonConvert.SerializeObject(request)}");

            return response;
        }

        private static ObjectType GetObjectType(IContentRequest request)
        {
            var objRequest = request as IObjectNodeRequest;

            // Asks the request itself for its object type, and falls back to Unknown for requests
            // that are not object requests.
            return objRequest == null ? ObjectType.Unknown : objRequest.GetObjectType();
        }

        private static IContentResponse MakeFailureContentNodeResponse(IContentRequest request, string message)
        {
            // Requests that are IContentNodeRequest get a FailureContentNodeResponse, and all
            // others get a FailureContentResponse wrapping the message; both copy the request's
            // connection string.
            var contentNodeRequest = request as IContentNodeRequest;
            if (contentNodeRequest != null)
                return new FailureContentNodeResponse(contentNodeRequest, new Exception())
                {
                    ConnectionString = request.ConnectionString,
                };

            return new FailureContentResponse(request, new Exception(message))
            {
                ConnectionString = request.ConnectionString,
            };
        }

        private IContentResponse Resolve(IContentRequest request, IContentRequestResolver resolver)
        {
            IQixClassBase obj = null;
            var objRequest = request as IObjectNodeRequest;

            // Object requests have their Sense object fetched before resolving, while other
            // requests pass a null object to the resolver.
            if (objRequest != null)
            {
                var objectId = objRequest.GetSenseObjectId();

                switch (objRequest.GetObjectType())
                {
                    case ObjectType.Variable:
                    case ObjectType.Sheet:
                    case ObjectType.SheetObject:
                        // Reads _senseApp.App at call time, so requests resolved after a reconnect
                        // use the newest app.
                        obj = _senseApp.App.ExtGetGenericObject(objectId);
                        break;
                    case ObjectType.Field:
                        obj = _senseApp.App.GetAppField(objectId);
                        break;
                    default:
                        // Object types other than Variable, Sheet, SheetObject and Field are
                        // rejected here before any resolver runs.
                        throw new Exception("Unsupported object type when resolving IObjectNodeRequest: " +
                                            objRequest.GetObjectType());
                }
            }

            return resolver.Resolve(request.ConnectionString, _senseApp, request, obj);
        }      

        #endregion

    }
}
