/*
 * Executes batches of content requests against one navigator and dispatches the responses. Start
 * clears the navigator's selections and bookmarks that empty state. It then launches Consume on a
 * long-running task, which repeatedly pulls a batch from the request buffer and runs each request
 * through a ContentRequestExecutor. Each response is stamped with the engine id and an averaged
 * processing time. On cancellation or failure, unprocessed requests go back into the buffer, or
 * are sent as RequeueResponse messages through the dispatcher if the buffer refuses them. Failures
 * close the resolver in forced mode, which raises ResolverDisconnecting.
 */
namespace Garvovex.JaldaRex.Engine.Consumer
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Text;
	using System.Threading;
	using System.Threading.Tasks;

	using Common.Messages;
	using Common.Utils;

	using Printing;

	using Reporting.Engine.Messages;
	using Reporting.Engine.Messages.Exceptions;
	using Reporting.Engine.Messages.Responses;

	/// <summary>
	/// The ContentResolver Class.
	/// </summary>
	public class ContentResolver : IContentResolver
	{
		private readonly IRequestBuffer _requestBuffer;
		private readonly IContentNavigator _navigator;
		private readonly IEngineResponseDispatcher _responseDispatcher;

		private CancellationTokenSource _consumerCancellationTokenSource;
		private Task _consumerTask;

		/// <summary>
		/// Wraps the same navigator. Its CurrentFilters are passed when fetching each batch, and
		/// its Responses are read after every processed request.
		/// </summary>
		private readonly ContentRequestExecutor _requestExecutor;
		/// <summary>
		/// Assigned in Start. It is deleted from the navigator on close unless the navigator was
		/// flagged as crashed.
		/// </summary>
		private string _noSelectionsBookmarkId;
		/// <summary>
		/// These flags are volatile because the consumer task reads them while other threads can
		/// set them through Close or the property setters.
		/// </summary>
		private volatile bool _closed;
		private volatile bool _navigatorCrashed;
		private volatile int _maxBatchSize;
		private volatile bool _allowBatchWorkStealing;

		/// <summary>
		/// Configuration gate: the AllowBatchWorkStealing setter can only turn stealing on when
		/// this is true.
		/// </summary>
		private readonly bool _allowBatchWorkStealingOption;
		/// <summary>
		/// A batch is trimmed only when the requests beyond MaxBatchSize strictly exceed this
		/// count.
		/// </summary>
		private readonly int _minExceedingBatchRequestAllowed;
		private readonly string _connectionString;
		private readonly Guid _engineId;

		/// <summary>
		/// The log.
		/// </summary>
		private static readonly NPLog Log = NPLogManager.GetLogger(typeof(ContentResolver));

		/// <summary>
		/// Initializes a new instance of the ContentResolver class.
		/// </summary>
		/// <param name="options">
		/// The command line arguments.
		/// </param>
		/// <param name="navigator">
		/// The navigator to create the document with.
		/// Must not be null.
		/// </param>
		/// <param name="responseDispatcher">
		/// The response dispatcher for forwarding the responses.
		/// </param>
		/// <param name="requestBuffer">
		/// The request buffers.
		/// Must not be null.
		/// </param>
		/// <param name="engineId">The Engine's id.</param> 
		/// <param name="connectionString">The connection string.</param>
		/// <param name="initialMaxBatchSize">The initial request batch size to be used.</param>
		public ContentResolver(
				Options options, 
				Guid engineId, 
				string connectionString, 
				IContentNavigator navigator, 
				IEngineResponseDispatcher responseDispatcher, 
				IRequestBuffer requestBuffer,
				int initialMaxBatchSize)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			// Zero is accepted; only negative values are rejected.
			if (options.MinExceedingBatchRequestAllowed < 0)
			{
				throw new ArgumentOutOfRangeException("options", "MinExceedingBatchRequestAllowed must be positive.");
			}
			if (connectionString == null)
			{
				throw new ArgumentNullException("connectionString", "ContentResolver's connectionstring cannot be null.");
			}
			if (navigator == null)
			{
				throw new ArgumentNullException("navigator", "ContentResolver's navigator cannot be null.");
			}
			if (responseDispatcher == null)
			{
				throw new ArgumentNullException("responseDispatcher", "ContentResolver's response dispatcher cannot be null.");
			}
			if (requestBuffer == null)
			{
				throw new ArgumentNullException("requestBuffer", "ContentResolver's request buffer cannot be null.");
			}
			if (initialMaxBatchSize <= 0)
			{
				throw new ArgumentOutOfRangeException("initialMaxBatchSize", "The initial max batch size should be strictly greater than zero.");
			}

			Log.DebugFormat("Initializing resolver with navigator {0}", navigator);

			_requestBuffer = requestBuffer;
			_maxBatchSize = initialMaxBatchSize;
			_minExceedingBatchRequestAllowed = options.MinExceedingBatchRequestAllowed;
			_allowBatchWorkStealingOption = options.AllowBatchWorkStealing;
			_connectionString = connectionString;
			_engineId = engineId;
			_navigator = navigator;
			// The executor and the resolver share one navigator instance, so closing the navigator
			// also ends the executor's ability to process.
			_requestExecutor = new ContentRequestExecutor(_navigator);
			_responseDispatcher = responseDispatcher;
		}

		/// <summary>
		/// Raised only on a forced close. Every close path sets it to null, so subscribers are
		/// dropped afterwards.
		/// </summary>
		public event EventHandler ResolverDisconnecting;

		public Guid EngineId
		{
			get { return _engineId; }
		}

		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public int MaxBatchSize
		{
			get { return _maxBatchSize; }
			// The consumer reads this value on each batch fetch and each work-stealing check, so a
			// change applies from the next request without restarting.
			set { _maxBatchSize = value; }
		}

		public bool AllowBatchWorkStealing
		{
			get { return _allowBatchWorkStealing; }
			// The stored value is the AND of the option and the requested value. For example, with
			// the option false, setting true still stores false.
			set { _allowBatchWorkStealing = _allowBatchWorkStealingOption && value; }
		}

		public bool IsNavigatorCrashed { get { return _navigatorCrashed; } }

		public int GetBufferCapacity()
		{
			return _requestBuffer.MaxSize;
		}

		public int GetBufferUsedSize()
		{
			return _requestBuffer.Count;
		}

		/// <summary>
		/// Must run before any request is consumed. The bookmark created here is what InternalClose
		/// later deletes.
		/// </summary>
		public void Start()
		{
			ThrowIfClosed();

			// Selections are cleared before the bookmark is created, so the bookmark captures the
			// navigator with no selections. Its id is a fresh 32-hex-digit GUID string.
			_navigator.Filter(new ClearAllSelectionsRequest());
			_noSelectionsBookmarkId = Guid.NewGuid().ToString("N");
			_navigator.Filter(new CreateBookmarkRequest(_noSelectionsBookmarkId));

			_consumerCancellationTokenSource = new CancellationTokenSource();
			// The token is also passed to StartNew, so a cancellation issued before the task is
			// scheduled prevents Consume from running at all.
			_consumerTask = Task.Factory.StartNew(() => Consume(_consumerCancellationTokenSource.Token),
				_consumerCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);
		}
		
		/// <summary>
		/// Every response in the list gets the same time: elapsed milliseconds divided by the
		/// count, floored at 1 and rounded up. For example, 10 ms over 4 responses gives 2.5 and
		/// then 3, while 0 ms over 3 responses gives 1.
		/// </summary>
		private void SendResponses(List<IContentResponse> responses, int elapsedMilliseconds)
		{
			if (responses == null)
			{
				return;
			}
			var responseCount = responses.Count;
			if (responseCount == 0)
			{
				return;
			}
			var avgProcessingTime = (int) Math.Ceiling(Math.Max((double) elapsedMilliseconds/responseCount, 1));
			foreach (var response in responses)
			{
				// A missing connection string is replaced with this resolver's own, after a
				// warning.
				if (string.IsNullOrWhiteSpace(response.ConnectionString))
				{
					Log.Warn("The connection string of the responses should not be null, empty or white space.");
					response.ConnectionString = _connectionString;
				}

				response.EngineId = _engineId;
				response.Performance.ProcessingTime = avgProcessingTime;
				_responseDispatcher.SendResponse(response);
			}
		}

		/// <summary>
		/// Loops until cancelled. Each pass fetches one batch, then processes it request by
		/// request. Every error path either returns directly or closes the resolver and returns, so
		/// the loop ends on the first failure.
		/// </summary>
		private void Consume(CancellationToken cancToken)
		{
			var stopWatch = new Stopwatch();

			while (!cancToken.IsCancellationRequested)
			{
				// get the requests from the buffer
				List<IContentRequest> requestBatch;
				try
				{
					// This call can block until requests arrive. Cancelling the token makes it
					// throw OperationCanceledException, which ends the loop without a forced
					// close.
					requestBatch = _requestBuffer.GetRequestBatch(_requestExecutor.CurrentFilters, _maxBatchSize, cancToken);
				}
				catch (RequestBufferClosedException)
				{
					Log.DebugFormat("The request buffer for connection {0} is in closed state. Forcing close of resolver.", _connectionString);
					InternalClose(true);
					return;
				}
				catch (OperationCanceledException)
				{
					Log.DebugFormat("A resolver instance for connection {0} has been closed. Exiting Consume loop.", _connectionString);
					return;
				}
				catch (Exception ex)
				{
					Log.WarnFormat("Unexpected exception while calling RequestBuffer.GetRequestBatch method for connection {0} within Consume task. Forcing close of connection. ERROR: {1}", _connectionString, BuildExceptionString(ex));
					InternalClose(true);
					return;
				}

				// execute the requests to the navigator and process the results
				var requestIndex = 0;
				// requestIndex always points at the first request of the batch not yet processed.
				// The catch blocks rely on it to split processed from unprocessed requests.
				try
				{
					while (requestIndex < requestBatch.Count)
					{
						// Checked before each request, so a close stops work between requests
						// rather than after the whole batch.
						cancToken.ThrowIfCancellationRequested();

						stopWatch.Restart();
						_requestExecutor.Process(requestBatch[requestIndex]);
						stopWatch.Stop();

						SendResponses(_requestExecutor.Responses, (int)stopWatch.ElapsedMilliseconds);

						++requestIndex;

						// Worked example: a batch of 20 with MaxBatchSize 5 and a minimum of 10.
						// After the first request, 19 remain, giving 14 exceeding, and 14 > 10.
						// Indices 6 to 19 are reenqueued and removed, leaving exactly 5 requests
						// (1 to 5) for this resolver.
						if (_allowBatchWorkStealing)
						{
							var batchSize = _maxBatchSize;
							var numRemainingBatchRequests = requestBatch.Count - requestIndex;
							var exceedingBatchRequests = numRemainingBatchRequests - batchSize;

							if (exceedingBatchRequests > _minExceedingBatchRequestAllowed)
							{
								cancToken.ThrowIfCancellationRequested(); // No need to reenqueue the exceeding requests if this resolver has been closed; those will be received by other engine instances.

								var firstExceedingRequestIndex = requestBatch.Count - exceedingBatchRequests;
								if (Log.IsDebugEnabled)
								{
									Log.DebugFormat("Batch work stealing has been triggered on connection {0} ({1} exceeding batch requests allowed). {2} unprocessed request(s) out of {3} remaining batch request(s) will be reenqueued into the RequestBuffer.", _connectionString, _minExceedingBatchRequestAllowed, exceedingBatchRequests, numRemainingBatchRequests);
								}
								ReenqueueRequestsIntoRequestBuffer(requestBatch.GetRange(firstExceedingRequestIndex, exceedingBatchRequests)); // Reenqueue the target and all the following unprocessed batch requests.
								// Removing the reenqueued requests shrinks requestBatch.Count, so
								// the while condition stops before them.
								requestBatch.RemoveRange(firstExceedingRequestIndex, exceedingBatchRequests);							
							}
						}
					}
				}
				catch (OperationCanceledException)
				{	
					// Unprocessed requests from requestIndex onward go back to the buffer. The
					// resolver is not closed here, since the cancellation came from a close
					// already in progress.
					Log.DebugFormat("A content resolver on connection {0} has been closed. {1} unprocessed request(s) will be reenqueued into the RequestBuffer.", _connectionString, requestBatch.Count - requestIndex);
					ReenqueueRequestsIntoRequestBuffer(requestBatch.GetRange(requestIndex, requestBatch.Count - requestIndex)); // Reenqueue the target and all the following unprocessed batch requests.
					return;
				}
				catch (NavigatorOutdatedException) // MUST PRECEDE THE BaseNavigatorException CATCH!!! This exception derives from BaseNavigatorException.
				{
					// The navigator is not flagged as crashed on this path, so the forced close
					// still deletes the bookmark.
					Log.DebugFormat("A content resolver on connection {0} has been closed as obsolete due to metadata reload. {1} unprocessed request(s) will be reenqueued into the RequestBuffer.", _connectionString, requestBatch.Count - requestIndex);
					ReenqueueRequestsIntoRequestBuffer(requestBatch.GetRange(requestIndex, requestBatch.Count - requestIndex)); // Reenqueue the target and all the following unprocessed batch requests.
					InternalClose(true);
					return;
				}
				catch (BaseNavigatorException ex)
				{
					Log.WarnFormat("Navigator stuck or died on connection {0}, forcing close of resolver. {1} unprocessed request(s) will be reenqueued. ERROR: {2}", _connectionString, requestBatch.Count - requestIndex, BuildExceptionString(ex));
					// This flag makes InternalClose skip deleting the bookmark on the failed
					// navigator.
					_navigatorCrashed = true;
					// Only the request that triggered the failure is sent back through the
					// dispatcher as a requeue with RetriesAttempt incremented. The following
					// requests go to the buffer.
					ReenqueueRequestIntoRabbitMq(new List<IContentRequest> {requestBatch[requestIndex]} , true); // Increment RetriesAttempt.
					++requestIndex; // Skip causing request.
					ReenqueueRequestsIntoRequestBuffer(requestBatch.GetRange(requestIndex, requestBatch.Count - requestIndex)); // Reenqueue the following unprocessed batch requests.
					InternalClose(true);
					return;
				}
				catch (Exception ex)
				{
					Log.ErrorFormat("Unexpected exception while processing requests within Consume task of resolver on connection {0}. The processed request will be set as failed, while remaining {1} unprocessed request(s) will be reenqueued into the buffer. ERROR: {2}", _connectionString, requestBatch.Count - requestIndex - 1, BuildExceptionString(ex));
					_navigatorCrashed = true;
					// The triggering request is answered with a failure marked ShouldRetry =
					// false, so it is not requeued.
					ReturnFailureResponse(requestBatch[requestIndex], ex);
					++requestIndex; // Skip causing request.
					ReenqueueRequestsIntoRequestBuffer(requestBatch.GetRange(requestIndex, requestBatch.Count - requestIndex)); // Reenqueue the following unprocessed batch requests.
					InternalClose(true);
					return;
				}
			}
		}

		/// <summary>
		/// Node requests get a FailureContentNodeResponse; all other requests get a
		/// FailureContentResponse. Both carry the engine id and forbid retry.
		/// </summary>
		private void ReturnFailureResponse(IContentRequest request, Exception ex)
		{
			var requestAsNodeRequest = request as IContentNodeRequest;
			if (requestAsNodeRequest != null)
			{
				_responseDispatcher.SendResponse(new FailureContentNodeResponse(requestAsNodeRequest, ex)
				                                 {EngineId = EngineId, ShouldRetry = false});
			}
			else
			{
				_responseDispatcher.SendResponse(new FailureContentResponse(request, ex)
				                                 {
					                                 EngineId = EngineId,
					                                 ShouldRetry = false
				                                 });
			}
		}

		private void ReenqueueRequestIntoRabbitMq(List<IContentRequest> requests, bool incrementRetriesAttempt = false)
		{
			foreach (var requestToReenqueue in requests)
			{
				var requeueResponse = new RequeueResponse(requestToReenqueue) {EngineId = _engineId};
				if (incrementRetriesAttempt)
				{
					// Only the requeue response's metadata counter is raised; the request object
					// itself is passed to the constructor as received.
					requeueResponse.ResponseMetadata.RetriesAttempt += 1;
				}
				_responseDispatcher.SendResponse(requeueResponse);
			}
		}

		/// <summary>
		/// If the buffer is closed or throws, the same requests are sent as requeue responses
		/// instead, without incrementing retries.
		/// </summary>
		private void ReenqueueRequestsIntoRequestBuffer(List<IContentRequest> requests)
		{
			try
			{
				_requestBuffer.ReenqueueIntoRequestBuffer(requests);
			}
			catch (RequestBufferClosedException)
			{
				Log.DebugFormat("Failed to reenqueue since the RequestBuffer for connection {0} is in closed state. The request(s) will be reenqueued into RabbitMQ instead.", _connectionString);
				ReenqueueRequestIntoRabbitMq(requests);
			}
			catch (Exception ex)
			{
				Log.ErrorFormat("Unexpected exception while trying to reenqueue a request into the RequestBuffer for connection {0}. The request(s) will be reenqueued into RabbitMQ instead. ERROR: {1}", _connectionString, BuildExceptionString(ex));
				ReenqueueRequestIntoRabbitMq(requests);
			}
		}

		public void Close()
		{
			InternalClose(false);
		}

		/// <summary>
		/// Setting _closed first makes a repeat call return at once. It also makes Start throw
		/// afterwards.
		/// </summary>
		private void InternalClose(bool forced)
		{
			if (_closed) return;
			_closed = true;
			if (forced)
			{
				Log.InfoFormat("Forced to close a resolver for connection {0}.", _connectionString);
			}
			else
			{
				Log.DebugFormat("Closing a resolver for connection {0}.", _connectionString);
			}

			// With no consumer task, Start never ran and no bookmark exists, so only the navigator
			// is closed and the event is cleared.
			if (_consumerTask == null)
			{
				_navigator.Close();
				ResolverDisconnecting = null;
				return; // IF THE TASK WAS NULL THE REST OF THE CODE CANNOT BE REACHED !!!
			}

			// Cancellation is signalled first, so a waiting GetRequestBatch or the per-request
			// check can end the consumer loop.
			_consumerCancellationTokenSource.Cancel();
			try
			{
				// Every forced call in this class comes from inside Consume, which runs on
				// _consumerTask itself. Waiting on that task here would block forever, so this
				// path skips the wait and goes straight to the finally block.
				if (forced)
				{
					if (!_navigatorCrashed) _navigator.Filter(new DeleteBookmarkRequest(_noSelectionsBookmarkId));
					return;
				}
				Log.DebugFormat("Awaiting resolver consume task completition on connection {0}.", _connectionString);
				// A normal Close waits until Consume has returned, including reenqueuing its
				// unprocessed requests, before the bookmark is deleted and the navigator closed.
				Task.WaitAll(_consumerTask);
				Log.DebugFormat("Resolver consume task completed on connection {0}.", _connectionString);

				// NOTE: We cannot apply some sort of OnFinalized (using destructors) to release Garvovex.Engine.ConnectionId instances, 
				// since this Close() method might not be explicitly always called (in particular when CreateContentResolver fails).
				// In such cases Garvovex.Engine engine instances protrude the session close, hence causing future JaldaRex crashes.
				if (!_navigatorCrashed) _navigator.Filter(new DeleteBookmarkRequest(_noSelectionsBookmarkId)); // VERY IMPORTANT! Keeping this bookmark alive on Garvovex.Engine could crash the scheduler at successive runs on local docs.
			}
			catch (Exception ex)
			{
				Log.WarnFormat("Error while waiting consumer task and deleting navigator bookmark. ERROR: {0}", 
					BuildExceptionString(ex));
			}
			finally
			{
				// The navigator is closed on every path that reaches here, even when the wait or
				// the bookmark deletion threw.
				_navigator.Close();

				// Notify the mediator so it can remove us
				var ev = ResolverDisconnecting;
				// Subscribers are notified only on a forced close.
				if (forced && ev != null) ev(this, EventArgs.Empty);

				ResolverDisconnecting = null;
				// Task.Dispose throws on a task that has not completed. On the forced path the
				// consumer task is still the caller, so it is left undisposed.
				if (_consumerTask != null && _consumerTask.IsCompleted) _consumerTask.Dispose();
				_consumerCancellationTokenSource.Dispose();
			}
		}

		// --- PRIVATE MEMBERS ---
		private void ThrowIfClosed()
		{
			// Used by Start, so a closed resolver cannot be restarted.
			if (!_closed) return;

			var errMsg = string.Format("The content resolver for connection {0} has been closed.", _connectionString);
			Log.Error(errMsg);
			throw new InvalidOperationException(errMsg);
		}

		/// <summary>
		/// Produces the message and stack trace, then the inner exception and its stack trace when
		/// present. Deeper inner exceptions are not walked separately.
		/// </summary>
		private static string BuildExceptionString(Exception ex)
		{
			var strEx = new StringBuilder(ex.Message);
			strEx.AppendFormat(". Stack trace: {0}.", ex.StackTrace);
			if (ex.InnerException != null)
			{
				strEx.AppendFormat(" Inner exception: {0}. Inner stack trace: {1}.",
					ex.InnerException, ex.InnerException.StackTrace);
			}
			return strEx.ToString();
		}

		/// <summary>
		/// Any exception from the navigator is logged and turned into null, so callers must treat
		/// null as unknown.
		/// </summary>
		public DateTime? LastMetadataReloadTimestamp()
		{
			try
			{
				return _navigator.LastMetadataReloadTimestamp();
			}
			catch (Exception ex)
			{
				Log.WarnFormat("Unexpected exception while trying to get last metadata reload timestamp for connection {0}. ERROR: {1}", _connectionString, BuildExceptionString(ex));
				return null;
			}
		}

		/// <summary>
		/// Same contract as LastMetadataReloadTimestamp: any failure yields null.
		/// </summary>
		public DateTime? LastDocumentReloadTimestamp()
		{
			try
			{
				return _navigator.LastDocumentReloadTimestamp();
			}
			catch (Exception ex)
			{
				Log.WarnFormat("Unexpected exception while trying to get last document reload timestamp for connection {0}. ERROR: {1}", _connectionString, BuildExceptionString(ex));
				return null;
			}
		}
		
			/// <summary>
			/// Reads the navigator's StartupTimestamp property, returning null if that read throws.
			/// </summary>
			public DateTime? NavigatorStartupTimestamp()
		{
			try
			{
				return _navigator.StartupTimestamp;
			}
			catch (Exception ex)
			{
				Log.WarnFormat("Unexpected exception while trying to get navigator startup timestamp for connection {0}. ERROR: {1}", _connectionString, BuildExceptionString(ex));
				return null;
			}
		}
	}
}
