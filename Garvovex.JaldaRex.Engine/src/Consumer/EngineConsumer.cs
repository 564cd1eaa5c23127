using EasyNetQ;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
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
	/// This class is a singleton per engine. It represents the whole engine so from a component perspective it is the entry point (together with the IEngine implementation).
	/// It manages the data structures and behavior related to the set of resolvers for the various connections to various QView documents.
	/// </summary>
	public class EngineConsumer : IEngineConsumer
	{
		private static readonly NPLog Log = NPLogManager.GetLogger(typeof(EngineConsumer));

		/// <summary>
		/// With this 3500 ms period, a pass taking 3000 ms sleeps 500 ms, but the sleep is floored
		/// at 1000 ms, so a 3000 ms pass sleeps 1000.
		/// </summary>
		private const int EngineMinFeedbackLoopPeriodMs = 3500;

		private readonly object _engineConsumerLock = new object();

		private readonly IContentResolutionRabbitTopology _topology;
		private readonly IResolverWorkingTokenManager _resolverWorkingTokenManager;
		private readonly IConnectionResolversFactory _connectionResolversFactory;

		private IDisposable _allocationMapSubscription;
		private DateTime _lastAllocationMapTimestamp;
		private Dictionary<string, IConnectionResolvers> _activeConnectionResolvers = new Dictionary<string, IConnectionResolvers>();
		private List<Tuple<Task, IConnectionResolvers>> _closingConnectionResolvers = new List<Tuple<Task, IConnectionResolvers>>();

		private bool _started;
		private CancellationTokenSource _feedbackLoopCts;
		private Task _feedBackLoopTask;

		public EngineConsumer(Options options, IContentResolutionRabbitTopology topology, IConnectionResolversFactory connectionResolversFactory)
		{
			if (options == null)
			{
				throw new ArgumentNullException(nameof(options), "options cannot be null");
			}

			if (topology == null)
			{
				throw new ArgumentNullException("topology", "Resolution RabbitMQ topology cannot be null");
			}

			if (connectionResolversFactory == null)
			{
				throw new ArgumentNullException("connectionResolversFactory", "Connection resolvers factory cannot be null");
			}
			this._topology = topology;
			// One token manager is shared by every connection's resolvers, so the counts in
			// options limit the whole engine, not each connection.
			this._resolverWorkingTokenManager = new ResolverWorkingTokenManager(options.ConnectingResolversCount, options.ResolversCount);
			this._connectionResolversFactory = connectionResolversFactory;
		}

		#region properties

		public Guid EngineId { get; private set; }

		#endregion properties

		public void Start(Guid engineId)
		{
			// Unlocked check for the common case; it is repeated under the lock because two
			// callers can both pass it.
			if (this._started)
			{
				Log.Warn("Engine consumer already started");
				return;
			}

			lock (_engineConsumerLock)
			{
				if (this._started)
				{
					Log.Warn("Engine consumer already started");
					return;
				}

				Log.Info("Starting Engine Consumer");

				this.EngineId = engineId;
				// Allocation maps can arrive as soon as this registers, but
				// OnAllocationMapReceived ignores them until _started is set below.
				this._allocationMapSubscription = this._topology.RegisterEngineForAllocationMappings(this.EngineId, (msg, info) => this.OnAllocationMapReceived(msg.Body));

				_feedbackLoopCts = new CancellationTokenSource();
				_feedBackLoopTask = Task.Factory.StartNew(() => ConnectionStatusesFeedbackLoop(_feedbackLoopCts.Token), _feedbackLoopCts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Current);

				_started = true;
			}

			Log.Info("Engine Consumer started successfully");
		}

		/// <summary>
		/// Dispose allocated resources.
		/// </summary>
		/// <returns></returns>
		public void Stop()
		{
			if (!this._started)
			{
				Log.Warn("Stop - Engine consumer not started yet");
				return;
			}

			List<Task> tasks;
			CancellationTokenSource tokenSource;
			int numberOfPendingClosureOperations;
			lock (_engineConsumerLock)
			{
				if (!this._started)
				{
					Log.Warn("Stop - Engine consumer not started yet");
					return;
				}

				Log.Info("Stopping Engine consumer");

				// The subscription is disposed first so no new map can be applied while resolvers
				// are being closed.
				this._allocationMapSubscription.Dispose();

				_feedbackLoopCts.Cancel();
				tokenSource = _feedbackLoopCts;
				_feedbackLoopCts = null;

				foreach (var connResolver in this._activeConnectionResolvers.Values)
				{
					// Active resolvers join those already closing so that all closures are waited
					// on together below.
					_closingConnectionResolvers.Add(new Tuple<Task, IConnectionResolvers>(connResolver.Close(), connResolver));
				}

				numberOfPendingClosureOperations = _closingConnectionResolvers.Count;

				// Obtain pending closures tasks before clearing _closingConnectionResolvers
				tasks = _closingConnectionResolvers.Select(t => t.Item1).ToList();
				// The following task is to be also waited upon before releasing resources, so that ConnectionStatusesFeedbackLoop can stop
				// executing its payload
				tasks.Add(_feedBackLoopTask);

				// We clear the collections in order to force OnAllocationMapReceived to use a new clean start
				// in case it gets executed after the consumer has been stopped.
				_closingConnectionResolvers.Clear();
				_activeConnectionResolvers.Clear();
				_feedBackLoopTask = null;
				_allocationMapSubscription = null;
				_started = false;
			}

			Log.DebugFormat("Waiting for {0} connection closures and feedback loop task due to Engine consumer shutdown", numberOfPendingClosureOperations);

			try
			{
				// Waited on outside the lock so the feedback loop, which takes the same lock, can
				// reach its cancellation check and finish.
				Task.WaitAll(tasks.ToArray());
			}
			catch (AggregateException e)
			{
				LogAggregateException("Unexpected exception(s) while trying to close Engine Consumer. ERROR(s):\n", e);
			}

			Log.DebugFormat("Disposing {0} closing connections task and feedback loop task due to Engine consumer shutdown", numberOfPendingClosureOperations);

			foreach (var task in tasks)
			{
				task.Dispose();
			}

			tokenSource.Dispose();

			Log.Info("Engine consumer stopped successfully");
		}

		/// <returns>
		/// The boolean returned signals whether the message was accepted or ignored (false) by the engine consumer.
		/// In the first case, the message will participate in a fair-lock acquisition and the returned value will be true.
		/// In the second case, the message won't participate in a fair-lock acquisition, and the returned value will be false.
		/// The message will be ignored if the message is an old one or if the consumer has been already stopped.
		/// In addition, this method don't throw exceptions, so that the message callback worker won't receive exceptions raised
		/// in this consumer component.
		/// </returns>
		public bool OnAllocationMapReceived(EngineAllocationMapMessage message)
		{
			if (!this._started)
			{
				Log.Debug("OnAllocationMapReceived - Engine consumer not started yet");
				return false;
			}

			// This computation might yield a negative timeout if the message is old.
			// No datetime parsing exception needs to be handled here, messages are checked at rabbitmq callback
			DateTime expirationLimit = message.Timestamp.AddMilliseconds(message.ExpirationTimeMillis).ToUniversalTime();
			DateTime now = DateTime.UtcNow;

			// This means that whilst the message has been sitting in the internal queue, it expired.
			// Since there won't be any reasonable timeout for a lock request we log and return immediately
			if (expirationLimit < now)
			{
				Log.Warn("Obsolete allocation message rejected before requesting the lock.");
				return false;
			}

			// Lock timeout is computed as the milliseconds that separate now with the expiration
			// timestamp computed by the scheduler.
			int lockTimeoutMs = (int)(expirationLimit - now).TotalMilliseconds;

			bool entered = false;
			try
			{
				// This a fair lock. The scheduler is expected to push only one message per engine at a configurable interval.
				System.Threading.Monitor.TryEnter(_engineConsumerLock, lockTimeoutMs, ref entered);
				if (entered)
				{
					// In case Stop was called and the lock is afterwards received,
					// we need to double check if the consumer is still started.
					// If Stop has already been called, the collections in this instance
					// will have been cleared, so we'll stop at this
					// point to prevent unnecessary additions to such empty collections.
					if (!this._started)
					{
						Log.Debug("OnAllocationMapReceived - Engine consumer not started yet");
						return false;
					}

					// Any exception raised in here would prevent the resources moved to dispose from being disposed even though
					// no longer useful. So we wrap this processing code into try-catch
					try
					{
						Log.Debug("Applying new allocation map");

						// Stored before any change so the feedback loop reports which map the
						// current resolver set follows.
						this._lastAllocationMapTimestamp = message.Timestamp;

						// The collections of active connection strings and incoming allocations connection strings are needed 
						// so that we can find the differences in preparation to resolvers allocation.
						var allocationsKeyedOnConnection = message.ConnectionAllocations.ToDictionary(ca => ca.ConnectionString);

						// List of connection strings in common between active connection strings and incoming allocations
						var commonConnectionStrings = new List<string>(allocationsKeyedOnConnection.Keys.Intersect(this._activeConnectionResolvers.Keys));

						// List of connection strings that are active but not present in the new allocation map
						var cnxStrToDispose = new List<string>(this._activeConnectionResolvers.Keys.Except(allocationsKeyedOnConnection.Keys));

						// List of connection strings that are in the new allocation map but not active (thus, to be added)
						var cnxStrToAdd = new List<string>(allocationsKeyedOnConnection.Keys.Except(this._activeConnectionResolvers.Keys));

						// Removals run first so a connection's resolvers start closing before new
						// resolvers may compete for the shared working tokens.
						foreach (var connectionStringToRemove in cnxStrToDispose)
						{
							var resolver = this._activeConnectionResolvers[connectionStringToRemove];
							var closingAllocationTask = resolver.Close();
							this._closingConnectionResolvers.Add(new Tuple<Task, IConnectionResolvers>(closingAllocationTask, resolver));
							this._activeConnectionResolvers.Remove(connectionStringToRemove);
						}

						foreach (var connectionStringToEdit in commonConnectionStrings)
						{
							EngineAllocationMapMessage.ConnectionAllocation al = allocationsKeyedOnConnection[connectionStringToEdit];
							this._activeConnectionResolvers[connectionStringToEdit].SetDesideredResolvers(al.ResolversCount, al.ResolverBufferMaxBatchSize, al.BufferMaxSize, al.BufferExceedingRequestsAllowed, this._lastAllocationMapTimestamp, al.ExpectedNavigatorTimestamp);
						}

						foreach (var connectionStringToAdd in cnxStrToAdd)
						{
							EngineAllocationMapMessage.ConnectionAllocation al = allocationsKeyedOnConnection[connectionStringToAdd];
							var resolver = this._connectionResolversFactory.Get(this.EngineId, al.ConnectionId, al.ConnectionString, al.BufferMaxSize, this._lastAllocationMapTimestamp, this._resolverWorkingTokenManager);
							this._activeConnectionResolvers[connectionStringToAdd] = resolver;
							resolver.SetDesideredResolvers(al.ResolversCount, al.ResolverBufferMaxBatchSize, al.BufferMaxSize, al.BufferExceedingRequestsAllowed, this._lastAllocationMapTimestamp, al.ExpectedNavigatorTimestamp);
						}

						Log.Debug("Completed allocation map application");
						return true;
					}
					catch (Exception e)
					{
						Log.ErrorFormat("Error in OnAllocationMapReceived. ERROR: {0}", BuildExceptionString(e));
						return false;
					}
				}

				// If we reach this point, the lock waiting line was too long with respect to "lockTimeoutMs", soon we'll receive the allocation message
				Log.Warn("Obsolete allocation message rejected while waiting to obtain the lock.");
				return false;
			}
			finally
			{
				if (entered)
				{
					System.Threading.Monitor.Exit(_engineConsumerLock);
				}
			}
		}

		/// <summary>
		/// This feedback loop collects engine resolution statuses (connection strings + resolvers status + pending requests +
		/// state metadata collected in resolvers) and sends them back to the scheduler.
		/// By handling at most one allocation notification at a time, the feedback loop will acquire the same lock required in
		/// the OnAllocationMapReceived method.
		/// Unlike in such method though, at the feedback loop this lock is a normal lock instead of a fairly acquired one.
		/// </summary>
		/// <param name="cancToken"></param>
		private void ConnectionStatusesFeedbackLoop(CancellationToken cancToken)
		{
			// If some execution errors occurs, we need to suspend a bit before the next feedback loop execution
			// Used Stopwatch, so its value will be always non-negative.
			var sw = new Stopwatch();
			while (!cancToken.IsCancellationRequested)
			{
				sw.Restart();
				// Cancellation ends the loop by throwing OperationCanceledException, which faults
				// or cancels the task that Stop waits on.
				cancToken.ThrowIfCancellationRequested();

				// This list will eventually contain all connection strings allocation statuses returned by resolvers
				var connectionAllocationsStatus = new List<EngineAllocationStatusMessage.ConnectionAllocation>();

				DateTime lastAllocationMapTimestamp;
				Guid engineId;
				bool entered = false;
				try
				{
					// Allows to synchronize with engine allocation map updates
					Monitor.Enter(_engineConsumerLock, ref entered);

					// Collect allocations status from resolvers of active connection strings
					foreach (var cr in _activeConnectionResolvers.Values)
					{
						cancToken.ThrowIfCancellationRequested();

						// Calling this method will apply to each enclosing connection allocation a clearing
						// of each individual resolver error.
						// Having individually cleared each error, the resolver will restart dispatching requests
						// from its queue. In case of a similar error caused by a recurring similar issue, a new
						// cycle of LockAcquired->(BrokenPipe/Other Exceptions)->OnException_Cleanup/LockReleased
						// will occur in the resolver level.
						connectionAllocationsStatus.AddRange(cr.GetConnectionAllocationsStatusAndClearErrors());
					}

					// Collect allocations status from resolvers of not-anymore-active ones
					// ToList() LINQ method needed in order to avoid concurrent modification exceptions
					foreach (var connClosureTaskCr in _closingConnectionResolvers.ToList())
					{
						cancToken.ThrowIfCancellationRequested();

						// Closing resolvers keep reporting status until their close task
						// completes, so the scheduler still sees their pending work.
						connectionAllocationsStatus.AddRange(connClosureTaskCr.Item2.GetConnectionAllocationsStatusAndClearErrors());

						// In this case there's no intention of retrying with other resolvers, so no errors are collected, they're simply logged.
						// They won't be contained into the resolution statuses returned by this method.
						Task t = connClosureTaskCr.Item1;
						if (t.IsCompleted)
						{
							if (t.IsFaulted && t.Exception != null)
							{
								// Probably out of memory exceptions, invalid operations
								LogAggregateException("Unexpected exception(s) while trying to close a connection resolver's instance. ERROR(s):\n", t.Exception);
							}

							// A closed resolver is dropped only after one last status report in
							// this pass.
							_closingConnectionResolvers.Remove(connClosureTaskCr);
							t.Dispose();
						}
					}

					lastAllocationMapTimestamp = this._lastAllocationMapTimestamp;
					engineId = EngineId;
				}
				finally
				{
					if (entered)
					{
						Monitor.Exit(_engineConsumerLock);
					}
				}
				cancToken.ThrowIfCancellationRequested();

				// Any exception raised in here would prevent the internal resources moved to dispose from being disposed even though
				// no longer useful. So we wrap this processing code into try-catch.
				// We just don't rethrow, since we expect subsequent feedback loop executions to hopefully solve the issue.
				try
				{
					// Exercise message bus
					var feedbackMessage = new EngineAllocationStatusMessage()
					{
						EngineId = engineId,
						LastAllocationMapTimestamp = lastAllocationMapTimestamp,
						ConnectionAllocations = connectionAllocationsStatus
					};

					this._topology.SendAllocationStatusToScheduler(new Message<EngineAllocationStatusMessage>(feedbackMessage));
				}
				catch (Exception e)
				{
					Log.ErrorFormat("Error while sending connection statuses to scheduler in ConnectionStatusesFeedbackLoop. ERROR: {0}", BuildExceptionString(e));
				}

				sw.Stop();
				var elapsedMs = (int)sw.ElapsedMilliseconds;
					
				// This enforces consecutive statuses sending period to be at least as long as the defined constant
				int sleepMillis = Math.Max(1000, EngineMinFeedbackLoopPeriodMs - elapsedMs);
				Log.DebugFormat("ConnectionStatusesFeedbackLoop executed in {0} ms. Going to sleep for {1} ms.", elapsedMs, sleepMillis);
				Thread.Sleep(sleepMillis);
			}
		}

		private void LogAggregateException(string message, AggregateException ae)
		{
			var sb = new StringBuilder(message);
			AggregateException exFlatten = ae.Flatten();
			foreach (var innerEx in exFlatten.InnerExceptions)
			{
				sb.AppendLine(BuildExceptionString(innerEx));
			}
			Log.Error(sb.ToString());
		}

		/// <summary>
		/// The inner exception is written out with ToString, so its own stack trace appears as
		/// well.
		/// </summary>
		private static string BuildExceptionString(Exception ex)
		{
			var sb = new StringBuilder(ex.Message);
			sb.AppendFormat(". Stack trace: {0}.", ex.StackTrace);
			if (ex.InnerException != null)
			{
				sb.AppendFormat(" Inner exception: {0}. Inner stack trace: {1}.", ex.InnerException, ex.InnerException.StackTrace);
			}
			return sb.ToString();
		}
	}
}
