/*
 * Drives a browser tab to turn a mashup page into image bytes. ConfigureBrowser sets up the shared
 * browser, InitializePageResources serves the mashup HTML and scripts from embedded resources, and
 * InitializePageRendering loads the page into a tab with login cookies and waits for its script
 * bridge. Render and RenderOfflineSnapshot build a JavaScript call and pass it to GenericRender,
 * which works in two phases: it resizes the viewport and waits for a frame with four
 * marker-coloured corners, then runs the render script and samples frames until enough in a row
 * are pixel-equal or a sample limit is reached. Resource setup waits up to ten seconds for Start,
 * and the browser-backed property needs ConfigureBrowser first. Each phase gets its own
 * RenderJsTimeoutMsec budget linked to the caller's token, and failures in the tab callback
 * recycle the tab, except a JavaScript exception that does not ask for a reload.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Engine.Navigator.SelneTro.SDK.ImageUtils;
using Newtonsoft.Json;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Rendering;
using System.Reflection;
using System.Web;

using System.Runtime.Remoting;

using System.Runtime.ExceptionServices;


namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain works with this
    /// instance through a proxy rather than a copy.
    /// </summary>
    public class MashupDriver : MarshalByRefObject, IRenderBrowserDriver
    {
        /// <summary>
        /// Corner colours that IsInitializationFrame checks: black top-left, red top-right, green
        /// bottom-left, blue bottom-right. They are stored as ToArgb values with full alpha, so a
        /// corner matches only if it is fully opaque in that colour.
        /// </summary>
        private static readonly int BlkColor = Color.FromArgb(0, 0, 0).ToArgb();
        private static readonly int RedColor = Color.FromArgb(255, 0, 0).ToArgb();
        private static readonly int GrnColor = Color.FromArgb(0, 255, 0).ToArgb();
        private static readonly int BlueColor = Color.FromArgb(0, 0, 255).ToArgb();
        /// <summary>
        /// InitializePageRendering polls this until the page reports that the registered callback
        /// object exists.
        /// </summary>
        private const string CheckGarvovexPrintingJsCode = "(function(){ return qlikprinting ? true: false; })()";
        //js render function, parameters are appId (string), identity (string), typeId (string), objId (string)  all passed as json serialized
        private const string RenderJsCode = "garvovexPrintingService.render({0}, {1}, {2}, {3})";
        //js render offlineSnapshot function, parameters are data (string) passed as json serialized
        private const string RenderOfflineJsCode = "garvovexPrintingService.renderOffline({0})";
        //js clear function called before rendering or at the end of rendering to cleanup
        private const string ClearJsCode = "garvovexPrintingService.clear()";
        //js show remote VNC renderer tabcontent, meaning: make tabcontent visible
        private const string ShowJsCode = "garvovexPrintingService.show();";
        //js hide remote VNC renderer frame, meaning: wait for tabcontent redraw with new content
        private const string HideJsCode = "garvovexPrintingService.hide();";
        //js informs the mashup about that the current frame has been rendered and that its taken as a snapshot
        private const string SnapshotTakenJsCode = "garvovexPrintingService.snapshotTaken();";
        /// <summary>
        /// Sent after ClearJsCode and before the viewport is resized in the first phase of
        /// GenericRender; EndResizeJsCode is sent from a finally block once that phase has moved
        /// past this call.
        /// </summary>
        private const string BeginResizeJsCode = "garvovexPrintingService.beginResize();";//signal begin of resizing
        private const string EndResizeJsCode = "garvovexPrintingService.endResize();";

        /// <summary>
        /// Shared logger; GenericRender also assigns it to each tab's bridge object, so bridge
        /// output ends up in the same log.
        /// </summary>
        static readonly NPLog Log = NPLogManager.GetLogger(typeof(MashupDriver));

        /// <summary>
        /// Number of consecutive pixel-equal samples the render phase needs before it takes the
        /// final frame. A value of 1 or less accepts the very first sample, because the first
        /// sample already sets the counter to 1.
        /// </summary>
        public int SnapshotEqualityThreshold { get; set; }
        /// <summary>
        /// Upper bound on samples in the render phase; once reached, the frame is taken whether or
        /// not the last samples were equal.
        /// </summary>
        public int SnapshotMaxCount { get; set; }
        /// <summary>
        /// Budget in milliseconds applied separately to the resize phase and the render phase of
        /// GenericRender, each linked with the caller's cancellation token, so one render can use
        /// up to twice this value before these timeouts fire.
        /// </summary>
        public int RenderJsTimeoutMsec { get; set; }

        //driver state
        private readonly ManualResetEventSlim _initializeEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Per-instance identifier; it tags every log line and is sent to the mashup page as the
        /// driverid query parameter.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();
        /// <summary>
        /// Shared by all driver instances and incremented with Interlocked.Increment, so concurrent
        /// renders get distinct ids in the logs.
        /// </summary>
        private static int _renderId = 0;

        /// <summary>
        /// Assigned by ConfigureBrowser; MaxRenderedPixelsPerTab and GenericRender dereference it,
        /// so both need ConfigureBrowser to have run first.
        /// </summary>
        private IRenderBrowser _renderBrowser;
        /// <summary>
        /// Joins a base URL and a relative path, keeping the base's scheme, host, port and query
        /// and replacing only its path. An empty base turns the path into an absolute URI, and an
        /// empty path returns the base. Otherwise trailing slashes go from the base path and
        /// leading slashes from the path before they are joined with one slash: base path /hub/
        /// plus /mashup/mashup.html gives /hub/mashup/mashup.html, and base path / gives
        /// /mashup/mashup.html.
        /// </summary>
        private static Uri ComposeUriPaths(string baseUrl, string path)
        {
            return string.IsNullOrEmpty(baseUrl)
                ? new Uri(path)
                : string.IsNullOrEmpty(path)
                    ? new Uri(baseUrl)
                    : (new UriBuilder(baseUrl) { Path = string.Format("{0}/{1}", (new UriBuilder(baseUrl)).Path.TrimEnd(new[] { '/' }), path.TrimStart(new[] { '/' })) }).Uri;
        }
        /// <summary>
        /// Stores the browser before anything else, because the MaxRenderedPixelsPerTab setter
        /// below writes through to it. It then sets the page-load timeout to 20000 ms and starts an
        /// empty cookie container.
        /// </summary>
        void IRenderBrowserDriver.ConfigureBrowser(IRenderBrowser browser)
        {
            _renderBrowser = browser;

            // One tab fewer than the processor count, but never below one: 8 cores give 7 tabs,
            // and 1 core gives 1.
            var maxBrowserTabs = Math.Max(Environment.ProcessorCount - 1, 1);
            Log.InfoFormat("driver {0}, set IRenderBrowser.MaximumRenderers to {1}",
                _id, maxBrowserTabs);
            _renderBrowser.MaximumRenderers = maxBrowserTabs;
            //disable automatic zoom link to dpi settings
            _renderBrowser.ResetDpiAndZoomOnEachRequest = false;
            // Must come after the assignment of _renderBrowser, since the setter forwards to the
            // browser.
            MaxRenderedPixelsPerTab = 10000000;
            Log.InfoFormat("set MaxRenderedPixelsPerTab to {0}",
                MaxRenderedPixelsPerTab);
            HtmlPageLoadTimeOutMsec = 20000;
            Cookies = new CookieContainer();
        }

        /// <summary>
        /// Time in milliseconds that InitializePageRendering allows the mashup bridge to report
        /// ready after the page loads; ConfigureBrowser sets it to 20000.
        /// </summary>
        public int HtmlPageLoadTimeOutMsec { get; set; }
        public CookieContainer Cookies { get; private set; }
        /// <summary>
        /// Serves the mashup page and its scripts from embedded resources at URLs under ServerHost,
        /// so the tab gets them from this process. It first waits up to ten seconds for Start; the
        /// result of that wait is not checked, so registration goes ahead after the timeout as
        /// well. The callback object is registered under the same name that
        /// CheckGarvovexPrintingJsCode and GetJavaScriptObject use later.
        /// </summary>
        void IRenderBrowserDriver.InitializePageResources(IRenderBrowserResourceContext page)
        {
            _initializeEvent.Wait(10000);
            page.RegisterJavaScriptObject<JavaScriptCallBackObject>("qlikprinting");
            // With the query cleared, the registered resource URLs carry only the scheme, host,
            // port and path of ServerHost.
            var ub = new UriBuilder(ServerHost)
            {
                Query = "",
            };
            // The HTML comes from the version-specific folder chosen by resFolder, while mashup.js
            // below always comes from the same resource name.
            page.RegisterUrlResponseContent(ComposeUriPaths(ub.Uri.AbsoluteUri, "/mashup/mashup.html"),
                Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(MashupServer), string.Format("{0}.mashup.html", resFolder())));
            page.RegisterUrlResponseContent(ComposeUriPaths(ub.Uri.AbsoluteUri, "/mashup/js/mashup.js"),
                Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(MashupServer), "mashup.js"));

            // SenseVersion must be set before this call, because IsSense2_2 calls StartsWith on
            // it.
            Log.InfoFormat("driver {0}, detected Sense version is: {1}", _id, SenseVersion);
            if (IsSense2_2())
            {
                Log.InfoFormat("driver {0}, SDK version is for Sense 2.2", _id);

                // Object-renderer scripts are served only for 2.2, each under
                // /resources/assets/object-renderer/ and read from the res2_2.object_renderer
                // resource prefix.
                string[] jsList = new string[] {
                    "object-renderer-impl.js",
                    "object-renderer.js",
                    "settings-validator.js"};

                foreach (var js in jsList)
                {
                    page.RegisterUrlResponseContent(ComposeUriPaths(ub.Uri.AbsoluteUri, string.Format("/resources/assets/object-renderer/{0}", js)),
                        Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(MashupServer), string.Format("{0}.object_renderer.{1}", resFolder(), js)));
                }
            }
            else
            {
                Log.InfoFormat("driver {0}, SDK version is for Sense other than 2.2", _id);
            }
        }

        /// <summary>
        /// Plain prefix check: "2.2.5" matches and "2.1.0" does not; any string that starts with
        /// "2.2" matches.
        /// </summary>
        private bool IsSense2_2() {
            return SenseVersion.StartsWith("2.2");
        }

        /// <summary>
        /// Resource folder prefix for version-specific files: res2_2 for 2.2 and res for any other
        /// version.
        /// </summary>
        private string resFolder() {
            if (IsSense2_2()) return "res2_2";
            else return "res";
        }


        /// <summary>
        /// Prepares a tab in four steps: it waits for the callback object, forwards the login
        /// cookies, loads mashup.html with driver query parameters, and then blocks until the
        /// bridge reports ready. If HtmlPageLoadTimeOutMsec passes first, it throws
        /// MashupLoadException.
        /// </summary>
        void IRenderBrowserDriver.InitializePageRendering(IRenderBrowserRenderContext page)
        {
            // Spins with Thread.Yield until the page reports the callback object; this loop has no
            // time limit.
            while (
                  !page.EvaluateJavaScript<bool>(CheckGarvovexPrintingJsCode, false)
                  )
                Thread.Yield();

            // Each cookie is set for ServerHost's URL without its query, and all the calls run
            // concurrently.
            if (LoginCookies != null && LoginCookies.Count > 0)
            {
                var cookieTasks = new List<Task<bool>>();
                //make sure all cookies are forwarded to this tab (in QS 2.1 also cookies without host address need to).
                var ub = new UriBuilder(ServerHost.AbsoluteUri) { Query = "" };
                for (int i = 0; i < LoginCookies.Count; i++)
                {
                    Log.InfoFormat("driver {0}, adding login cookie to Cef tab request context, cookie name: {1}",
                        _id, LoginCookies[i].Name);

                    cookieTasks.Add(page.SetCookieAsync(ub.Uri.AbsoluteUri, LoginCookies[i]));
                }
                // Waits at most 1000 ms in total for all cookie tasks. It moves on after that even
                // if some have not finished, and their boolean results are not checked.
                Task.WaitAll(cookieTasks.ToArray(), 1000);
            }
            else
            {
                // Without cookies the page loads with no login cookies, and the log notes that
                // Windows authentication is relied on instead.
                Log.ErrorFormat("driver {0}, no login cookies set, falling back to Windows authentication", _id);
            }
            // Bridge handle used below to wait for the page's ready signal.
            var bridge = page.GetJavaScriptObject<JavaScriptCallBackObject>("qlikprinting");
            var uri = new UriBuilder(ServerHost);
            // ServerHost's existing query parameters are kept, and the keys below are added or
            // overwritten. guid gets a fresh value for every tab, and driverid links the page to
            // this driver's _id.
            var queryString = HttpUtility.ParseQueryString(uri.Query);
            queryString["callback"] = "qlikprinting";
            queryString["guid"] = Guid.NewGuid().ToString("N");
            queryString["wshost"] = "localhost";
            queryString["wsport"] = "2727";
            queryString["wssecure"] = "1";
            queryString["opt"] = "noanimate";
            queryString["pollinterval"] = "5";
            queryString["multiinterval"] = "5";
            queryString["firstinterval"] = "5";
            queryString["driverid"] = _id.ToString("N");
            uri.Query = queryString.ToString();
            // ComposeUriPaths keeps the query built above, so the page URL carries all these
            // parameters.
            var urlTab0 = ComposeUriPaths(uri.Uri.AbsoluteUri, "/mashup/mashup.html");
            Log.InfoFormat("driver {0}, Loading mashup page at:{1}",
                       _id, urlTab0.AbsoluteUri);
            page.Load(urlTab0);
            Log.InfoFormat("driver {0}, waiting for mashup JavaScript to evaluate",
                _id);
            // The TimeSpan is built from milliseconds, so the default of 20000 allows 20 seconds.
            var ready = bridge.WaitForReady(new TimeSpan(0, 0, 0, 0, HtmlPageLoadTimeOutMsec));
            if (!ready)
            {
                Log.ErrorFormat("driver {0}, mashup JavaScript could not be downloaded or evaluated, does the process user have access to Sense hub?",
                     _id);
                throw new MashupLoadException(
                    $"The evaluation of the startup JavaScript 'window.garvovexPrintingService = require(\"js/qlikprinting\")' for mashup.html timed out after {HtmlPageLoadTimeOutMsec} msec.\nCheck that all client related JavaScript files load without exceptions.");
            }
        }


        public Guid NavigatorId { get; set; }

        /// <summary>
        /// Base for the embedded resource URLs, the cookie target and the mashup page URL. Its
        /// query is dropped for resources and cookies but kept for the page load.
        /// </summary>
        public Uri ServerHost { get; set; }

        public Uri EngineUri { get; set; }

        public string UserDirectory { get; set; }

        public string UserId { get; set; }

        /// <summary>
        /// Forwards to the browser, so reading or writing it before ConfigureBrowser throws
        /// NullReferenceException.
        /// </summary>
        public long MaxRenderedPixelsPerTab
        {
            get
            {
                return _renderBrowser.MaxRenderedPixelsPerTab;
            }
            set
            {
                _renderBrowser.MaxRenderedPixelsPerTab = value;
            }
        }
        /// <summary>
        /// Compared by prefix in IsSense2_2; it must be non-null before InitializePageResources
        /// runs.
        /// </summary>
        public string SenseVersion { get; set; }
        /// <summary>
        /// Forwarded to each tab in InitializePageRendering; when null or empty, no cookies are
        /// forwarded.
        /// </summary>
        public CookieCollection LoginCookies { get; set; }

        /// <summary>
        /// Runs renderJSCode in a tab handed to the callback by the browser's Render call, which
        /// also receives timeoutMsec, and returns the image bytes that call produces. dpi, width
        /// and height must each be at least 1. queueTime and renderTime are copied from locals that
        /// the callback writes, because out parameters cannot be used inside a lambda. The callback
        /// works in two phases, resize and then render, each with its own frame filter, completion
        /// event and linked timeout.
        /// </summary>
        private byte[] GenericRender(string renderJSCode, int dpi, Size size, ImageType imageType, int timeoutMsec, out int queueTime, out int renderTime)
        {
            // The atomic increment of the shared counter gives each call a distinct id for
            // matching its log lines.
            var renderId = Interlocked.Increment(ref _renderId);
            // Sequence counter shared by the callback and both frame filters; each log line takes
            // the next value via Interlocked.Increment.
            int[] logSeq = { 0 };

            Log.Info($"DRIVER:{_id}, RENDERID:{renderId}, mashup rendering JavaScript code: {renderJSCode}");
            try
            {
                var qt = 0;
                var rt = 0;

                byte[] res;

                // These checks are inside the try, but an ArgumentException is not an
                // AggregateException, so the catch below rethrows it unchanged.
                if (dpi < 1) throw new ArgumentException("Invalid output dpi", nameof(dpi));
                if (size.Width < 1) throw new ArgumentException("Invalid output width", nameof(size));
                if (size.Height < 1) throw new ArgumentException("Invalid height", nameof(size));

                res = _renderBrowser.Render(
                    (page, cancellationToken) =>
                    {

                        // Elapsed times in the logs are this stopwatch minus qt, which is read
                        // right after the stopwatch starts.
                        var queueStopwatch = Stopwatch.StartNew();
                        try
                        {
                            qt = (int)queueStopwatch.ElapsedMilliseconds;
                            var bridge = page.GetJavaScriptObject<JavaScriptCallBackObject>("qlikprinting");
                            // Sends the bridge's own log output to this driver's logger.
                            bridge.Log = Log;

                            //first hide, wait for us to show xrender area
                            using (var filtered = new ManualResetEventSlim(false))
                            using (var globalAndJSCancellationTokenSource = new CancellationTokenSource(RenderJsTimeoutMsec))
                            using (var globalOrJSCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, globalAndJSCancellationTokenSource.Token))
                            {


                                // Resize-phase filter: it accepts a frame only if the frame has
                                // the page's current rendering size and shows the initialization
                                // corner pattern. It accepts at most one, because filtered stays
                                // set after the first match, and it rejects every frame once the
                                // phase timeout or the caller's token has fired. Setting filtered
                                // is what ends the wait loop below.
                                bool frameFilter(IRenderBrowserPageFrame frame)
                                {
                                    //if the JS scan-based code detects that the render is complete or we are after the maximum allowed time,
                                    //stop processing frames - this is especially important when vnc-xrender is full screen and content is still being rendered by indirect calls
                                    if (globalOrJSCancellation.IsCancellationRequested)
                                    {
                                        Log.InfoFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, resize could not be done within {3} msecs, stop waiting and keep rendering, elapsed msecs since start {4}",
                                            guidsDictionary: null, _id, renderId, Interlocked.Increment(ref logSeq[0]), RenderJsTimeoutMsec, (int)queueStopwatch.ElapsedMilliseconds - qt);
                                        return false;
                                    }
                                    // if a valid match is already detected, why consuming more cpu?
                                    if (filtered.IsSet)
                                    {
                                        return false;
                                    }

                                    // Frames at the old size are rejected, so a match can only
                                    // come from output at the new size.
                                    if (frame.Width != page.RenderingSize.Width || frame.Height != page.RenderingSize.Height)
                                    {
                                        // ignore frames with wrong size, could be a frame generated prior to ShowJsCode script has been executed
                                        return false;
                                    }
                                    var initFrame = IsInitializationFrame(frame);
                                    if (initFrame)
                                    {
                                        Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, RESIZE: VALID FRAME CONDITION",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]));
                                        filtered.Set();
                                        return true;
                                    }
                                    else
                                    {
                                        Log.DebugFormat(
                                            "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, INVALID FRAME CONDITION, RESIZE CHECK,  isInitFrame:{3}",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]), initFrame);
                                        return false;
                                    }
                                }

                                // The filter is registered before the scripts below run, and the
                                // finally removes it even when a step throws.
                                page.BeginFrameElaboration(frameFilter);
                                try
                                {
                                    Log.InfoFormat(
                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup running ClearJsCode, elapsed msecs since start {3}",
                                        _id, renderId, Interlocked.Increment(ref logSeq[0]), (int)queueStopwatch.ElapsedMilliseconds - qt);
                                    // Clear runs first, then begin-resize, and both can be
                                    // cancelled by the phase token.
                                    page.ExecuteJavaScript(ClearJsCode, globalOrJSCancellation.Token);

                                    Log.InfoFormat(
                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup running BeginResizeJsCode, elapsed msecs since start {3}",
                                        _id, renderId, Interlocked.Increment(ref logSeq[0]), (int)queueStopwatch.ElapsedMilliseconds - qt);
                                    page.ExecuteJavaScript(BeginResizeJsCode, globalOrJSCancellation.Token);
                                    bool endedResize = false;
                                    try
                                    {
                                        // Pairs with WaitForEndResize in the finally, so the
                                        // bridge's end-of-resize wait runs even if applying the
                                        // output settings throws.
                                        bridge.BeginResize();
                                        try
                                        {
                                            // Applies the requested dpi and pixel size to the tab;
                                            // the filter above compares frame sizes against
                                            // page.RenderingSize.
                                            page.SetDesideredOutputSettings(dpi, size);
                                        }
                                        finally
                                        {
                                            endedResize = bridge.WaitForEndResize();
                                        }
                                        Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, WAITING FOR NEW FRAME AFTER RESIZE",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]));
                                        // Sends show and then hide every 100 ms until the filter
                                        // sets filtered. It throws OperationCanceledException once
                                        // the timeout or the caller's token fires; with a 5000 ms
                                        // budget that is about 50 rounds at most, plus script
                                        // time.
                                        do
                                        {
                                            if (globalOrJSCancellation.IsCancellationRequested)
                                            {
                                                Log.InfoFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2},resize could not be done within {3} msecs or a global cancellation",
                                                    _id, renderId, Interlocked.Increment(ref logSeq[0]), RenderJsTimeoutMsec);
                                                globalOrJSCancellation.Token.ThrowIfCancellationRequested();
                                            }
                                            page.ExecuteJavaScript(ShowJsCode, globalOrJSCancellation.Token);
                                            page.ExecuteJavaScript(HideJsCode, globalOrJSCancellation.Token);
                                        }
                                        while (!filtered.Wait(100));
                                    }
                                    finally
                                    {
                                        // Runs whether the wait loop finishes or throws.
                                        page.ExecuteJavaScript(EndResizeJsCode, globalOrJSCancellation.Token);
                                    }
                                }
                                finally
                                {
                                    page.EndFrameElaboration();
                                }
                            }


                            // The render phase starts a fresh RenderJsTimeoutMsec timeout and a
                            // new completion event; the state below is shared by its frame filter
                            // and verifyFrame.
                            using (var filtered = new ManualResetEventSlim(false))
                            using (var globalAndJSCancellationTokenSource = new CancellationTokenSource(RenderJsTimeoutMsec))
                            using (var globalOrJSCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, globalAndJSCancellationTokenSource.Token))
                            {
                                var globalOrJsCancellationToken = globalOrJSCancellation.Token;
                                // Switches the filter between two modes: true waits for an
                                // initialization frame after the render script, and false samples
                                // a rendered frame.
                                bool waitForInvalidFrame = false;

                                // A private copy of the last sample, compared with the next one.
                                // It is disposed when replaced, when the final frame is taken, and
                                // in the finally.
                                Bitmap latestBmp = null;
                                // equalityCounter is the length of the current run of equal
                                // samples, counting the newest one; snapshotCounter counts all
                                // accepted samples.
                                int equalityCounter = 0;
                                int snapshotCounter = 0;
                                int framecount = 0;//DEBUG only
                                int lastValidFrameCount = -1; //DEBUG only


                                // Render-phase filter: it rejects every frame while any page
                                // resource is still loading, after cancellation, or once filtered
                                // is set, so it accepts at most one frame per Reset. In wait mode
                                // it accepts an initialization frame; in sample mode it accepts
                                // any other frame, updates the counters and keeps a copy. Each
                                // accepted frame clears the page's frame list.
                                bool frameFilter(IRenderBrowserPageFrame frame)
                                {
                                    framecount++;
                                    if (page.LoadingResourceCount() > 0) return false;
                                    //if the JS scan-based code detects that the render is complete or we are after the maximum allowed time,
                                    //stop processing frames - this is especially important when vnc-xrender is full screen and content is still being rendered by indirect calls
                                    if (globalOrJsCancellationToken.IsCancellationRequested)
                                    {
                                        Log.InfoFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, external resources could not be loaded within {3} msecs, stop waiting and keep rendering, elapsed msecs since start {4}",
                                            guidsDictionary: null, _id, renderId, Interlocked.Increment(ref logSeq[0]), RenderJsTimeoutMsec, (int)queueStopwatch.ElapsedMilliseconds - qt);
                                        return false;
                                    }
                                    bool validFrame = false;
                                    bool initFrame = false;
                                    // if a valid match is already detected, why consuming more cpu?
                                    if (filtered.IsSet)
                                    {
                                        Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, FILTERED IS SET, SKIPPING SNAPSHOT",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]));
                                        return false;
                                    }
                                    initFrame = IsInitializationFrame(frame);
                                    if (waitForInvalidFrame && initFrame)
                                    {
                                            Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, HIDE: VALID FRAME CONDITION",
                                                _id, renderId, Interlocked.Increment(ref logSeq[0]));
                                        page.ClearFrames(); // remove previous hide frame
                                        filtered.Set(); // set the ocr verify filtered to static frames only
                                        validFrame = true;
                                        return true;
                                    }
                                    else if (!waitForInvalidFrame && !initFrame)
                                    {
                                        Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, FRAME:{3}, SHOW: VALID FRAME CONDITION",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]), framecount);
                                            // Every accepted sample counts toward
                                            // SnapshotMaxCount, whether it is equal or not.
                                            snapshotCounter++;
                                            // The first sample counts as equal because latestBmp
                                            // is null, so samples A, A, B, B, B set
                                            // equalityCounter to 1, 2, 1, 2, 3.
                                            var bmp = frame.GetBitmap();
                                        //compute consecutive invariant screen snapshot counters
                                        if (latestBmp == null || ImageHelper.AreBitmapsEqual(latestBmp, bmp))
                                        {
                                            Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, FRAME:{3} EQUAL TO FRAME {4}",
                                                _id, renderId, Interlocked.Increment(ref logSeq[0]),
                                                framecount, lastValidFrameCount);
                                            equalityCounter++;
                                            lastValidFrameCount = framecount; //DEBUG ONLY
                                        }
                                        else
                                        {
                                            // A sample that differs starts a new run of length 1,
                                            // since it counts itself.
                                            equalityCounter = 1;
                                            lastValidFrameCount = -1; //DEBUG ONLY
                                        }
                                        validFrame = true;
                                        if (latestBmp != null)
                                        {
                                            latestBmp.Dispose();
                                        }
                                        {
                                                // Draws the sample into a bitmap that this filter
                                                // owns, so latestBmp is still usable after the
                                                // page's frame list is cleared below.
                                                var current = new Bitmap(bmp.Width, bmp.Height);
                                                using (var graphics = Graphics.FromImage(current))
                                                {
                                                    var rect = new Rectangle(0, 0, current.Width, current.Height);
                                                    graphics.DrawImage(bmp, rect, rect, GraphicsUnit.Pixel);
                                                }
                                                latestBmp = current;
                                        }

                                        //frames are not needed any more, remove and wait for further renderings at first list iteration (except this last one which has changed and its under evaluation)
                                        page.ClearFrames();
                                        filtered.Set();
                                        return true;

                                    }
                                    else 
                                    {
                                        Log.DebugFormat(
                                            "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, INVALID FRAME CONDITION, RENDER CHECK, waitForInvalidFrame:{3}, isInitFrame:{4}",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]), waitForInvalidFrame, initFrame);

                                        return false;
                                    }
                                }
                                // Registered before BeginRender and the render script, and removed
                                // in the finally below.
                                page.BeginFrameElaboration(frameFilter);


                                try
                                {

                                    filtered.Reset();
                                    // Starts in wait mode: after the render script, the filter
                                    // waits for an initialization frame before sampling begins.
                                    waitForInvalidFrame = true;

                                    // BeginRender and EndRender bracket the script; EndRender runs
                                    // in the finally with the phase token even if the script
                                    // throws.
                                    bridge.BeginRender();
                                    try
                                    {
                                        Log.InfoFormat(
                                            "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup running ExecuteJavaScript, elapsed msecs since start {3}",
                                            _id, renderId, Interlocked.Increment(ref logSeq[0]), (int)queueStopwatch.ElapsedMilliseconds - qt);

                                        page.ExecuteJavaScript(renderJSCode, globalOrJsCancellationToken);

                                    }
                                    finally
                                    {
                                        bridge.EndRender(globalOrJsCancellationToken);
                                    }

                                    Log.DebugFormat("DRIVER:{0}, RENDERID:{1}, SEQ:{2}, WAITING FOR HIDE FRAME AFTER RENDER",
                                        _id, renderId, Interlocked.Increment(ref logSeq[0]));
                                    // Blocks until the filter accepts an initialization frame, and
                                    // throws OperationCanceledException on timeout or caller
                                    // cancellation.
                                    filtered.Wait(globalOrJsCancellationToken);

                                    int fId = 0;
                                    byte[] bytes = null;
                                    // Declared as null first so that the lambda can call itself.
                                    Func<int, byte[]> verifyFrame = null;
                                    // Each call resets filtered, switches to sample mode, and
                                    // sends hide and then show every 100 ms until the filter
                                    // accepts a non-initialization frame. If the equality run has
                                    // reached SnapshotEqualityThreshold, or the sample count has
                                    // reached SnapshotMaxCount, it takes the frame; otherwise it
                                    // calls itself again. With threshold 3 and maximum 10, samples
                                    // A, B, B, B give runs 1, 1, 2, 3, so the fourth call takes
                                    // the frame.
                                    verifyFrame =
                                        pfId =>
                                        {
                                            filtered.Reset();
                                            waitForInvalidFrame = false;
                                            do
                                            {

                                                if (globalOrJsCancellationToken.IsCancellationRequested)
                                                {
                                                    Log.InfoFormat(
                                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, image generation timed out in JavaScript after {3} msec or a global cancellation",
                                                        _id, renderId, Interlocked.Increment(ref logSeq[0]), RenderJsTimeoutMsec);
                                                    globalOrJsCancellationToken.ThrowIfCancellationRequested();
                                                }
                                                page.ExecuteJavaScript(HideJsCode, globalOrJsCancellationToken);
                                                page.ExecuteJavaScript(ShowJsCode, globalOrJsCancellationToken);
                                            }
                                            while (!filtered.Wait(100));
                                            // Waits until a frame is available before TakeFrame
                                            // reads it.
                                            page.WaitForAvailableFrame(globalOrJsCancellationToken);
                                            byte[] byt;
                                            Log.DebugFormat(
                                                "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, VERIFY FRAME PASSED, SNAPSHOT TAKEN",
                                                _id, renderId, Interlocked.Increment(ref logSeq[0]));

                                            // The log states which limit ended sampling; when both
                                            // hold, the max-count message is the one written.
                                            if (equalityCounter >= SnapshotEqualityThreshold || snapshotCounter >= SnapshotMaxCount)
                                            {
                                                byt = page.TakeFrame(imageType, ref fId, globalOrJsCancellationToken);
                                                if (snapshotCounter>=SnapshotMaxCount)
                                                {
                                                    Log.InfoFormat(
                                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, maximum number of image comparison reached: {3}",
                                                        _id, renderId, Interlocked.Increment(ref logSeq[0]), SnapshotMaxCount);
                                                }
                                                else
                                                {
                                                    Log.InfoFormat(
                                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, {3} images in a row equal after {4} attempts",
                                                        guidsDictionary: null, _id, renderId, Interlocked.Increment(ref logSeq[0]), equalityCounter, snapshotCounter);
                                                }
                                                // Disposed here as well as in the finally; setting
                                                // it to null keeps the finally from disposing it a
                                                // second time.
                                                if (latestBmp != null)
                                                {
                                                    latestBmp.Dispose();
                                                    latestBmp = null;
                                                }
                                                return byt;
                                            }
                                            else return verifyFrame(fId);
                                        };
                                    fId = 0;
                                    bytes = null;
                                    Log.InfoFormat(
                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup running verifyFrame, elapsed msecs since start {3}",
                                        _id, renderId, Interlocked.Increment(ref logSeq[0]), (int)queueStopwatch.ElapsedMilliseconds - qt);

                                    bytes = verifyFrame(fId);
                                    // Render time runs from qt to the end of sampling, so it
                                    // covers both phases.
                                    rt = (int)queueStopwatch.ElapsedMilliseconds - qt;
                                    Log.InfoFormat(
                                        "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, rendering completed with success in {3} msec. size (px): {4} x {5}, zoom: {6}, dpi: {7}",
                                        guidsDictionary: null, _id, renderId, Interlocked.Increment(ref logSeq[0]), rt,
                                        page.RenderingSize.Width, page.RenderingSize.Height, page.Zoom, page.Dpi);
                                    return bytes;
                                }


                                finally
                                {
                                    // Releases the last sample and unregisters the filter on every
                                    // exit path, including cancellation.
                                    if (latestBmp != null)
                                    {
                                        latestBmp.Dispose();
                                        latestBmp = null;
                                    }
                                    page.EndFrameElaboration();
                                }
                            }
                        }

                        catch (JavaScriptException x)
                        {
                            // If the exception asks for a tab reload, the tab is recycled and the
                            // inner exception is thrown. Otherwise the inner exception is wrapped
                            // in an OperationCanceledException tied to the caller's token. The
                            // sibling catch clauses do not see exceptions thrown from here, so
                            // that second path does not recycle the tab.
                            Log.ErrorFormat(
                                "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup JavaScriptException, ReloadBrowserTab is {3}, error is {4}, elapsed msecs since start {5}",
                                _id, renderId, Interlocked.Increment(ref logSeq[0]), x.ReloadBrowserTab, x.Message, (int)queueStopwatch.ElapsedMilliseconds - qt);
                            if (x.ReloadBrowserTab)
                            {
                                // the IRenderBrowserRenderContext object page is disposed by JaldaRex Render method in QRS
                                page.ThrashAndRecycle();
                                throw x.InnerException;
                            }
                            throw new OperationCanceledException($"Cancelling the rendering after a JavaScript exception",
                                x.InnerException, cancellationToken);
                        }
                        catch (OperationCanceledException x)
                        {
                            // Cancellations, whether from a phase timeout or the caller's token,
                            // recycle the tab and are rethrown unchanged.
                            Log.ErrorFormat(
                                "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup was canceled while rendering: {3}, error: {4}, launching page.ThrashAndRecycle(), elapsed msecs since start {5}",
                                _id, renderId, Interlocked.Increment(ref logSeq[0]), renderJSCode, x.Message, (int)queueStopwatch.ElapsedMilliseconds - qt);
                            // the IRenderBrowserRenderContext object page is disposed by JaldaRex Render method in QRS
                            page.ThrashAndRecycle();
                            throw;
                        }
                        catch (Exception x)
                        {
                            // Any other failure also recycles the tab and is rethrown unchanged.
                            Log.ErrorFormat(
                                "DRIVER:{0}, RENDERID:{1}, SEQ:{2}, mashup generic exception while rendering: {3}, error: {4}, launching page.ThrashAndRecycle(), elapsed msecs since start {5}",
                                _id, renderId, Interlocked.Increment(ref logSeq[0]), renderJSCode, x.Message, (int)queueStopwatch.ElapsedMilliseconds - qt);
                            // the IRenderBrowserRenderContext object page is disposed by JaldaRex Render method in QRS
                            page.ThrashAndRecycle();
                            throw;
                        }
                    },
                    timeoutMsec);

                //assign async output params here, since async we cannot pass(use) out params 
                queueTime = qt;
                renderTime = rt;

                return res;
            }
            catch (Exception x)
            {
                // When Render reports a failure as an AggregateException, the first inner
                // exception is rethrown with its original stack trace, so callers see, for
                // example, the OperationCanceledException itself. An AggregateException with no
                // inner exceptions, and any other exception, is rethrown as it is.
                if (x is AggregateException && (x as AggregateException).InnerExceptions.Any()) ExceptionDispatchInfo.Capture((x as AggregateException).InnerExceptions[0]).Throw();
                throw;
            }
        }

        /// <summary>
        /// JSON-serializing each argument turns it into a quoted, escaped JavaScript string
        /// literal: an appId of ab"c becomes "ab\"c" inside the call, and null becomes null.
        /// </summary>
        public byte[] Render(string appId, string identity, string typeId, string objId, Size size, int dpi, ImageType imageType, int timeout, out int queueTime, out int renderTime)
        {
            string renderCode = string.Format(RenderJsCode, JsonConvert.SerializeObject(appId), JsonConvert.SerializeObject(identity), JsonConvert.SerializeObject(typeId), JsonConvert.SerializeObject(objId));
            return GenericRender(renderCode, dpi, size, imageType, timeout, out queueTime, out renderTime);
        }
        /// <summary>
        /// Works like Render, but the whole snapshot payload is passed as a single JSON string
        /// literal, and width and height are packed into a Size that GenericRender validates.
        /// </summary>
        public byte[] RenderOfflineSnapshot(string snapshotData, int dpi, int width, int height, ImageType imageType, int timeout, out int queueTime, out int renderTime)
        {
            string renderCode = string.Format(RenderOfflineJsCode, JsonConvert.SerializeObject(snapshotData));
            return GenericRender(renderCode, dpi, new Size(width, height), imageType, timeout, out queueTime, out renderTime);
        }

        /// <summary>
        /// True only when the top-left, top-right, bottom-left and bottom-right pixels are exactly
        /// black, red, green and blue; any other colour, including a partly transparent one, fails.
        /// The resize phase and the render wait mode accept such frames, and sampling mode rejects
        /// them.
        /// </summary>
        bool IsInitializationFrame(IRenderBrowserPageFrame frame)
        {
            //initialization frame is the new frame with a vnc background which is transparent, it appears before html content is available

            if (frame[0, 0].ToArgb() != BlkColor) return false;
            if (frame[(frame.Width - 1), 0].ToArgb() != RedColor) return false;
            if (frame[0, (frame.Height - 1)].ToArgb() != GrnColor) return false;
            if (frame[(frame.Width - 1), (frame.Height - 1)].ToArgb() != BlueColor) return false;

            //note: previous check in WaterMarker will not work for this new invalidframe, since colors will be instead transparent
            return true;
        }

        //Starts the rendering process - signal at the end of initialization
        public void Start()
        {
            // Releases InitializePageResources, which otherwise waits ten seconds before
            // continuing.
            _initializeEvent.Set();
        }

    }
}
