/*
 * Keeps a target number of content resolvers running for one connection string, and feeds them
 * requests from a RabbitMQ subscription through a shared request buffer. SetDesideredResolvers
 * compares the target with the live count and starts opening tasks or retires resolvers. Opening
 * tasks end in HandleResolverOpeningResult, and removals end in CloseResolver. All four resolver
 * lists are changed only under one lock, and a nested class records each resolver's allocation
 * state for status reporting. Close cancels the subscription, retires every resolver and returns a
 * task that waits for the outstanding work before closing the buffer.
 */
using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    /// <summary>
    /// A resolver moves from _connectingResolvers to _connectedResolvers, then to
    /// _disconnectingResolvers. A cancelled opening goes to _cancellingResolvers instead until its
    /// continuation runs.
    /// </summary>
    public class ConnectionResolvers : IConnectionResolvers
    {
        #region Fields

        private static readonly NPLog Log = NPLogManager.GetLogger(typeof (ConnectionResolvers));

        private readonly IEngineResponseDispatcher _responseDispatcher;
        private readonly IContentResolutionRabbitTopology _contentResolutionRabbitTopology;
        private readonly IResolverWorkingTokenManager _resolverWorkingTokenManager;
        private readonly IContentResolverFactory _contentResolverFactory;
        private readonly IRequestBuffer _requestBuffer;
        /// <summary>
        /// Per-resolver status records, guarded by their own lock. That lock is taken inside
        /// _connectionResolversLock and never the other way round, because the status methods call
        /// nothing that takes the outer lock.
        /// </summary>
        private readonly ConnectionAllocationsStatus _connectionAllocationsStatus;
        /// <summary>
        /// Guards the four resolver lists, _subscription and _closed.
        /// </summary>
        private readonly object _connectionResolversLock = new object();
        /// <summary>
        /// Resolvers that finished opening and have not been retired or reported as crashed. The
        /// oldest is at index 0.
        /// </summary>
        private readonly List<ResolverAndAllocationIdx> _connectedResolvers = new List<ResolverAndAllocationIdx>();
        /// <summary>
        /// Opening tasks, each being the continuation that runs HandleResolverOpeningResult, paired
        /// with the source used to cancel that opening. The source is matched by reference when the
        /// continuation runs.
        /// </summary>
        private readonly List<Tuple<Task, CancellationTokenSource>> _connectingResolvers = new List<Tuple<Task, CancellationTokenSource>>();
        /// <summary>
        /// Openings that were cancelled while live. Each stays here until its continuation finds
        /// it, so Close can wait on it.
        /// </summary>
        private readonly List<Tuple<Task, CancellationTokenSource>> _cancellingResolvers = new List<Tuple<Task, CancellationTokenSource>>();
        /// <summary>
        /// Close tasks, paired with the resolver entry they close. CloseResolver removes its own
        /// entry by allocation index when done.
        /// </summary>
        private readonly List<Tuple<Task, ResolverAndAllocationIdx>> _disconnectingResolvers = new List<Tuple<Task, ResolverAndAllocationIdx>>();
        /// <summary>
        /// Cancelled by Close so that a subscription callback blocked in _requestBuffer.Add gives
        /// up and requeues its request.
        /// </summary>
        private readonly CancellationTokenSource _subscriptionCancTokenSource = new CancellationTokenSource();
        private readonly Guid _engineId;
        private readonly string _connectionString;
        /// <summary>
        /// Starts as null, so a first call whose expected timestamp is also null takes the
        /// incremental path rather than the full restart.
        /// </summary>
        private DateTime? _previousExpectedNavigatorTimestamp;
        /// <summary>
        /// Created the first time a resolver connects, not in the constructor, so no requests are
        /// consumed before something can resolve them.
        /// </summary>
        private IDisposable _subscription;
        /// <summary>
        /// Set only at the end of Close. Once set, SetDesideredResolvers and Close throw
        /// ConnectionResolversClosedException.
        /// </summary>
        private bool _closed;

        #endregion

        /// <summary>
        /// Validates every argument before assigning any field. The request buffer is built once
        /// here and shared by all resolvers and by the subscription.
        /// </summary>
        public ConnectionResolvers(Guid engineId, Guid connectionId, string connectionString, int initialBufferMaxSize,
            DateTime allocationMapTimestamp, IEngineResponseDispatcher responseDispatcher,
            IContentResolutionRabbitTopology contentResolutionRabbitTopology, IResolverWorkingTokenManager resolverWorkingTokenManager,
            IRequestBufferFactory requestBufferFactory, IContentResolverFactory contentResolverFactory)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException(nameof(connectionString), @"Connection string cannot be null");
            }
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                throw new ArgumentException(@"Connection string cannot be empty or white space", "connectiongString");
            }
            if (initialBufferMaxSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialBufferMaxSize), @"Initial buffer max size must be greater than zero");
            }
            if (responseDispatcher == null)
            {
                throw new ArgumentNullException(nameof(responseDispatcher), @"Response dispatcher cannot be null");
            }
            if (contentResolutionRabbitTopology == null)
            {
                throw new ArgumentNullException(nameof(contentResolutionRabbitTopology),
                    @"Content resolution rabbit contentResolutionRabbitTopology cannot be null");
            }
            if (resolverWorkingTokenManager == null)
            {
                throw new ArgumentNullException(nameof(resolverWorkingTokenManager), @"Resolver working token manager cannot be null");
            }
            if (requestBufferFactory == null)
            {
                throw new ArgumentNullException(nameof(requestBufferFactory), @"Request buffer factory cannot be null");
            }
            if (contentResolverFactory == null)
            {
                throw new ArgumentNullException(nameof(contentResolverFactory), @"Content resolver factory cannot be null");
            }

            _engineId = engineId;
            _connectionString = connectionString;
            _responseDispatcher = responseDispatcher;
            _contentResolutionRabbitTopology = contentResolutionRabbitTopology;
            _resolverWorkingTokenManager = resolverWorkingTokenManager;
            _requestBuffer = requestBufferFactory.Get(responseDispatcher, engineId, connectionString, initialBufferMaxSize);
            _contentResolverFactory = contentResolverFactory;
            _connectionAllocationsStatus = new ConnectionAllocationsStatus(connectionId, connectionString, allocationMapTimestamp);
        }

        /// <summary>
        /// Applies a new allocation for this connection. If the expected navigator timestamp is
        /// unchanged, it adds or removes only the difference. If it changed, it retires every
        /// resolver and opens the full desired count again. Buffer limits are applied after the
        /// lock is released.
        /// </summary>
        public void SetDesideredResolvers(int desideredResolvers, int maxBatchSize, int bufferMaxSize, int bufferExceedingRequestAllowed,
            DateTime allocationMapTimestamp, DateTime? expectedNavigatorTimestamp)
        {
            // Checked before the lock to fail fast, and again inside it because another thread may
            // have closed the instance while this one waited.
            ThrowIfClosed();
            lock (_connectionResolversLock)
            {
                ThrowIfClosed();

                // Only records created after this call pick up the new map timestamp, because
                // SetConnecting copies it when the record is made.
                _connectionAllocationsStatus.UpdateTimestamp(allocationMapTimestamp);

                // Nullable Equals treats two nulls as equal and a null against a value as
                // different.
                if (_previousExpectedNavigatorTimestamp.Equals(expectedNavigatorTimestamp))
                {
                    // Openings still in progress count as live, so a repeat call with the same
                    // target does not start extra openings. With 1 connecting, 2 connected and a
                    // target of 5, two more are added.
                    var currentLiveResolvers = _connectingResolvers.Count + _connectedResolvers.Count;
                    if (desideredResolvers > currentLiveResolvers)
                    {
                        InternalAddResolvers(desideredResolvers - currentLiveResolvers, maxBatchSize);
                    }
                    else if (desideredResolvers < currentLiveResolvers)
                    {
                        // With 1 connecting, 2 connected and a target of 1, two are removed: first
                        // the connecting one is cancelled, then the oldest connected one is
                        // closed.
                        InternalRemoveResolvers(currentLiveResolvers - desideredResolvers);
                    }
                    // Work stealing is only enabled when at least two connected resolvers can
                    // share batches. Resolvers still opening are not in this list; they get
                    // maxBatchSize through the factory argument instead.
                    var allowBatchWorkStealing = _connectedResolvers.Count > 1;
                    foreach (var resolver in _connectedResolvers)
                    {
                        resolver.Resolver.AllowBatchWorkStealing = allowBatchWorkStealing;
                        resolver.Resolver.MaxBatchSize = maxBatchSize;
                    }
                }
                else
                {
                    // Stored before restarting, so a later call with the same timestamp takes the
                    // incremental branch.
                    _previousExpectedNavigatorTimestamp = expectedNavigatorTimestamp;
                    InternalRemoveAllResolvers();
                    InternalAddResolvers(desideredResolvers, maxBatchSize);
                }
            }
            // The buffer's limits are changed outside the resolver lock.
            _requestBuffer.SetBufferLimits(bufferMaxSize, bufferExceedingRequestAllowed);
        }

        /// <summary>
        /// Returns finished records once and live records on every call; see
        /// GetConnAllocationStatusAndClearErrors.
        /// </summary>
        public List<EngineAllocationStatusMessage.ConnectionAllocation> GetConnectionAllocationsStatusAndClearErrors()
        {
            return _connectionAllocationsStatus.GetConnAllocationStatusAndClearErrors();
        }

        /// <summary>
        /// Must be called under _connectionResolversLock. The continuation takes the same lock, so
        /// it cannot look for its tuple before the tuple is added.
        /// </summary>
        private void InternalAddResolvers(int resolversToAdd, int initialMaxBatchSize)
        {
            for (var resolverIdx = 0; resolverIdx < resolversToAdd; resolverIdx++)
            {
                var cts = new CancellationTokenSource();
                var cancToken = cts.Token;
                // The continuation has no state filter, so it runs whether the opening succeeded,
                // faulted or was cancelled. If the token is cancelled before the task starts,
                // TryOpenResolver never runs and the task ends as Canceled.
                var connectingTask = Task.Factory
                    .StartNew(() => TryOpenResolver(initialMaxBatchSize, cancToken), cancToken, TaskCreationOptions.LongRunning, TaskScheduler.Current)
                    .ContinueWith(result => HandleResolverOpeningResult(result, cts), TaskContinuationOptions.LongRunning);
                _connectingResolvers.Add(new Tuple<Task, CancellationTokenSource>(connectingTask, cts));
            }
        }

        /// <summary>
        /// Must be called under _connectionResolversLock. Callers pass at most the number of
        /// connecting plus connected resolvers, so the else branch always finds an entry at index
        /// 0. Connecting resolvers are cancelled first, newest first, because cancelling them is
        /// cheaper than closing one that is already running.
        /// </summary>
        private void InternalRemoveResolvers(int resolversToRemove)
        {
            var idx = _connectingResolvers.Count - 1;
            for (var resolverIdx = 0; resolverIdx < resolversToRemove; resolverIdx++)
            {
                // idx counts down through the connecting list and only falls below zero once every
                // connecting entry has been cancelled.
                if (idx >= 0)
                {
                    var connectingResolverTuple = _connectingResolvers[idx];
                    _connectingResolvers.RemoveAt(idx);
                    // Cancelling only signals the opening task. Its continuation later removes the
                    // tuple from _cancellingResolvers and closes the resolver if the opening had
                    // already completed.
                    connectingResolverTuple.Item2.Cancel();
                    _cancellingResolvers.Add(connectingResolverTuple);
                    idx--;
                }
                else
                {
                    // The oldest connected resolver is retired first.
                    var resolverAndAllocIdxToClose = _connectedResolvers[0];
                    _connectedResolvers.RemoveAt(0);
                    // Marked Disconnecting before the close task starts, so status reports never
                    // show a resolver being closed as Connected.
                    _connectionAllocationsStatus.SetDisconnecting(resolverAndAllocIdxToClose, _requestBuffer.Count);
                    var disconnectingThread = Task.Factory.StartNew(() => CloseResolver(resolverAndAllocIdxToClose),
                        TaskCreationOptions.LongRunning);
                    _disconnectingResolvers.Add(new Tuple<Task, ResolverAndAllocationIdx>(disconnectingThread, resolverAndAllocIdxToClose));
                }
            }
        }

        /// <summary>
        /// Cancels or closes every live resolver, leaving only cancelling and disconnecting work
        /// outstanding.
        /// </summary>
        private void InternalRemoveAllResolvers()
        {
            InternalRemoveResolvers(_connectingResolvers.Count + _connectedResolvers.Count);
        }

        /// <summary>
        /// Opens one resolver on a long-running thread. It first waits for a working token, then a
        /// connecting token. The connecting token is released once the resolver has started. The
        /// working token is held until CloseResolver releases it. On any failure it releases
        /// whatever it obtained and rethrows, so the continuation sees a Canceled or Faulted task.
        /// </summary>
        private ResolverAndAllocationIdx TryOpenResolver(int initialMaxBatchSize, CancellationToken cancToken)
        {
            // Thrown with the token itself, so the task ends as Canceled rather than Faulted.
            if (cancToken.IsCancellationRequested)
            {
                Log.DebugFormat(@"A resolver opening for connection {0} has been cancelled before requesting the working token",
                    _connectionString);
                throw new OperationCanceledException(cancToken);
            }

            try
            {
                // Either wait can end in an OperationCanceledException if the token is cancelled
                // while waiting.
                _resolverWorkingTokenManager.GetWorkingToken(cancToken);
            }
            catch (OperationCanceledException)
            {
                Log.DebugFormat(@"A resolver opening for connection {0} has been cancelled while waiting a working token",
                    _connectionString);
                throw;
            }

            try
            {
                _resolverWorkingTokenManager.GetConnectingToken(cancToken);
            }
            catch (OperationCanceledException)
            {
                Log.DebugFormat(@"A resolver opening for connection {0} has been cancelled after getting a working token and while "
                    + "waiting a connecting token. The working token will be realeased now.", _connectionString);
                // Only the working token has been obtained at this point, so only that one is
                // given back.
                _resolverWorkingTokenManager.ReleaseWorkingToken();
                throw;
            }

            ResolverAndAllocationIdx resolverAndIdx = null;
            IContentResolver resolver = null;
            try
            {
                Log.DebugFormat(@"Obtained a connecting and a working token to open a resolver for connection {0}", _connectionString);
                // Creates the status record and its unique index before the factory call, so a
                // failure after this point can be recorded against the record.
                resolverAndIdx = _connectionAllocationsStatus.SetConnecting(_requestBuffer.MaxSize);
                var stopWatch = new Stopwatch();
                stopWatch.Start();
                resolver = _contentResolverFactory.Get(_engineId, _connectionString, _requestBuffer, initialMaxBatchSize, cancToken);
                // Subscribed before Start so that a disconnect during startup also reaches
                // HandleUnexpectedResolverClosure.
                resolver.ResolverDisconnecting += HandleUnexpectedResolverClosure;
                resolver.Start();
                // Attached only after Start succeeds. The entry's Resolver is null while the
                // record says Connecting.
                resolverAndIdx.Resolver = resolver;
                stopWatch.Stop();
                var elapsedMillis = stopWatch.ElapsedMilliseconds;
                // The startup time covers both the factory call and Start.
                _connectionAllocationsStatus.SetConnected(resolverAndIdx, _requestBuffer.Count, elapsedMillis,
                    resolver.LastDocumentReloadTimestamp(), resolver.LastMetadataReloadTimestamp());
                Log.DebugFormat(@"Releasing a connecting token due to the complete startup of a resolver for connection {0}",
                    _connectionString);
                // Released as soon as startup completes, so another opening can connect while this
                // resolver keeps its working token.
                _resolverWorkingTokenManager.ReleaseConnectingToken();
                return resolverAndIdx;
            }
            catch (OperationCanceledException ex)
            {
                // Tells a cancellation of this opening, which is logged at debug level, apart from
                // one raised with some other token inside the factory or Start, which is logged as
                // a warning.
                if (ex.CancellationToken == cancToken)
                {
                    Log.DebugFormat(@"A resolver opening for connection {0} has been cancelled after getting the connecting and the "
                        + "working token. The connecting and the working tokens will be now released.", _connectionString);
                }
                else
                {
                    Log.WarnFormat(@"A cancellation has been requested while opening a resolver for connection {0}, after getting the "
                        + "connecting and the working token. The connecting and the working tokens will be now released. Error message: {1}",
                        _connectionString, BuildExceptionString(ex));
                }
                // Release happens in reverse order of acquisition. The partly built resolver is
                // closed between the two releases.
                _resolverWorkingTokenManager.ReleaseConnectingToken();
                CloseUnopenedResolver(resolver);
                _resolverWorkingTokenManager.ReleaseWorkingToken();
                if (resolverAndIdx != null)
                {
                    // A cancelled opening ends as Disconnected with no shutdown time. A failed
                    // one, in the next handler, ends as Error.
                    _connectionAllocationsStatus.SetDisconnected(resolverAndIdx, null);
                }
                throw;
            }
            catch (Exception ex)
            {
                Log.WarnFormat(@"Unexpected exception while trying to initialize a resolver for connection {0} after getting the "
                    + "connecting and working tokens. The connecting and the working tokens will be now released. ERROR: {1}", 
                    _connectionString, BuildExceptionString(ex));
                _resolverWorkingTokenManager.ReleaseConnectingToken();
                CloseUnopenedResolver(resolver);
                _resolverWorkingTokenManager.ReleaseWorkingToken();

                if (resolverAndIdx != null)
                {
                    // SetError removes the record from the live set, so it appears in exactly one
                    // later status report.
                    _connectionAllocationsStatus.SetError(resolverAndIdx, ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs under _connectionResolversLock once an opening task ends. The cancellation flag,
        /// not the task state, decides which list holds the tuple: a cancelled source means
        /// InternalRemoveResolvers moved the tuple to _cancellingResolvers.
        /// </summary>
        private void HandleResolverOpeningResult(Task<ResolverAndAllocationIdx> openingResult, CancellationTokenSource cts)
        {
            lock (_connectionResolversLock)
            {
                // An opening may finish successfully even though it was cancelled, when the cancel
                // arrived after Start. That resolver is then closed at once rather than added to
                // the connected list.
                if (cts.IsCancellationRequested)
                {
                    if (!openingResult.IsCanceled && !openingResult.IsFaulted) //Result should not be null
                    {
                        var resolverAndAllocIdxToClose = openingResult.Result;
                        _connectionAllocationsStatus.SetDisconnecting(resolverAndAllocIdxToClose, _requestBuffer.Count);
                        var disconnectingTask = Task.Factory.StartNew(() => CloseResolver(resolverAndAllocIdxToClose), TaskCreationOptions.LongRunning);
                        _disconnectingResolvers.Add(new Tuple<Task, ResolverAndAllocationIdx>(disconnectingTask, resolverAndAllocIdxToClose));
                    }
                    // Removing the entry lets a later Close stop waiting on it. A missing entry is
                    // only logged, because throwing here would fault the continuation without
                    // anyone observing it.
                    var cancellingResolverIdx = _cancellingResolvers.FindIndex(tuple => tuple.Item2 == cts);
                    if (cancellingResolverIdx >= 0)
                    {
                        _cancellingResolvers.RemoveAt(cancellingResolverIdx);
                    }
                    else
                    {
                        var msg = $"Cancelled resolver not found for connection {_connectionString}";
                        Log.Fatal(msg);
                    }
                }
                else
                {
                    // A failed or cancelled opening has no result to keep, and reading Result
                    // would throw. Its tuple is still removed below.
                    if (!openingResult.IsCanceled && !openingResult.IsFaulted)
                    {
                        var newResolver = openingResult.Result;
                        _connectedResolvers.Add(newResolver);
                        // The subscription is registered only once. Later connections reuse it
                        // until Close disposes it.
                        if (_subscription == null)
                        {
                            InternalRegisterSubscription();
                        }
                    }
                    var connectingResolverIdx = _connectingResolvers.FindIndex(tuple => tuple.Item2 == cts);
                    if (connectingResolverIdx >= 0)
                    {
                        _connectingResolvers.RemoveAt(connectingResolverIdx);
                    }
                    else
                    {
                        var msg = $"Connecting resolver not found for connection {_connectionString}";
                        Log.Fatal(msg);
                    }
                }
                // Disposed only after both branches have finished using it, and while still under
                // the lock.
                cts.Dispose();
            }
        }

        /// <summary>
        /// Closes a resolver whose opening failed or was cancelled; an exception from the close is
        /// logged, so the caller still releases the working token and records the entry.
        /// </summary>
        private void CloseUnopenedResolver(IContentResolver resolver)
        {
            try
            {
                resolver?.Close();
            }
            catch (Exception ex)
            {
                Log.WarnFormat(@"Unexpected exception while closing a resolver that did not open for connection {0}. ERROR: {1}",
                    _connectionString, BuildExceptionString(ex));
            }
        }

        /// <summary>
        /// Runs on its own long-running task. A resolver whose navigator has crashed is not closed,
        /// and its shutdown time stays null. In every case the working token is released, the
        /// record is marked Disconnected and the tuple is removed.
        /// </summary>
        private void CloseResolver(ResolverAndAllocationIdx resolverAndAllocIdxToClose)
        {
            long? resolverShutdownMillis = null;
            var resolver = resolverAndAllocIdxToClose.Resolver;
            try
            {
                if (!resolver.IsNavigatorCrashed)
                {
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // Unsubscribed before Close so that a planned shutdown does not also trigger
                    // HandleUnexpectedResolverClosure.
                    resolver.ResolverDisconnecting -= HandleUnexpectedResolverClosure;
                    resolver.Close();
                    stopWatch.Stop();
                    resolverShutdownMillis = stopWatch.ElapsedMilliseconds;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(@"Unexpected exception while trying to close a resolver for connection {0}. The working token "
                    + "will be now released. ERROR: {1}", _connectionString, BuildExceptionString(ex));
            }
            finally
            {
                // Done in finally so that a close that throws still gives back the token taken in
                // TryOpenResolver.
                _resolverWorkingTokenManager.ReleaseWorkingToken();
                Log.DebugFormat(@"Released a working token due to the closure of a resolver for connection {0}", _connectionString);
                _connectionAllocationsStatus.SetDisconnected(resolverAndAllocIdxToClose, resolverShutdownMillis);
                // The task was started and its tuple added under this same lock, so the entry is
                // present by the time this block can run.
                lock (_connectionResolversLock)
                {
                    var closingResolverIdx = _disconnectingResolvers.FindIndex(t => t.Item2.Equals(resolverAndAllocIdxToClose));
                    if (closingResolverIdx >= 0)
                    {
                        _disconnectingResolvers.RemoveAt(closingResolverIdx);
                    }
                    else
                    {
                        var msg = $"Closing resolver not found for connection {_connectionString}";
                        Log.Fatal(msg);
                    }
                }
            }
        }

        /// <summary>
        /// Raised by a resolver that disconnects on its own. The handler detaches itself first so
        /// the resolver cannot raise it twice. If the resolver is no longer in the connected list,
        /// for example because it is already being retired, the handler only logs and returns.
        /// </summary>
        private void HandleUnexpectedResolverClosure(object sender, EventArgs e)
        {
            var crashedResolver = (IContentResolver) sender;
            crashedResolver.ResolverDisconnecting -= HandleUnexpectedResolverClosure;

            lock (_connectionResolversLock)
            {
                var crashedResolverIdx = _connectedResolvers.FindIndex(r => r.Resolver == crashedResolver);
                if (crashedResolverIdx < 0)
                {
                    var msg = $"Crashed resolver not found for connection {_connectionString}";
                    Log.Debug(msg);
                    return;
                }
                var resolverAndAllocIdxCrashedToRemove = _connectedResolvers[crashedResolverIdx];
                _connectedResolvers.RemoveAt(crashedResolverIdx);
                _connectionAllocationsStatus.SetDisconnecting(resolverAndAllocIdxCrashedToRemove, _requestBuffer.Count);
                var disconnectingTask = Task.Factory.StartNew(() => CloseResolver(resolverAndAllocIdxCrashedToRemove),
                    TaskCreationOptions.LongRunning);
                _disconnectingResolvers.Add(new Tuple<Task, ResolverAndAllocationIdx>(disconnectingTask, resolverAndAllocIdxCrashedToRemove));
            }
        }

        /// <summary>
        /// Must be called under _connectionResolversLock. The callback runs on the consumer's
        /// thread and may block in _requestBuffer.Add. A closed buffer or a cancelled subscription
        /// requeues the request through the response dispatcher. Any other error answers it with a
        /// non-retryable failure.
        /// </summary>
        private void InternalRegisterSubscription()
        {
            Log.DebugFormat(@"Initializing RabbitMQ subscription for connection {0}", _connectionString);
            _subscription = _contentResolutionRabbitTopology.RegisterConnectionForRequests(_connectionString, (msg, info) =>
            {
                var request = msg.Body;
                if (request == null)
                {
                    return;
                }
                try
                {
                    // Uses the subscription token so that Close can unblock this wait.
                    _requestBuffer.Add(request, _subscriptionCancTokenSource.Token);
                }
                catch (RequestBufferClosedException)
                {
                    Log.DebugFormat(@"The RequestBuffer for connection {0} used by this EasyNetQ Consumer is in closed state. The request will be reenqueued into RabbitMQ.",
                        _connectionString);
                    ReenqueueRequestIntoRabbitMq(request);
                }
                catch (OperationCanceledException)
                {
                    Log.DebugFormat(@"The EasyNetQ Consumer for connection {0} has been disposed. The request will be reenqueued into RabbitMQ.",
                        _connectionString);
                    ReenqueueRequestIntoRabbitMq(request);
                }
                catch (Exception ex)
                {
                    Log.WarnFormat(@"Unexpected exception while adding a request to the buffer for connection {0}. The request will be set as failed. ERROR: {1}",
                        _connectionString, BuildExceptionString(ex));
                    ReturnFailureResponse(request, ex);
                }
            });
            Log.DebugFormat(@"RabbitMQ subscription for connection {0} has been initialized", _connectionString);
        }

        /// <summary>
        /// Node requests get a node-specific failure response and every other request gets the
        /// generic one. Both carry this engine's id, and both have ShouldRetry set to false.
        /// </summary>
        private void ReturnFailureResponse(IContentRequest request, Exception ex)
        {
            var documentNodeRequest = request as IContentNodeRequest;
            if (documentNodeRequest != null)
            {
                var nodeResponse = new FailureContentNodeResponse(documentNodeRequest, ex);
                nodeResponse.EngineId = _engineId;
                nodeResponse.ShouldRetry = false;
                _responseDispatcher.SendResponse(nodeResponse);
            }
            else
            {
                var response = new FailureContentResponse(request, ex);
                response.EngineId = _engineId;
                response.ShouldRetry = false;
                _responseDispatcher.SendResponse(response);
            }
        }

        /// <summary>
        /// Hands the request back through the response dispatcher as a requeue response rather than
        /// dropping it.
        /// </summary>
        private void ReenqueueRequestIntoRabbitMq(IContentRequest request)
        {
            var requeueResp = new RequeueResponse(request)
            {
                EngineId = _engineId
            };
            _responseDispatcher.SendResponse(requeueResp);
        }

        private void ThrowIfClosed()
        {
            if (!_closed)
            {
                return;
            }
            var msg = $"ConnectionResolvers instance for connection {_connectionString} is already in closed state";
            Log.Error(msg);
            throw new ConnectionResolversClosedException(msg);
        }

        /// <summary>
        /// Does the bookkeeping synchronously under the lock, then returns a long-running task that
        /// waits for every cancelling and disconnecting task before closing the request buffer. A
        /// second call throws ConnectionResolversClosedException.
        /// </summary>
        public Task Close()
        {
            int cancellingTasks;
            int disconnectingTasks;
            Task[] cancellingAndDisconnectingResolversTasksToWait;
            ThrowIfClosed();
            lock (_connectionResolversLock)
            {
                ThrowIfClosed();

                Log.DebugFormat(@"Closing ConnectionResolvers instance for connection {0}", _connectionString);

                // The token is cancelled before the subscription is disposed, so a callback stuck
                // in _requestBuffer.Add wakes up and requeues its request.
                _subscriptionCancTokenSource.Cancel();
                _subscription?.Dispose();

                // After this call, _connectingResolvers and _connectedResolvers are empty, and all
                // remaining work is in the two lists snapshotted below.
                InternalRemoveAllResolvers();

                cancellingTasks = _cancellingResolvers.Count;
                disconnectingTasks = _disconnectingResolvers.Count;
                var cancellingAndDisconnectingResolversTasks = new List<Task>(cancellingTasks + disconnectingTasks);
                cancellingAndDisconnectingResolversTasks.AddRange(_cancellingResolvers.Select(tuple => tuple.Item1));
                cancellingAndDisconnectingResolversTasks.AddRange(_disconnectingResolvers.Select(tuple => tuple.Item1));
                cancellingAndDisconnectingResolversTasksToWait = cancellingAndDisconnectingResolversTasks.ToArray();

                // Set inside the lock, after the snapshot, so no SetDesideredResolvers call can
                // slip in between.
                _closed = true;
            }
            return Task.Factory.StartNew(() =>
            {
                Log.DebugFormat(@"Waiting completition of {0} cancelling resolvers' tasks and {1} disconnecting resolvers' tasks for connection "
                    + "{2} due to ConnectionResolvers instance closure", cancellingTasks, disconnectingTasks, _connectionString);
                Task.WaitAll(cancellingAndDisconnectingResolversTasksToWait);
                // Cancelled openings that had already started may have added close tasks after the
                // snapshot, so those are waited for as well.
                Task[] lateDisconnectingResolversTasks;
                lock (_connectionResolversLock)
                {
                    lateDisconnectingResolversTasks = _disconnectingResolvers.Select(tuple => tuple.Item1).ToArray();
                }
                Task.WaitAll(lateDisconnectingResolversTasks);
                Log.DebugFormat(@"Disposing {0} cancelling and disconnecting tasks due to ConnectionResolvers {1} instance closure",
                    cancellingAndDisconnectingResolversTasksToWait.Length, _connectionString);
                // Only the snapshotted tasks are disposed. They have all completed by now, which
                // Task.Dispose requires.
                foreach (var task in cancellingAndDisconnectingResolversTasksToWait)
                {
                    task.Dispose();
                }

                Log.DebugFormat("Calling request buffer closure for connection {0}", _connectionString);
                // The buffer is closed only after every resolver using it has stopped.
                _requestBuffer.Close();
                _subscriptionCancTokenSource.Dispose();
                Log.DebugFormat("ConnectionResolvers instance for connection {0} has been closed successfully", _connectionString);
            }, TaskCreationOptions.LongRunning);
        }


        /// <summary>
        /// Joins the message and stack trace with the inner exception's text and its stack trace,
        /// for log messages.
        /// </summary>
        private static string BuildExceptionString(Exception ex)
        {
            var builder = new StringBuilder(ex.Message);
            builder.AppendFormat(@". Stack trace: {0}.", ex.StackTrace);
            if (ex.InnerException != null)
            {
                builder.AppendFormat(@" Inner exception: {0}. Inner stack trace: {1}.", ex.InnerException, ex.InnerException.StackTrace);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Holds one status record per resolver for status reports. Live records are keyed by
        /// allocation index, and finished records wait in a list until the next report.
        /// </summary>
        private class ConnectionAllocationsStatus
        {
            private readonly Guid _connectionId;
            private readonly string _connectionString;
            private readonly object _connectionAllocationsStatusLock = new object();
            /// <summary>
            /// Live records, from SetConnecting until SetError or SetDisconnected removes them.
            /// </summary>
            private readonly Dictionary<ResolverAndAllocationIdx, EngineAllocationStatusMessage.ConnectionAllocation> _allocations =
                new Dictionary<ResolverAndAllocationIdx, EngineAllocationStatusMessage.ConnectionAllocation>();
            /// <summary>
            /// Finished records. Each is returned by the next GetConnAllocationStatusAndClearErrors
            /// and then dropped.
            /// </summary>
            private readonly List<EngineAllocationStatusMessage.ConnectionAllocation> _errorOrDisconnectedAllocations =
                new List<EngineAllocationStatusMessage.ConnectionAllocation>();
            /// <summary>
            /// Incremented on each SetConnecting, starting at 0, so every record in one instance
            /// gets a distinct key.
            /// </summary>
            private ulong _allocationIndex;
            private DateTime _allocationMapTimestamp;

            public ConnectionAllocationsStatus(Guid connectionId, string connectionString, DateTime allocationMapTimestamp)
            {
                if (connectionString == null)
                {
                    throw new ArgumentNullException(nameof(connectionString), @"Connection string cannot be null");
                }
                if (string.IsNullOrWhiteSpace(connectionString))
                {
                    throw new ArgumentException(@"Connection string cannot be empty or whitespace", connectionString);
                }
                _allocationMapTimestamp = allocationMapTimestamp;
                _connectionId = connectionId;
                _connectionString = connectionString;
            }

            /// <summary>
            /// Creates a Connecting record with empty buffer usage, stamped with the current map
            /// timestamp. It returns the key; the caller attaches the resolver once it has started.
            /// </summary>
            public ResolverAndAllocationIdx SetConnecting(int resolverBufferMaxSize)
            {
                ResolverAndAllocationIdx resolverAndIdx;
                lock (_connectionAllocationsStatusLock)
                {
                    var conn = new EngineAllocationStatusMessage.ConnectionAllocation
                    {
                        ConnectionId = _connectionId,
                        ConnectionString = _connectionString,
                        ResolverBufferMaxSize = resolverBufferMaxSize,
                        ResolverBufferUsage = 0,
                        AllocationMapTimestamp = _allocationMapTimestamp,
                        Status = EngineAllocationStatusMessage.ConnectionStatus.Connecting
                    };
                    // Post-increment: the first record gets index 0 and the counter becomes 1.
                    resolverAndIdx = new ResolverAndAllocationIdx(_allocationIndex++);
                    _allocations[resolverAndIdx] = conn;
                }
                return resolverAndIdx;
            }

            /// <summary>
            /// Every Set method throws InvalidOperationException if the key is not among the live
            /// records, including a key that already ended through SetError or SetDisconnected.
            /// </summary>
            public void SetConnected(ResolverAndAllocationIdx resolverAllocIdx, int bufferUsedSize, long startupMillis,
                DateTime? lastDocumentReloadTimestamp, DateTime? lastMetadataReloadTimestamp)
            {
                lock (_connectionAllocationsStatusLock)
                {
                    EngineAllocationStatusMessage.ConnectionAllocation conn;
                    if (!_allocations.TryGetValue(resolverAllocIdx, out conn))
                    {
                        var msg = $"Connecting resolver for connection {_connectionString} with allocation index "
                            + $"{resolverAllocIdx.AllocationIdx} not found while setting it to Connected state.";
                        Log.Error(msg);
                        throw new InvalidOperationException(msg);
                    }
                    conn.Status = EngineAllocationStatusMessage.ConnectionStatus.Connected;
                    conn.StartupMillis = (int) startupMillis;
                    conn.ResolverBufferUsage = bufferUsedSize;
                    conn.LastDocumentReloadTimestamp = lastDocumentReloadTimestamp;
                    conn.LastMetadataReloadTimestamp = lastMetadataReloadTimestamp;
                }
            }

            /// <summary>
            /// Leaves the record live, so it is still reported with Disconnecting status until
            /// SetDisconnected runs.
            /// </summary>
            public void SetDisconnecting(ResolverAndAllocationIdx resolverAllocIdx, int bufferUsedSize)
            {
                lock (_connectionAllocationsStatusLock)
                {
                    EngineAllocationStatusMessage.ConnectionAllocation conn;
                    if (!_allocations.TryGetValue(resolverAllocIdx, out conn))
                    {
                        var msg = $"Resolver for connection {_connectionString} with allocation index {resolverAllocIdx.AllocationIdx} "
                            + "not found while setting it to Disconnecting state.";
                        Log.Error(msg);
                        throw new InvalidOperationException(msg);
                    }
                    conn.Status = EngineAllocationStatusMessage.ConnectionStatus.Disconnecting;
                    conn.ResolverBufferUsage = bufferUsedSize;
                }
            }

            public void SetError(ResolverAndAllocationIdx resolverAllocIdx, Exception error)
            {
                lock (_connectionAllocationsStatusLock)
                {
                    EngineAllocationStatusMessage.ConnectionAllocation conn;
                    if (!_allocations.TryGetValue(resolverAllocIdx, out conn))
                    {
                        var msg = $"Connecting resolver for connection {_connectionString} with allocation index "
                            + $"{resolverAllocIdx.AllocationIdx} not found while setting it to Error state.";
                        Log.Error(msg);
                        throw new InvalidOperationException(msg);
                    }
                    // Removed from the live set before being queued, so the record appears only
                    // once in the next report.
                    _allocations.Remove(resolverAllocIdx);
                    conn.Status = EngineAllocationStatusMessage.ConnectionStatus.Error;
                    conn.ErrorMessage = error.Message;
                    _errorOrDisconnectedAllocations.Add(conn);
                }
            }

            public void SetDisconnected(ResolverAndAllocationIdx resolverAllocIdx, long? shutdownMillis)
            {
                lock (_connectionAllocationsStatusLock)
                {
                    EngineAllocationStatusMessage.ConnectionAllocation conn;
                    if (!_allocations.TryGetValue(resolverAllocIdx, out conn))
                    {
                        var msg = $"Resolver for connection {_connectionString} with allocation index {resolverAllocIdx.AllocationIdx} "
                            + "not found while setting it to Disconnected state.";
                        Log.Error(msg);
                        throw new InvalidOperationException(msg);
                    }
                    _allocations.Remove(resolverAllocIdx);
                    conn.Status = EngineAllocationStatusMessage.ConnectionStatus.Disconnected;
                    // Stays unset when the close was skipped or the opening never completed.
                    if (shutdownMillis.HasValue)
                    {
                        conn.ShutdownMillis = (int)shutdownMillis.Value;
                    }
                    _errorOrDisconnectedAllocations.Add(conn);
                }
            }

            /// <summary>
            /// Finished records come first, then live ones. Finished records are reported once,
            /// while live records appear in every report until they end.
            /// </summary>
            public List<EngineAllocationStatusMessage.ConnectionAllocation> GetConnAllocationStatusAndClearErrors()
            {
                List<EngineAllocationStatusMessage.ConnectionAllocation> connList;
                lock (_connectionAllocationsStatusLock)
                {
                    connList =
                        _errorOrDisconnectedAllocations.Concat(_allocations.Values)
                            .ToList();
                    _errorOrDisconnectedAllocations.Clear();
                }
                return connList;
            }

            /// <summary>
            /// Takes the record lock so that a concurrent SetConnecting reads either the old or the
            /// new timestamp.
            /// </summary>
            public void UpdateTimestamp(DateTime newAllocationMapTimestamp)
            {
                lock (_connectionAllocationsStatusLock)
                {
                    _allocationMapTimestamp = newAllocationMapTimestamp;
                }
            }
        }

        /// <summary>
        /// Key for both the status dictionary and list lookups. Identity is the allocation index
        /// alone, so attaching the resolver later does not change the key's equality or hash.
        /// </summary>
        private class ResolverAndAllocationIdx
        {
            public ResolverAndAllocationIdx(ulong uniqueAllocationIdx)
            {
                AllocationIdx = uniqueAllocationIdx;
            }
            public ulong AllocationIdx { get; private set; }
            public IContentResolver Resolver { get; set; }

            private bool Equals(ResolverAndAllocationIdx other)
            {
                return AllocationIdx == other.AllocationIdx;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                // An exact type match is required; a subclass instance with the same index would
                // not be equal.
                if (obj.GetType() != GetType())
                {
                    return false;
                }
                return Equals((ResolverAndAllocationIdx) obj);
            }

            /// <summary>
            /// Consistent with Equals, since both depend only on the index.
            /// </summary>
            public override int GetHashCode()
            {
                return AllocationIdx.GetHashCode();
            }
        }
    }
}
