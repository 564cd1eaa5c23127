using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Engine.Consumer
{
	public class RequestBuffer : IRequestBuffer
	{
		private const int PriorityLevels = 11;

		private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

		private static readonly OldestRequestsFirstComparer OldestReqsFirstComparer = new OldestRequestsFirstComparer();

		private readonly NPLog _log = NPLogManager.GetLogger(typeof(RequestBuffer));

		private readonly IEngineResponseDispatcher _responseDispatcher;

		private readonly Guid _engineId;

		private readonly string _connectionString;

		private readonly object _requestBufferLock = new object();

		private readonly object _bufferFullEventLock = new object();

		private readonly object _bufferEmptyEventLock = new object();

		private readonly Dictionary<FilterSequence, List<ContentRequestWithArrivalTime>>[] _buffer = new Dictionary<FilterSequence, List<ContentRequestWithArrivalTime>>[PriorityLevels];

		private int _bufferFullWaiters;

		private int _bufferEmptyWaiters;

		private int _bufferedRequests;

		private int _bufferMaxSize;

		private bool _closed;

		public int MaxSize
		{
			get
			{
				// Do not add any code involving the consumer thread to avoid dead locks while shutting down.
				// (This code is called by RabbitMqMessageConsumer.ConsumeMessages).

				lock (_requestBufferLock)
				{
					return _bufferMaxSize;
				}
			}
		}

		public int Count
		{
			get
			{
				// Do not add any code involving the consumer thread to avoid dead locks while shutting down.
				// (This code is called by RabbitMqMessageConsumer.ConsumeMessages).

				lock (_requestBufferLock)
				{
					return _bufferedRequests;
				}
			}
		}

		public RequestBuffer(IEngineResponseDispatcher responseDispatcher, Guid engineId, String connectionString, Int32 initialBufferMaxSize)
		{
			if (responseDispatcher == null)
			{
				throw new ArgumentNullException("responseDispatcher", "The Engine response dispatcher can not be null.");
			}

			if (connectionString == null)
			{
				throw new ArgumentNullException("connectionString", "Connection can not be null.");
			}

			if (String.IsNullOrWhiteSpace(connectionString))
			{
				throw new ArgumentException("Connection can not be empty or white space.", "connectionString");
			}

			if (initialBufferMaxSize <= 0)
			{
				throw new ArgumentOutOfRangeException("initialBufferMaxSize", "Buffer's size should be strictly greater than zero.");
			}

			_responseDispatcher = responseDispatcher;
			_engineId = engineId;
			_connectionString = connectionString;

			// Set the buffer max size.
			_bufferMaxSize = initialBufferMaxSize;

			_bufferedRequests = 0;

			// Initialize the request buffer.
			for (var i = 0; i < PriorityLevels; i++)
			{
				_buffer[i] = new Dictionary<FilterSequence, List<ContentRequestWithArrivalTime>>();
			}

			_log.DebugFormat(
			                "Request buffer for connection {0} has been initialized. Max size is set to {1}.",
			                _connectionString,
			                _bufferMaxSize);
		}

		/// <summary>
		/// Sets the request buffer limits.
		/// </summary>
		/// <param name="bufferMaxSize">Maximum buffer size.</param>
		/// <param name="exceedingRequestsAllowed">If 0 then no action will be taken; if positive, specified amount of requests that exceed the maximum buffer size will be reenqueued in RabbitMQ trying to restore buffer's load so that the number of requests enqueued does not exceed the maximum buffer size by more than the allowed amount. If negative, the number of requests that exceed the maximum buffer size will be brought down to the maximum buffer size itself; for instance, if you pass -1 all requests that exceed the maximum buffer size will be reenqueued in RabbitMQ.</param>
		public void SetBufferLimits(Int32 bufferMaxSize, Int32 exceedingRequestsAllowed)
		{
			// Do not add any code involving the consumer thread to avoid dead locks while shutting down.
			// (The lock used in this method is used by RabbitMqMessageConsumer.ConsumeMessages).

			// Throw if the buffer is closed.
			ThrowIfClosed();

			// Check the buffer max size parameter (bufferMaxSize).
			if (bufferMaxSize <= 0)
			{
				throw new ArgumentOutOfRangeException("bufferMaxSize", "Buffer's size should be strictly greater than zero.");
			}

			// Check the exceeding requests allowed parameter.
			if (exceedingRequestsAllowed < RequestBufferLimits.DoNotRebalanceExceedingRequests)
			{
				// Bad value of exceedingRequestsAllowed, do not rebalance the exceeding requests.

				_log.WarnFormat(
				                "RequestBuffer's SetBufferLimits for connection {0}. Bad exceeding request allowed value ({1}). Rebalance not applied.",
				                _connectionString,
				                exceedingRequestsAllowed);

				exceedingRequestsAllowed = RequestBufferLimits.DoNotRebalanceExceedingRequests;
			}

			Int32 freeSlots;

			// The list containing the buffered requests that will be reenqueued into the RabbitMQ queue.
			var requestsToReenqueue = new List<IContentRequest>();

			// Buffer Lock {

			// WARNING: We should avoid methods that may rise exceptions holding the request buffer lock.
			lock (_requestBufferLock)
			{
				// Check again if the buffer is closed.
				ThrowIfClosed();

				// Optimization (if the values are unchanged don't do anything):
				if (_bufferMaxSize == bufferMaxSize && (exceedingRequestsAllowed == RequestBufferLimits.DoNotRebalanceExceedingRequests || _bufferedRequests - bufferMaxSize <= exceedingRequestsAllowed))
				{
					// No need to rebalance the request buffer.
					return;
				}

				// Order of calling methods/operations must be preserved.
				Int32 oldBufferMaxSize = _bufferMaxSize;
				// The new size must be stored before freeSlots and exceedingRequests are computed
				// from it; both can be negative, for example max 10 with 15 buffered gives
				// freeSlots -5 and exceeding 5.
				_bufferMaxSize = bufferMaxSize;
				freeSlots = _bufferMaxSize - _bufferedRequests;
				Int32 exceedingRequests = _bufferedRequests - _bufferMaxSize;

				// Check if the buffer is overloaded and if the user allowed us to apply a rebalance.
				if (exceedingRequestsAllowed != RequestBufferLimits.DoNotRebalanceExceedingRequests && exceedingRequests > exceedingRequestsAllowed)
				{
					// The buffer is overloaded, restart trying to restore its level of load.
					// We get the requests buffered in reverse order (so that we will be able to re-enqueue them back in the same order).
					requestsToReenqueue = InternalReduceBufferLoadGettingRequestsInReverseOrder(exceedingRequests);
					// All exceeding requests have been extracted, refresh the stats.
					exceedingRequests = freeSlots = 0;
				}

				// User notification:
				if (_log.IsDebugEnabled)
				{
					if (exceedingRequestsAllowed != RequestBufferLimits.DoNotRebalanceExceedingRequests)
					{
						_log.Debug(
						          String.Format(
						                       "RequestBuffer's SetBufferLimits for connection {0}. Stats: OldBufferMaxSize {1}, NewBufferMaxSize {2}, BufferedRequests {3}, FreeSlots {4}, ExceedingRequestsAllowed {5}, ExceedingRequests {6}, ExceedingRequestsToReenqueue {7}, CurrentBufferLoad {8:#0.000}%",
						                       _connectionString,
						                       oldBufferMaxSize,
						                       _bufferMaxSize,
						                       _bufferedRequests,
						                       freeSlots >= 0 ? freeSlots : 0,
						                       exceedingRequestsAllowed,
						                       exceedingRequests >= 0 ? exceedingRequests : 0,
						                       requestsToReenqueue.Count,
						                       (Double)_bufferedRequests * 100 / _bufferMaxSize));
					}
					else
					{
						_log.Debug(
						          String.Format(
						                       "RequestBuffer's SetBufferLimits for connection {0}. Stats: OldBufferMaxSize {1}, NewBufferMaxSize {2}, BufferedRequests {3}, FreeSlots {4}, ExceedingRequests (no rebalance) {5}, CurrentBufferLoad {6:#0.000}%",
						                       _connectionString,
						                       oldBufferMaxSize,
						                       _bufferMaxSize,
						                       _bufferedRequests,
						                       freeSlots >= 0 ? freeSlots : 0,
						                       exceedingRequests >= 0 ? exceedingRequests : 0,
						                       (Double)_bufferedRequests * 100 / _bufferMaxSize));
					}
				}
			}
			// }

			if (_bufferFullWaiters > 0 && freeSlots > 0)
			{
				// There are other threads waiting to enqueue new requests in the buffer and some space is available.
				lock (_bufferFullEventLock)
				{
					// One free slot lets through one producer; more slots wake everyone, and each
					// one rechecks space under the lock.
					if (freeSlots == 1)
					{
						// Wake up only one waiter thread so that other thread can go on pulsing the buffer full event lock.
						Monitor.Pulse(_bufferFullEventLock);
					}
					else
					{
						// There is more than one free slot. Wake up all waiter threads.
						Monitor.PulseAll(_bufferFullEventLock);
					}
				}
			}

			// Check if there are requests to reenqueue in RabbitMQ.
			if (requestsToReenqueue.Count == 0)
			{
				// No requests to reenqueue.
				return;
			}

			// The requests that need to be reenqueued were extracted in reverse order.
			// We need to reverse the requests to reenqueue so that we will re-enqueue them back in the same order as they were.
			requestsToReenqueue.Reverse();

			// Reenqueue the overflowing requests back in RabbitMQ.
			ReenqueueRequestIntoRabbitMq(requestsToReenqueue);

			if (_log.IsDebugEnabled)
			{
				_log.DebugFormat(
				                "RequestBuffer's SetBufferLimits for connection {0}. {1} request(s) previously contained in this request buffer has/have been reenqueued into RabbitMQ since the buffer was overloaded.",
				                _connectionString,
				                requestsToReenqueue.Count);
			}
		}

		/// <summary>
		/// Adds a request to the request buffer.
		/// </summary>
		/// <param name="request">The request to buffer.</param> 
		/// <param name="cancToken">The cancellation token.</param> 
		public void Add(IContentRequest request, CancellationToken cancToken)
		{
			// Check request.
			ValidateContentRequest(request);

			ThrowIfClosed();

			cancToken.ThrowIfCancellationRequested();

			// Consumer thread management {

			// Buffer Lock {

			// WARNING: We should avoid methods that may rise exceptions holding the request buffer lock.
			var requestBufferLockTaken = false;

			try
			{
				Monitor.Enter(_requestBufferLock, ref requestBufferLockTaken);

				// Check again if the buffer is closed.
				ThrowIfClosed();

				// Check again the cancellation token.
				cancToken.ThrowIfCancellationRequested();

				// A fired token pulses the buffer-full lock so a thread blocked in Monitor.Wait
				// wakes and sees the cancellation instead of sleeping until space frees up;
				// disposing the registration stops the callback once this thread no longer waits.
				using (cancToken.Register(InternalForcedPulseAllBufferFullEventLock))
				{
					// Check if there's enough space in the buffer.
					while (_bufferedRequests >= _bufferMaxSize)
					{
						ThrowIfClosed();

						cancToken.ThrowIfCancellationRequested();

						// The buffer is full, start waiting.
						Interlocked.Increment(ref _bufferFullWaiters);

						try
						{
							// The event lock is taken before the request buffer lock is released,
							// so a pulse sent by a thread that frees space cannot slip in between
							// the release and the Wait and be lost.
							lock (_bufferFullEventLock)
							{
								// Release the request buffer lock held by this thread so that other threads can make space in the buffer.
								Monitor.Exit(_requestBufferLock);
								// Cleared right after the exit so the finally block does not exit
								// a lock this thread no longer owns if the cancellation check
								// below throws.
								requestBufferLockTaken = false;

								cancToken.ThrowIfCancellationRequested();

								// Wait until someone tells us there's some space in the request buffer.
								Monitor.Wait(_bufferFullEventLock);
							}

							cancToken.ThrowIfCancellationRequested();

							// Wait finished, reacquire the request buffer lock to check if there's some space in the request buffer (this thread can wake up unexpectedly or because the cancellation token fired).
							Monitor.Enter(_requestBufferLock, ref requestBufferLockTaken);
						}
						finally
						{
							// Runs on every exit path, including cancellation, so the waiter count
							// that decides whether producers pulse stays exact.
							Interlocked.Decrement(ref _bufferFullWaiters);
						}
					}
				}

				ThrowIfClosed();

				cancToken.ThrowIfCancellationRequested();

				// There's enough space in the buffer, add the new request at the end of the request collection with the same Filter.
				List<ContentRequestWithArrivalTime> requests;

				if (_buffer[request.Priority].TryGetValue(request.Filter, out requests))
				{
					// A request list with requests with the same Filter is already contained into the buffer, add up the requests there.
					requests.Add(new ContentRequestWithArrivalTime(request));
				}
				else
				{
					// No requests with this Filter has been buffered so far, create a list and add it in the buffer.
					_buffer[request.Priority].Add(request.Filter, new List<ContentRequestWithArrivalTime> { new ContentRequestWithArrivalTime(request) });
				}

				// Increment the counter of the requests buffered.
				_bufferedRequests++;
			}
			finally
			{
				if (requestBufferLockTaken)
				{
					Monitor.Exit(_requestBufferLock);
				}
			}
			// }
			// }

			// Check if there are other threads waiting for buffer entries (buffer empty).
			if (_bufferEmptyWaiters == 0)
			{
				// No wake-up needed, return.
				return;
			}

			// Some threads are waiting for buffer entries.
			lock (_bufferEmptyEventLock)
			{
				// One request was added, so one consumer is enough; waking more would only send
				// them back to sleep.
				Monitor.Pulse(_bufferEmptyEventLock); // Note: Pulse instead of PulseAll because we enqueued only one request.
			}
		}

		/// <summary>
		/// Re-enqueues in the request buffer the content requests stored in the specified list.
		/// </summary>
		/// <param name="requests">The IContentRequests to re-enqueue in the request buffer.</param>
		/// <exception cref="ArgumentNullException"><paramref name="requests"/> is null.</exception>
		public void ReenqueueIntoRequestBuffer(List<IContentRequest> requests)
		{
			// Do not add any code involving the consumer thread to avoid dead locks while shutting down.
			// (This code is called by RabbitMqMessageConsumer.ConsumeMessages).

			if (requests == null)
			{
				throw new ArgumentNullException("requests", "The request list to reenqueue in RequestBuffer cannot be null.");
			}

			// Take the request buffer lock to avoid to add new (un-waited) requests to the buffer while sending the requests over to the buffer.

			var requestCount = requests.Count;

			// An empty list returns early so it does not pulse any consumer.
			if (requestCount == 0)
			{
				return;
			}

			// All requests are checked before the lock is taken, so a bad entry throws before any
			// request is inserted and the buffer is never half-filled.
			foreach (var request in requests)
			{
				ValidateContentRequest(request);
			}

			ThrowIfClosed();

			lock (_requestBufferLock)
			{
				// Check again if the buffer is closed.
				ThrowIfClosed();

				List<ContentRequestWithArrivalTime> requestsWithSameFilter;

				// Put the requests inside the buffer.
				foreach (var request in requests)
				{
					if (_buffer[request.Priority].TryGetValue(request.Filter, out requestsWithSameFilter))
					{
						requestsWithSameFilter.Add(new ContentRequestWithArrivalTime(request));
					}
					else
					{
						_buffer[request.Priority].Add(request.Filter, new List<ContentRequestWithArrivalTime> { new ContentRequestWithArrivalTime(request) });
					}
				}

				// Increment the counter of requests currently being buffered.
				_bufferedRequests += requestCount;
			}

			// Check if there are other threads waiting for buffer entries (buffer empty).
			if (_bufferEmptyWaiters == 0)
			{
				// No wake-up needed, return.
				return;
			}

			// Some threads are waiting for buffer entries.
			lock (_bufferEmptyEventLock)
			{
				// One request wakes one consumer; several wake all, since a single batch may not
				// take them all.
				if (requestCount == 1)
				{
					// Only one request added in the request buffer, wake up one consumer thread so that some other thread can acquire the _bufferEmptyEventLock.
					Monitor.Pulse(_bufferEmptyEventLock);
				}
				else
				{
					// More than one request added in the request buffer, wake up all the consumer threads.
					Monitor.PulseAll(_bufferEmptyEventLock);
				}
			}
		}

		/// <summary>
		/// Gets a batch of requests extracting them from the request buffer; a batch is composed of requests having the same Filter as the preferred FilterSequence first, then all the remaining requests in the buffer by priority (starting the high priority ones) and age (starting from most vetusty requests) limiting the batch size eventually.
		/// </summary>
		/// <param name="preferredFilterSeq">The preferred FilterSequence; requests to extract from the request buffer having the same preferred FilterSequence will also be put in the batch even if there are older requests with other, different, preferred FilterSequences.</param>
		/// <param name="maxBatchSize">The maximum size of the batch to get.</param>
		/// <param name="cancToken">The cancellation token.</param>
		/// <exception cref="ArgumentNullException"><paramref name="preferredFilterSeq"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maxBatchSize"/> is less or equal to zero.</exception>
		/// <exception cref="ArgumentException"><paramref name="preferredFilterSeq"/> is void.</exception>
		public List<IContentRequest> GetRequestBatch(FilterSequence preferredFilterSeq, Int32 maxBatchSize, CancellationToken cancToken)
		{
			// Check arguments.
			if (preferredFilterSeq == null)
			{
				throw new ArgumentNullException("preferredFilterSeq", "The preferred FilterSequence can not be null.");
			}

			if (maxBatchSize <= 0)
			{
				throw new ArgumentOutOfRangeException("maxBatchSize", "The max batch size should be strictly greater than zero.");
			}

			if (preferredFilterSeq.IsVoid)
			{
				throw new ArgumentException("The preferred FilterSequence is void.", "preferredFilterSeq");
			}

			var result = new List<ContentRequestWithArrivalTime>();

			// The preferred filter (see private method GetRequestBatchWithGivenPreferredFilterSeq for more information about preferred filter).
			FilterSequence preferredFilter = null;

			var remaining = maxBatchSize;

			Int32 freeSlots;

			ThrowIfClosed();

			cancToken.ThrowIfCancellationRequested();

			// Consumer thread management.
			// Buffer Lock {

			// WARNING: We should avoid methods that may rise exceptions holding the request buffer lock.
			var requestBufferLockTaken = false;

			try
			{
				Monitor.Enter(_requestBufferLock, ref requestBufferLockTaken);

				ThrowIfClosed();

				cancToken.ThrowIfCancellationRequested();

				// A fired token pulses the buffer-empty lock so consumers blocked in Wait can
				// leave through the cancellation checks.
				using (cancToken.Register(InternalForcedPulseAllBufferEmptyEventLock))
				{
					// Check if there are requests in the buffer.
					while (_bufferedRequests == 0)
					{
						ThrowIfClosed();

						cancToken.ThrowIfCancellationRequested();

						// No requests in the buffer, start waiting.
						Interlocked.Increment(ref _bufferEmptyWaiters);

						try
						{
							// Buffer Empty Event Lock {
							lock (_bufferEmptyEventLock)
							{
								// Release the request buffer lock held by this thread so that other threads can insert requests in the buffer.
								Monitor.Exit(_requestBufferLock);
								// Cleared right after the exit so the finally block never releases
								// a lock this thread no longer owns.
								requestBufferLockTaken = false;

								cancToken.ThrowIfCancellationRequested();

								// Wait until someone tells us that there are some request in the buffer.
								Monitor.Wait(_bufferEmptyEventLock);
							}
							// }

							cancToken.ThrowIfCancellationRequested();

							// Wait finished, reacquire the request buffer lock to check if there are some requests in the buffer (this thread can wake up unexpectedly or because the cancellation token fired).
							Monitor.Enter(_requestBufferLock, ref requestBufferLockTaken);
						}
						finally
						{
							Interlocked.Decrement(ref _bufferEmptyWaiters);
						}
					}
				}

				ThrowIfClosed();

				cancToken.ThrowIfCancellationRequested();

				/*
				 * There is at least one request in the buffer. 
				 * We need to extract prioritizing higher-priority requests in the buffer.
				 * Requests can be extracted starting from the top priority level (the independent loop that follows allows to change the preferred FilterSequence to extract requests with the same preferred FilterSequence - the same priority level) to the bottom level (e.g. priority=10 down to priority=0) or use the same FilterSequence within a priority level (but only if used as preferred filter).
				 */

				// Extract requests from the request buffer.
				for (var currentPriorityLevel = PriorityLevels - 1; currentPriorityLevel >= 0 && remaining > 0; currentPriorityLevel--)
				{
					if (_buffer[currentPriorityLevel].Count == 0)
					{
						// No requests at this priority level.
						continue;
					}

					if (preferredFilter == null)
					{
						// There's no preferred filter yet, this must be the first iteration, set the preferred filter and grab requests having the same filter as the preferred one from the request buffer.
						List<ContentRequestWithArrivalTime> requestsWithSpecifiedFilter;

						// The caller's filter is only looked for at the highest non-empty level;
						// if it is absent there, the filter of the oldest request at that level is
						// used instead and the caller's filter is not searched for further down.
						if (_buffer[currentPriorityLevel].TryGetValue(preferredFilterSeq, out requestsWithSpecifiedFilter))
						{
							// Set the preferred filter.
							preferredFilter = preferredFilterSeq;

							// Found preferred filter.
							if (requestsWithSpecifiedFilter.Count <= remaining)
							{
								// The requests that have the preferred filter fit the batch size.
								// Add these request to the batch returned from this method (Count <= remaining).
								result.AddRange(requestsWithSpecifiedFilter);

								// Remove the requests from the request buffer.
								_buffer[currentPriorityLevel].Remove(preferredFilterSeq);
							}
							else
							{
								// The requests that have the preferred filter have been truncated to the rest of the maximum batch size.
								// Put only the number of remaining requests that can fit the batch (Count > remaining).
								result.AddRange(requestsWithSpecifiedFilter.GetRange(0, remaining));

								// Remove just the entries selected from the buffer.
								requestsWithSpecifiedFilter.RemoveRange(0, remaining);
							}
						}
						else
						{
							// No requests with the preferred filter in the buffer, use the filter from the oldest request.

							// Find the request list where the request to put in the result batch belongs.
							var filterSeqAndRequests = InternalFindFilterSeqWithOldestRequest(currentPriorityLevel);

							// Set the preferred filter.
							preferredFilter = filterSeqAndRequests.Key;

							// List containing the oldest requests (having the preferred filter).
							var requestsWithOldestPreferredFilterMatch = filterSeqAndRequests.Value;

							if (requestsWithOldestPreferredFilterMatch.Count <= remaining)
							{
								// The requests having the oldest filter fit the batch size.
								// Add these requests to the batch returned from this method (Count <= remaining).
								result.AddRange(requestsWithOldestPreferredFilterMatch);

								// Remove the requests from the request buffer.
								_buffer[currentPriorityLevel].Remove(preferredFilter);
							}
							else
							{
								// The requests that have the preferred filter have been truncated to the rest of the maximum batch size.
								// Put only the number of remaining requests that can fit the batch (Count > remaining).
								result.AddRange(requestsWithOldestPreferredFilterMatch.GetRange(0, remaining));

								// Remove just the entries selected from the buffer.
								requestsWithOldestPreferredFilterMatch.RemoveRange(0, remaining);
							}
						}
					}
					else
					{
						// Use the preferred filter we have as long as we can to extract requests from the next priority level.
						List<ContentRequestWithArrivalTime> requestsWithPreferredFilter;

						if (!_buffer[currentPriorityLevel].TryGetValue(preferredFilter, out requestsWithPreferredFilter))
						{
							// No entries with the preferred filter, nothing to do, ignore this priority level and move to the next one.
							continue;
						}

						// Found entries with the preferred filter.
						if (requestsWithPreferredFilter.Count <= remaining)
						{
							// The requests that have the preferred filter fit the batch size.
							// Add these requests to the batch returned from this method (Count <= remaining).
							result.AddRange(requestsWithPreferredFilter);

							// Remove the requests from the request buffer.
							_buffer[currentPriorityLevel].Remove(preferredFilter);
						}
						else
						{
							// The requests that have the preferred filter have been truncated to the rest of the maximum batch size.
							// Put only the number of remaining requests that can fit the batch (Count > remaining).
							result.AddRange(requestsWithPreferredFilter.GetRange(0, remaining));

							// Remove just the entries selected from the buffer.
							requestsWithPreferredFilter.RemoveRange(0, remaining);
						}
					}

					// Calculate remaining slots left in the request batch returned.
					remaining = maxBatchSize - result.Count;
				}

				// Refresh the stats.
				_bufferedRequests -= result.Count;
				freeSlots = _bufferMaxSize - _bufferedRequests;

				// User notification.
				if (_log.IsDebugEnabled)
				{
					_log.Debug(
					          String.Format(
					                       "RequestBuffer's GetRequestBatch for connection {0}. Stats: BufferedRequestsAfterGetRequestBatch {1}, ReturnedBatchSize {2}, MaxBatchSize {3}, BatchLoad {4:#0.000}%",
					                       _connectionString,
					                       _bufferedRequests,
					                       result.Count,
					                       maxBatchSize,
					                       (Double)result.Count * 100 / maxBatchSize));
				}
			}
			finally
			{
				if (requestBufferLockTaken)
				{
					Monitor.Exit(_requestBufferLock);
				}
			}
			// }

			// End consumer thread management.

			if (_bufferFullWaiters == 0 || freeSlots <= 0)
			{
				// No threads waiting to enqueue new requests or buffer full, return.
				return new List<IContentRequest>(result.Select(req => req.ContentRequest));
			}

			// There are other threads waiting to enqueue new requests in the buffer.
			var requestsObtained = result.Count;

			lock (_bufferFullEventLock)
			{
				// With only one free slot or one request taken, a single producer can go on;
				// waking all would make the rest loop back to Wait.
				if (freeSlots == 1 || requestsObtained == 1)
				{
					// Wake up only one waiter thread so that other thread can go on pulsing the buffer full event lock.
					Monitor.Pulse(_bufferFullEventLock);
				}
				else
				{
					// More than one free slot. Wake up all threads.
					Monitor.PulseAll(_bufferFullEventLock);
				}
			}

			return new List<IContentRequest>(result.Select(req => req.ContentRequest));
		}

		/// <summary>
		/// Finds the FilterSeq that is matched by the oldest request belonging to the specified priority level.
		/// </summary>
		/// <param name="priorityIdx">The priority level to search.</param>
		/// <returns>The KeyValuePair&lt;FilterSequence, List&lt;IContentRequest&gt;&gt; representing the list of requests having the same FilterSequence. All list elements have the same FilterSequence.</returns>
		private KeyValuePair<FilterSequence, List<ContentRequestWithArrivalTime>> InternalFindFilterSeqWithOldestRequest(Int32 priorityIdx)
		{
			// Initialize the result.
			var result = _buffer[priorityIdx].First();

			// Find the FilterSequence whose first request is the oldest.
			foreach (var filterSeqReqSeqPair in _buffer[priorityIdx])
			{
				// Each list is appended in arrival order, so element 0 is the oldest of its
				// filter; comparing first elements is enough to find the oldest request at the
				// level.
				if (filterSeqReqSeqPair.Value[0].RequestArrivalTime < result.Value[0].RequestArrivalTime)
				{
					result = filterSeqReqSeqPair;
				}
			}

			return result;
		}

		private void ValidateContentRequest(IContentRequest request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request", "Request can not be null.");
			}

			if (request.ConnectionString == null)
			{
				throw new ArgumentException("Request's connection string can not be null.", "request");
			}

			if (String.IsNullOrWhiteSpace(request.ConnectionString))
			{
				throw new ArgumentException("Request's connection string can not be empty or white space.", "request");
			}

			if (request.ConnectionString != _connectionString)
			{
				throw new ArgumentException(string.Format("Request's connection string {0} is not valid for request buffer instance for connection {1}.", request.ConnectionString, _connectionString), "request");
			}

			if (request.Filter == null)
			{
				throw new ArgumentException("Request's FilterSequence can not be null.", "request");
			}

			if (request.Filter.IsVoid)
			{
				throw new ArgumentException("Request's FilterSequence can not be void.", "request");
			}

			// Check priority.
			if (request.Priority < 0)
			{
				_log.WarnFormat("Request's priority was {0}. It will be set to 0 (lowest priority).", request.Priority);

				request.Priority = 0;
			}
			else if (request.Priority >= PriorityLevels)
			{
				_log.WarnFormat("Request's priority was {0}. It will be set to {1} (highest priority).", request.Priority, PriorityLevels - 1);

				request.Priority = PriorityLevels - 1;
			}
		}

		public void Close()
		{
			// Fast path read without the lock; the check is repeated under the lock so two
			// concurrent calls cannot both drain the buffer.
			if (_closed)
			{
				// The request buffer is already closed.
				return;
			}

			List<IContentRequest> requests;

			// Buffer Lock {

			// WARNING: We should avoid methods that may rise exceptions holding the request buffer lock.
			lock (_requestBufferLock)
			{
				// Check again if the buffer has been closed.
				if (_closed)
				{
					// The request buffer is already closed.
					return;
				}

				_log.DebugFormat("Closing request buffer for connection {0}.", _connectionString);

				// Get the buffered requests (sorted) and clear the buffer.
				requests = InternalGetBufferedRequestsSortedAndClearTheBuffer();

				// Set the closed flag.
				_closed = true;
			}
			// }

			// Wake up waiting threads...
			if (_bufferEmptyWaiters > 0)
			{
				// There are consumer threads waiting for buffer entries.
				_log.DebugFormat("Calling Monitor.PulseAll on BufferEmptyEventLock for request buffer for connection {0} due to request buffer closure.", _connectionString);

				// Wake up all waiters so that they can avoid waiting for entries since the buffer has been closed.
				lock (_bufferEmptyEventLock)
				{
					Monitor.PulseAll(_bufferEmptyEventLock);
				}
			}

			if (_bufferFullWaiters > 0)
			{
				_log.DebugFormat("Calling Monitor.PulseAll on BufferFullEventLock for request buffer for connection {0} due to request buffer closure.", _connectionString);

				// There are threads waiting to enqueue some request in the buffer.
				// Wake up all waiters so that they can avoid enqueueing requests since the buffer has been closed.
				lock (_bufferFullEventLock)
				{
					Monitor.PulseAll(_bufferFullEventLock);
				}
			}

			// Check if there are requests to reenqueue in RabbitMQ.
			if (requests.Count == 0)
			{
				// No requests buffered, the buffer is empty.
				_log.DebugFormat("The request buffer for connection {0} has been closed successfully. There were no requests to reenqueue (the buffer was empty).", _connectionString);

				return;
			}

			// Reenqueue requests back in RabbitMQ.
			ReenqueueRequestIntoRabbitMq(requests);

			_log.DebugFormat("The request buffer for connection {0} has been closed successfully. {1} request(s) previously contained in this request buffer has/have been reenqueued into RabbitMQ due to request buffer closure.", _connectionString, requests.Count);
		}

		private void ThrowIfClosed()
		{
			if (_closed)
			{
				throw new RequestBufferClosedException(string.Format("The request buffer for connection {0} is in closed state.", _connectionString));
			}
		}

		/// <summary>
		/// Gets the buffered requests and clear the buffer, sorting the buffered requests from the most vetusty to the youngest ones.
		/// </summary>
		private List<IContentRequest> InternalGetBufferedRequestsSortedAndClearTheBuffer()
		{
			if (_bufferedRequests == 0)
			{
				// No requests to reenqueue: the buffer is empty.
				return new List<IContentRequest>();
			}

			// The list of the content requests buffered, sorted from the oldest to the youngest.
			var result = new List<IContentRequest>(_bufferedRequests);

			// Get the buffered requests and sort them (starting from the end i.e. by priority starting from the higher one).
			for (var priorityLevel = PriorityLevels - 1; priorityLevel >= 0; priorityLevel--)
			{
				if (_buffer[priorityLevel].Count == 0)
				{
					// No requests at this priority level, move to the next one.
					continue;
				}

				// Requests from all filters at one level are merged and sorted by arrival, so the
				// requeue order follows priority first (high to low), then age within each level.
				var buffer = new List<ContentRequestWithArrivalTime>(_buffer[priorityLevel].Values.SelectMany(requests => requests));

				buffer.Sort(OldestReqsFirstComparer);

				result.AddRange(buffer.Select(reqWithTimestamp => reqWithTimestamp.ContentRequest));

				// Clear the buffer data.
				_buffer[priorityLevel] = new Dictionary<FilterSequence, List<ContentRequestWithArrivalTime>>();
			}

			// Clear the buffer data.
			_bufferedRequests = 0;

			return result;
		}

		/// <summary>
		/// Re-balance request buffer load getting requests that arrived later starting from the lowest priority level.
		/// </summary>
		/// <param name="requestsToReenqueIntoRabbitMq">Number of requests to get from the buffer.</param>
		/// <returns>The list of requests extracted from the buffer in most recent requests first order.</returns>
		private List<IContentRequest> InternalReduceBufferLoadGettingRequestsInReverseOrder(Int32 requestsToReenqueIntoRabbitMq)
		{
			// Removal starts at priority 0 and, within a level, always takes the most recent
			// request of any filter, so the newest low-priority work is given back first.
			var requestsToProcess = requestsToReenqueIntoRabbitMq;
			// Requests obtained in reverse order.
			var requestsObtained = new List<IContentRequest>(requestsToProcess);

			// (Re)balancing loop.
			for (var currentLevel = 0; currentLevel < PriorityLevels && requestsToProcess > 0; currentLevel++)
			{
				// Priority lists are already organized by Filter, no need to re-aggregate them by filter (e.g. already aggregated by the filter previously).
				// The request buffers are organized as follows: for each priority level we have a list of pairs where the first element is the Filter and the second one is the list of requests having that filter.
				// The filters with the same level of priority are aggregated.
				if (_buffer[currentLevel].Count == 0)
				{
					// No requests at this priority level.
					continue;
				}

				// Extract the later inserted requests for each filter.
				var youngestRequestsWithDifferentFilter = new List<ContentRequestWithArrivalTime>(_buffer[currentLevel].Count);

				foreach (var requestsWithSpecifiedFilter in _buffer[currentLevel].Values)
				{
					// This priority level list is already aggregated by filter, add the most recent request having the specified filter in the list.
					youngestRequestsWithDifferentFilter.Add(requestsWithSpecifiedFilter[requestsWithSpecifiedFilter.Count - 1]);
				}

				// Sort the youngest requests from the older to the younger one.
				youngestRequestsWithDifferentFilter.Sort(OldestReqsFirstComparer);

				// Runs at least once because the level was checked to be non-empty; it stops when
				// the quota is met or the level is emptied, then moves up one priority level.
				do
				{
					// Extract the youngest request having the filter.
					var youngestRequest = youngestRequestsWithDifferentFilter[youngestRequestsWithDifferentFilter.Count - 1].ContentRequest;

					// Put the youngest request in the list to return.
					requestsObtained.Add(youngestRequest);

					// Discard the youngest request having the actual filter.
					youngestRequestsWithDifferentFilter.RemoveAt(youngestRequestsWithDifferentFilter.Count - 1);

					// Extract the youngest request with the actual filter.
					var requestsWithSpecifiedFilter = _buffer[currentLevel][youngestRequest.Filter];

					// Also remove the selected request from the request buffer.
					if (requestsWithSpecifiedFilter.Count > 1)
					{
						// There are more requests having the same filter.
						requestsWithSpecifiedFilter.RemoveAt(requestsWithSpecifiedFilter.Count - 1);

						// Discard the request, replace it with the next most recent request having the same filter.
						var insertIndex = youngestRequestsWithDifferentFilter.BinarySearch(requestsWithSpecifiedFilter[requestsWithSpecifiedFilter.Count - 1], OldestReqsFirstComparer);

						// Position found for the request having the same filter, insert it without changing the "aggregate orderign" of the list (we will get next young requests later).
						youngestRequestsWithDifferentFilter.Insert(insertIndex >= 0 ? insertIndex + 1 : ~insertIndex, requestsWithSpecifiedFilter[requestsWithSpecifiedFilter.Count - 1]);
					}
					else
					{
						// This entry is the last request having the actual filter, remove it from the buffer.
						_buffer[currentLevel].Remove(youngestRequest.Filter);
					}

					// One element extracted, decrement the counter.
					requestsToProcess--;
				}
				while (requestsToProcess > 0 && _buffer[currentLevel].Count > 0);
			}

			// Refresh the requests in the request buffer.
			_bufferedRequests -= requestsObtained.Count;

			return requestsObtained;
		}

		/// <summary>
		/// Re-enqueues the specified requests into RabbitMQ.
		/// </summary>
		/// <param name="requests">The list of ContentRequests to re-enqueue in RabbitMQ.</param>
		private void ReenqueueRequestIntoRabbitMq(List<IContentRequest> requests)
		{
			foreach (var req in requests)
			{
				var response = new RequeueResponse(req)
				{
					EngineId = _engineId
				};

				_responseDispatcher.SendResponse(response);
			}
		}

		private void InternalForcedPulseAllBufferFullEventLock()
		{
			// Called from a cancellation callback, which can run on another thread; a stale zero
			// only means any waiters are woken by the next pulse.
			if (_bufferFullWaiters == 0)
			{
				// No waiters, return.
				return;
			}

			_log.DebugFormat("Called Monitor.PulseAll on BufferFullEventLock of request buffer for connection {0} due to the fire of a cancellation token.", _connectionString);

			lock (_bufferFullEventLock)
			{
				Monitor.PulseAll(_bufferFullEventLock);
			}
		}

		private void InternalForcedPulseAllBufferEmptyEventLock()
		{
			if (_bufferEmptyWaiters == 0)
			{
				// No waiters, return.
				return;
			}

			_log.DebugFormat("Called Monitor.PulseAll on BufferEmptyEventLock of request buffer for connection {0} due to the fire of a cancellation token.", _connectionString);

			lock (_bufferEmptyEventLock)
			{
				Monitor.PulseAll(_bufferEmptyEventLock);
			}
		}

		#region Nested Types

		private class ContentRequestWithArrivalTime
		{
			private readonly Int64 _requestArrivalTime;
			private readonly IContentRequest _contentRequest;

			public IContentRequest ContentRequest
			{
				get
				{
					return _contentRequest;
				}
			}

			public Int64 RequestArrivalTime
			{
				get
				{
					return _requestArrivalTime;
				}
			}

			public ContentRequestWithArrivalTime(IContentRequest contentRequest)
			{
				_contentRequest = contentRequest;
				// Arrival time comes from one process-wide monotonic Stopwatch, so ticks can be
				// compared across all buffers and are not affected by wall-clock changes.
				_requestArrivalTime = Stopwatch.ElapsedTicks;
			}
		}

		private class OldestRequestsFirstComparer : IComparer<ContentRequestWithArrivalTime>
		{
			public Int32 Compare(ContentRequestWithArrivalTime x, ContentRequestWithArrivalTime y)
			{
				if (x.RequestArrivalTime < y.RequestArrivalTime)
				{
					return -1;
				}

				// Reached only when x is not earlier than y, so this holds exactly when both
				// arrival times are equal; BinarySearch and Sort rely on this returning 0 for
				// ties.
				if (x.RequestArrivalTime <= y.RequestArrivalTime)
				{
					return 0;
				}

				return 1;
			}
		}

		#endregion
	}
}
