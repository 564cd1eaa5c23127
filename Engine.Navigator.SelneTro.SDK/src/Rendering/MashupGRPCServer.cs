/*
 * Renders snapshot images by sending requests to an external web renderer over a bidirectional
 * gRPC stream and matching each reply to its caller by request ID. Render wraps its request in
 * KeepGrpcAlive, which opens the stream on first use through StartGrpcIfNotRunning and
 * RestartGrpc, and reopens it after failures. RestartGrpc signs in, starts the renderer process
 * unless settings skip it, creates a worker pool carrying the authentication cookies, then opens
 * the stream and starts the reply reader. SendRequest parks each caller on a TaskCompletionSource
 * kept in _map under its request ID. The reader completes that waiter; CloseGrpc cancels it, and a
 * fault of the current stream fails it.
 */
using Engine.Navigator.SelneTro.Common;
using Grpc.Core;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using ReportingWebRenderer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    internal class MashupGrpcServer : AbstractMashup
    {
        private readonly NPLog _log = NPLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Makes a second Dispose call do nothing.
        /// </summary>
        private bool _disposed;


        public const string NavigatoridQsKey = "navid";

        /// <summary>
        /// Only stores its collaborators and settings. Nothing connects until the first Render
        /// call. The authenticator is given the keep-alive ping interval from the settings.
        /// </summary>
        public MashupGrpcServer(SelneTroConnectionString connectionString, DriverManager driverManager, Uri engineUri, WebRendererSettings webRendererSettings, Channel grpcChannel) : base(connectionString)
        {
            _snapshotEqualityThreshold = webRendererSettings.SnapshotEqualityThreshold;
            _snapshotMaxCount = webRendererSettings.SnapshotMaxCount;
            _webRendererSettings = webRendererSettings;
            _grpcChannel = grpcChannel;
            _driverManager = driverManager;
            _engineUri = engineUri;
            _selneTroAuthenticator = new SelneTroAuthenticator(connectionString, webRendererSettings.SenseKeepAlivePingIntervalMsec);
        }

        private static Uri ComposeUriPaths(string baseUrl, string path)
        {
            if (string.IsNullOrEmpty(baseUrl))
                return new Uri(path);
            if (string.IsNullOrEmpty(path))
                return new Uri(baseUrl);

            UriBuilder builder = new UriBuilder(baseUrl);
            builder.Path = string.Format("{0}/{1}", builder.Path.TrimEnd('/'), path.TrimStart('/'));
            return builder.Uri;
        }
        /// <summary>
        /// Guards stream creation, replacement and the fault check in the reader's continuation.
        /// Monitor locks are reentrant, so StartGrpcIfNotRunning can call RestartGrpc while already
        /// holding it.
        /// </summary>
        private readonly object _lock = new object();

        private const string RenderJsCode = "garvovexPrintingService.render({0}, {1}, {2}, {3})";
        private const int BrowserRestartRetryPerRequest = 1;
        private readonly DriverManager _driverManager;
        private readonly Uri _engineUri;
        private readonly Channel _grpcChannel;
        private readonly SelneTroAuthenticator _selneTroAuthenticator;
        private bool _grpcStarted;

        private int _snapshotEqualityThreshold;
        private int _snapshotMaxCount;
        private readonly WebRendererSettings _webRendererSettings;
        private AsyncDuplexStreamingCall<SnapshotRequest, SnapshotReply> _stream;
        /// <summary>
        /// Set by RestartGrpc from the CreateWorkerPool reply and put into every request, so
        /// requests target the pool created for the current stream.
        /// </summary>
        private string _workerPoolId;


        /// <summary>
        /// The request built here carries fixed timeouts of 200 ms, and 1500 ms for JavaScript.
        /// </summary>
        public override byte[] Render(string appId, string identity, string typeId, string objId, int width, int height,
            int dpi, ImageType imageType, int timeout, out int queueTime, out int renderTime)
        {
            // queueTime is reported as 0 because nothing in the lambda assigns dummyQueueTime.
            // renderTime comes from the SendRequest call of the attempt that succeeded.
            var dummyQueueTime = 0;
            var dummyRenderTime=0;
            var rendered = KeepGrpcAlive(() =>
            {
                // A new ID is made for each attempt, so a retry after a restart cannot match a
                // leftover map entry from the earlier attempt.
                string IdReq = Guid.NewGuid().ToString();

                SenseOnlineParam pp = new SenseOnlineParam()
                {
                    AppId = appId,
                    Identity = identity,
                    TypeId = typeId,
                    ObjectId = objId,
                };

                StrategyParam ss = new StrategyParam()
                {
                    SenseOnlineData = pp
                };

                var request = new SnapshotRequest()
                {
                    WorkerPoolGuid = _workerPoolId,
                    RequestId = IdReq,
                    Width = width,
                    Height = height,
                    Dpi = dpi,
                    TimeoutMsec = 200,
                    TimeoutJsMsec = 1500,
                    StrategyParam = ss,
                };

                var result = SendRequest(request, out dummyRenderTime);

                Console.WriteLine("Rendering completed with success in {0} msec", dummyRenderTime);
                return result;
            });
            queueTime = dummyQueueTime;
            renderTime = dummyRenderTime;
            return rendered;
        }

        /// <summary>
        /// Copies a System.Net cookie into the renderer's cookie message. Its times are split into
        /// UTC fields, and DayOfWeek is stored as its enum number, with Sunday as 0. Both Creation
        /// and LastAccess are filled from the cookie's TimeStamp.
        /// </summary>
        private ReportingWebRenderer.Cookie ConvertCookie(System.Net.Cookie cookie, DateTime epocUtcDateTime)

        {
            var result = new ReportingWebRenderer.Cookie();
            var time = cookie.TimeStamp.ToUniversalTime();
            result.Creation = new Timestamp
            {
                Year = time.Year,
                Month = time.Month,
                DayOfWeek = (int) time.DayOfWeek,
                DayOfMonth = time.Day,
                Hour = time.Hour,
                Minute = time.Minute,
                Second = time.Second,
                Millisecond = time.Millisecond
            };
            result.Domain = cookie.Domain;
            var expires = cookie.Expires.ToUniversalTime();
            result.Expires = new Timestamp
            {
                Year = expires.Year,
                Month = expires.Month,
                DayOfWeek = (int) expires.DayOfWeek,
                DayOfMonth = expires.Day,
                Hour = expires.Hour,
                Minute = expires.Minute,
                Second = expires.Second,
                Millisecond = expires.Millisecond
            };
            result.ThereIsExpires = cookie.Expired;
            result.Httponly = cookie.HttpOnly;
            result.LastAccess = new Timestamp
            {
                Year = time.Year,
                Month = time.Month,
                DayOfWeek = (int) time.DayOfWeek,
                DayOfMonth = time.Day,
                Hour = time.Hour,
                Minute = time.Minute,
                Second = time.Second,
                Millisecond = time.Millisecond
            };
            result.Name = cookie.Name;
            result.Path = cookie.Path;
            result.Secure = cookie.Secure;
            result.Value = cookie.Value;
            return result;
        }

        /// <summary>
        /// Maps a request ID to the waiter of the caller blocked in SendRequest. Entries are
        /// removed by the reader on reply, or by SendRequest when its wait fails.
        /// </summary>
        private readonly Dictionary<string, TaskCompletionSource<byte[]>> _map =
            new Dictionary<string, TaskCompletionSource<byte[]>>();

        /// <summary>
        /// Serialises writes, because a gRPC request stream allows only one write in progress at a
        /// time.
        /// </summary>
        private readonly object _lockRequest = new object();
        /// <summary>
        /// Blocks the calling thread until the reply arrives. renderTime is the elapsed time in
        /// milliseconds from just before the write until the reply is read.
        /// </summary>
        public byte[] SendRequest(SnapshotRequest request, out int renderTime)

        {
            try
            {
                _log.Debug("*** SendRequest-->" + request.RequestId);

                var stopwatch = Stopwatch.StartNew();

                var tsc = new TaskCompletionSource<byte[]>();
                // The waiter is registered before the write, so a reply arriving at once finds it.
                _map[request.RequestId] = tsc;
                try
                {
                    lock (_lockRequest)
                    {
                        // Wait wraps failures in an AggregateException. The inner exception is
                        // rethrown below so that an RpcException reaches KeepGrpcAlive's restart
                        // path.
                        _stream.RequestStream.WriteAsync(request).Wait();
                    }
                }
                catch (AggregateException e)
                {
                    _log.Error(e.InnerException.Message);
                    throw e.InnerException;
                }

                // Caps the wait at 1,000,000 ms, about 16.7 minutes.
                var source = new CancellationTokenSource(1000000);
                try
                {
                    // If the token fires, Wait throws OperationCanceledException directly. If the
                    // waiter is faulted or cancelled, it throws AggregateException.
                    tsc.Task.Wait(source.Token);
                }
                catch (OperationCanceledException ee)
                {
                    _log.Error("OperationCanceledException-- " + ee);
                    throw ee;
                }
                catch (AggregateException e)
                {
                    // Removing the entry makes the reader drop any reply that arrives later for
                    // this ID.
                    _map.Remove(request.RequestId);

                    if (source.Token.IsCancellationRequested)
                        throw new TimeoutException();
                    if (tsc.Task.IsFaulted)
                        throw e.InnerException;
                }

                var content = tsc.Task.Result;

                renderTime = (int) stopwatch.ElapsedMilliseconds;
                return content;
            }
            catch (RpcException e)
            {
                _log.Error("RPC failed...", e);
                throw;
            }
        }

        /// <summary>
        /// Runs the reply reader on the thread pool for the stream that is current at the time of
        /// the call.
        /// </summary>
        private void StartProcessingResponses()
        {
            _log.Debug("StartProcessingResponses... ");

            // The loop keeps reading the stream it was started for, even after a restart replaces
            // _stream.
            var stream = _stream;
            var task = Task.Run(async () =>
            {
                while (await stream.ResponseStream.MoveNext())
                {
                    var response = stream.ResponseStream.Current;

                    // A reply whose ID has no waiter, for example one already removed after a
                    // failed wait, is skipped.
                    if (!_map.TryGetValue(response.RequestId, out var tsc))
                        continue;

                    var content = response.Content.ToByteArray();

                    tsc.SetResult(content);
                    _map.Remove(response.RequestId);
                }
            }, _tokenResponsesSource.Token);

            // A fault of the stream that is still current fails the requests waiting on it, so
            // their callers restart the stream and retry.
            task.ContinueWith(t =>
            {
                lock (_lock)
                {
                    if (stream == _stream)
                        foreach (var pending in new List<TaskCompletionSource<byte[]>>(_map.Values))
                            pending.TrySetException(t.Exception.InnerException);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Gives up to BrowserRestartRetryPerRequest + 1 attempts, which is two. An RPC failure
        /// rebuilds the channel and retries. A mashup load failure refreshes the authentication
        /// cookies, rebuilds the channel on a fresh sign-in and retries. Any other error stops at
        /// once. Every final failure is wrapped in CefSharpException.
        /// </summary>
        private T KeepGrpcAlive<T>(Func<T> code)
        {
            var retval = default(T);

            Exception ex = null;
            for (int i = BrowserRestartRetryPerRequest; i >= 0; i--)
            {
                ex = null;
                try
                {
                    StartGrpcIfNotRunning();

                    retval = code();
                    return retval;
                }
                catch (RpcException e)
                {
                    ex = e;

                    // The channel is rebuilt even after the last attempt fails; the loop then ends
                    // and the error is wrapped below.
                    RestartGrpc();

                    continue;
                }
                catch (MashupLoadException e)
                {
                    ex = e;
                    CookieCollection cookieCollection;
                    // If the cookies cannot be fetched, the authenticator's error replaces the
                    // load error as the reported cause, and no further attempt is made.
                    if (!_selneTroAuthenticator.TryGetAuthenticationCookiesAndConsumeGarvovexTicket(out cookieCollection, out Exception exParam))
                    {
                        ex = exParam;
                        break;
                    }

                    // The renderer takes cookies only with a new worker pool, so the stream is
                    // rebuilt for the retry.
                    RestartGrpc();
                    continue;
                }
                catch (Exception e)
                {
                    ex = e;
                    break;
                }
            }


            if (ex != null)
                throw new CefSharpException(string.Format("Remote code could not be executed, error: {0}.\n", ex.Message));
            return retval;
        }

        private void StartGrpcIfNotRunning()
        {
            lock (_lock)
            {
                // The flag is set once RestartGrpc has opened the stream and cleared when the
                // stream is closed, so a start that failed is tried again on the next call.
                if (_grpcStarted) return;

                RestartGrpc();
            }
        }

        /// <summary>
        /// The order matters. Signing in comes first so the cookies read below are current. Closing
        /// the old stream cancels its waiters before the new pool and stream exist.
        /// </summary>
        private void RestartGrpc()
        {
            lock (_lock)
            {
                _selneTroAuthenticator.AuthenticateAndStartPinging();

                CloseGrpc();

                var client = new ScreenShooter.ScreenShooterClient(_grpcChannel);
                if (!_webRendererSettings.SkipProcessStart)
                {
                    // Returns at once with true if a live process was already started or the path
                    // is "remote".
                    var res = _driverManager.StartRenderProcess(_webRendererSettings.ExePath, _webRendererSettings.ExeArgs);
                    _log.Info("WebRenderer started... " + res);
                }
                else
                {
                    _log.Info("Skipping WebRenderer process start");
                }

                var cookieCollection = _selneTroAuthenticator.GetCookieCollection();
                var cookieCollectionString = Newtonsoft.Json.JsonConvert.SerializeObject(cookieCollection);

                // The mashup URL is the server host plus fixed query options. An empty WsHost
                // falls back to localhost.
                UriBuilder builder = new UriBuilder(_selneTroAuthenticator.GetServerHost());
                var queryDictionary = HttpUtility.ParseQueryString(builder.Query);
                queryDictionary["callback"] = "qlikprinting";
                if (_webRendererSettings.WsHost == "")
                {
                    queryDictionary["wshost"] = "localhost";
                }
                else
                {
                    queryDictionary["wshost"] = _webRendererSettings.WsHost;
                }
                queryDictionary["wsport"] = "2727";
                queryDictionary["opt"] = "noanimate";
                queryDictionary["pollinterval"] = "5";
                queryDictionary["multiinterval"] = "5";
                queryDictionary["firstinterval"] = "5";
                // The collection returned by ParseQueryString URL-encodes its pairs when converted
                // to a string.
                builder.Query = queryDictionary.ToString();

                // ComposeUriPaths appends the mashup page to the host's path and keeps the query
                // built above.
                Uri entryRenpointRelativeUri = ComposeUriPaths(builder.Uri.AbsoluteUri, "/resources/mashup.html");

                // Asks for a pool of 3 to 5 workers with up to 1000 pending requests and a 200
                // sliding timeout.
                var workerPool = new CreateWorkerPoolRequest()
                {
                    Url = entryRenpointRelativeUri.AbsoluteUri,
                    SlidingTimeoutSec = 200,
                    Strategy = WorkerPoolStrategy.SenseOnlineStrategy,
                    MinWorkerNumber = 3,
                    MaxWorkerNumber = 5,
                    MaxPendingRequest = 1000
                };

                var epocTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // Every cookie from the fresh sign-in goes to the pool, so its pages load already
                // signed in.
                foreach (System.Net.Cookie cookie in cookieCollection)
                {
                    workerPool.Cookies.Add(ConvertCookie(cookie, epocTime));
                }
                var stringResult = client.CreateWorkerPool(workerPool);

                _workerPoolId = stringResult.WorkerPoolGuid;

                // The reader must start after _stream is assigned, because
                // StartProcessingResponses captures the current _stream.
                _stream = client.SnapshotChat();

                _log.Info("connected to stream");

                StartProcessingResponses();

                // Set last, so an exception anywhere above leaves the flag false and the next call
                // tries the whole start again.
                _grpcStarted = true;
            }
        }

        /// <summary>
        /// Cancelled and disposed by Dispose; after that it is null.
        /// </summary>
        private CancellationTokenSource _tokenResponsesSource = new CancellationTokenSource();

        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Does nothing when no stream is open. It is called under _lock from RestartGrpc, and
        /// directly from Dispose.
        /// </summary>
        private void CloseGrpc()
        {
            if (_stream != null)
            {
                _stream.RequestStream.CompleteAsync();
                (_stream.ResponseStream as IDisposable)?.Dispose();
                _stream.Dispose();
                // Clearing _stream makes the reader's continuation treat a later fault of this
                // stream as stale.
                _stream = null;
                _grpcStarted = false;

                // Requests still waiting for a reply on the closed stream can no longer get one.
                foreach (var pending in new List<TaskCompletionSource<byte[]>>(_map.Values))
                    pending.TrySetCanceled();
            }
        }

        /// <summary>
        /// Standard dispose pattern. On the finalizer path only the flag is set, since the managed
        /// objects may already have been finalized.
        /// </summary>
        private void Dispose(bool iAmBeingCalledFromDisposeAndNotFinalize)
        {
            if (!_disposed)
            {
                if (iAmBeingCalledFromDisposeAndNotFinalize)
                {
                    CloseGrpc();

                    if (_tokenResponsesSource != null)
                    {
                        _tokenResponsesSource.Cancel();
                        _tokenResponsesSource.Dispose();
                        _tokenResponsesSource = null;
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~MashupGrpcServer()
        {
            Dispose(false);
        }
    }
}
