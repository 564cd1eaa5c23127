/*
 * Distributes the engines' resolver threads across data connections and pushes the resulting
 * allocation to each engine. Incoming requests and responses adjust a per-connection stats
 * monitor. Engine allocation status messages rewrite three tables of per-engine thread counts
 * (connected, connecting, disconnecting) and write an aggregate status for each connection to the
 * database. A self-rescheduling loop, plus triggers from new traffic, builds a new plan from those
 * tables and the monitors' workloads with MaxFlowMinCostPlanOptimizer. The plan is then sent as
 * per-engine allocation maps with buffer and batch limits, and also as a monitoring request and a
 * log table. Status ingestion and plan building share the tables and run under the same lock;
 * Start registers the status listener and begins the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EasyNetQ;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Util;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.JaldaRex.Scheduler.Service 
{
	/// <summary>
	/// Autofac calls Start on IStartable components when the container is built, which is what
	/// begins listening and the rebalance loop; Dispose and the finalizer stop the loop.
	/// </summary>
	public class LoadBalancer : ILoadBalancer, IStartable, IDisposable 
	{
		/// <summary>
		/// Floor for the per-engine request buffer, so every engine that gets threads for a
		/// connection can hold at least one request.
		/// </summary>
		private const int RequestBufferSizeLowerBound           = 1;
		/// <summary>
		/// Ceiling for buffer sizes; CalculateExceedingRequestAllowed subtracts the buffer from it
		/// so that buffer plus exceeding requests stays within Int32.
		/// </summary>
		private const int RequestBufferSizeUpperBound           = Int32.MaxValue;
		private const int RequestBatchSizeLowerBound            = 1;
		/// <summary>
		/// Negative exceeding-request counts are clamped to this value.
		/// </summary>
		private const int ExceedingRequestAllowedLowerBound     = 0;

		public readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromMinutes( 10 );

		/// <summary>
		/// With this time, the weight of a connection that has pending requests but no connected
		/// threads grows by a factor of 2^(elapsed/30 s).
		/// </summary>
		public readonly TimeSpan DynamicConnectionWeightDoublingTime = TimeSpan.FromSeconds( 30d );
		/// <summary>
		/// Cap on the dynamic weight (2^31), so repeated doubling cannot grow without limit.
		/// </summary>
		private readonly double _dynamicConnectionWeightLimit = Math.Pow( 2, 31 );


		private readonly IEngineService _engineService;

		private readonly ILicenseService _licenseService;
		private readonly ISchedulerRabbitTopology _schedulerRabbitTopology;
		private readonly Options _options;

		/// <summary>
		/// Turns a connection string key into a ConnectionString, which supplies the per-connection
		/// entry of the monitoring message.
		/// </summary>
		private Func<String, ConnectionString> _connectionStringFactory;

		//RabbitTopology
		private readonly IContentResolutionRabbitTopology _rabbitTopology;

		private readonly IConnectionStatusMonitor _connectionStatusMonitor;
		private readonly ISessionManager _sessionManager;
		private IDisposable _allocationStatusListenerRegistration;
		/// <summary>
		/// Serializes status ingestion with plan calculation and sending, so an optimizer never
		/// reads half-rewritten tables; Monitor is reentrant, so CalculateNewBalancingPlan can take
		/// it again inside the rebalance task.
		/// </summary>
		private readonly object _rebalanceLock = new object();
		/// <summary>
		/// Guards the check-and-set of _lastRebalancing so only one trigger per period gets
		/// through.
		/// </summary>
		private readonly object _lastRebalanceLock = new object();
		/// <summary>
		/// Keyed by connection string, not by DataConnection id; an entry is created by the first
		/// request for a string and removed only when its DataConnection row is found deleted.
		/// </summary>
		private readonly ConcurrentDictionary<String, ConnectionStatsMonitor> _connMonitorsById = new ConcurrentDictionary<String, ConnectionStatsMonitor>();
		/// <summary>
		/// Rows are connection strings and columns are engine ids; a cell holds the number of that
		/// engine's threads reported Connected for that connection. This table is also passed as
		/// the previous plan when logging and monitoring.
		/// </summary>
		private readonly Table<String, Guid, Int32> _connectedConnections = new Table<String, Guid, Int32>();
		/// <summary>
		/// Same shape as the connected table, counting threads in Connecting state.
		/// </summary>
		private readonly Table<String, Guid, Int32> _connectingConnections = new Table<String, Guid, Int32>();
		/// <summary>
		/// Same shape again, counting threads in Disconnecting state; these rows also appear in
		/// monitoring and logs when absent from the new plan.
		/// </summary>
		private readonly Table<String, Guid, Int32> _disconnectingConnections = new Table<String, Guid, Int32>();
		/// <summary>
		/// Several connection strings may map to the same DataConnection id, so status is
		/// aggregated over all strings sharing an id.
		/// </summary>
		private readonly ConcurrentDictionary<String, Guid> _connectionStringsToIds = new ConcurrentDictionary<String, Guid>();
		/// <summary>
		/// Latest expected navigator timestamp per connection string, forwarded to engines in
		/// allocation maps.
		/// </summary>
		private readonly ConcurrentDictionary<String, DateTime> _expectedNavigatorTimestamps = new ConcurrentDictionary<String, DateTime>();
		/// <summary>
		/// Time of the last rebalance that passed the throttle; set before the work starts.
		/// </summary>
		private DateTime _lastRebalancing = DateTime.MinValue;
		/// <summary>
		/// Set after each plan is sent; ResetConnectionStatus only looks at connections updated
		/// since then, and the MinValue start includes every connection on the first run.
		/// </summary>
		private DateTime _lastPlanSendTs = DateTime.MinValue;
		/// <summary>
		/// Throttle period, loop delay and expiration/TTL for allocation maps.
		/// </summary>
		private TimeSpan _minRebalancingPeriod = TimeSpan.FromSeconds( 8 );
		/// <summary>
		/// Cancelled by Dispose so the pending RebalanceLoop continuation does not run.
		/// </summary>
		private readonly CancellationTokenSource _serviceStopCancellationTokenSource = new CancellationTokenSource();
		private static readonly NPLog _log = NPLogManager.GetLogger( typeof( LoadBalancer ) );
		/// <summary>
		/// Every dependency is required and checked for null; no work starts until Start.
		/// </summary>
		public LoadBalancer( Options options,
			IContentResolutionRabbitTopology rabbitClient,
			IEngineService engineService, ISessionManager sessionManager, ILicenseService licenseService,
			IConnectionStatusMonitor statusMonitor, ISchedulerRabbitTopology schedulerRabbitTopology,
			Func<String, ConnectionString> connectionStringFactory )
		{
			if( options == null ) {
				throw new ArgumentNullException( "options" );
			}
			if( rabbitClient == null ) {
				throw new ArgumentNullException( "rabbitClient" );
			}
			if( engineService == null ) {
				throw new ArgumentNullException( "engineService" );
			}
			if( sessionManager == null ) {
				throw new ArgumentNullException( "sessionManager" );
			}
			if( licenseService == null ) {
				throw new ArgumentNullException( "licenseService" );
			}
			if( statusMonitor == null ) {
				throw new ArgumentNullException( "statusMonitor" );
			}
			if( schedulerRabbitTopology == null ) {
				throw new ArgumentNullException( "schedulerRabbitTopology" );
			}
			if( connectionStringFactory == null )
				throw new ArgumentNullException( "connectionStringFactory" );
			_options = options;
			_rabbitTopology = rabbitClient;
			_engineService = engineService;
			_sessionManager = sessionManager;
			_licenseService = licenseService;
			_connectionStatusMonitor = statusMonitor;
			_schedulerRabbitTopology = schedulerRabbitTopology;
			_connectionStringFactory = connectionStringFactory;
			IsStarted = false;
		}

		/// <summary>
		/// Makes a second Start call a no-op.
		/// </summary>
		private Boolean IsStarted { get; set; }

		/// <summary>
		/// Cancelling the token stops further loop iterations; a plan task already running still
		/// completes.
		/// </summary>
		public void Dispose()
		{
			_allocationStatusListenerRegistration?.Dispose();
			_serviceStopCancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Records the string-to-id mapping, merges the navigator timestamp and counts the request.
		/// A request for a connection with no monitor yet forces a rebalance, so the new connection
		/// gets threads without waiting out the throttle.
		/// </summary>
		public void Notify( IContentRequest request )
		{
			if( request == null ) {
				return;
			}
			// Only complete pairs are recorded; a later request with a different id for the same
			// string replaces the mapping.
			if( request.ConnectionString != null && request.ConnectionId != Guid.Empty )
				_connectionStringsToIds[request.ConnectionString] = request.ConnectionId;

			var reloadRequest = request as IxroRaDocumentMetadataRequest;
			if( reloadRequest != null )
			{
				// a new reload request is being sent. If there is already one in fly, this should also contain
				// the same expected timestamp and this is a no op.
				_expectedNavigatorTimestamps.AddOrUpdate( reloadRequest.ConnectionString, reloadRequest.ExpectedNavigatorTimestamp, ( cid, timestamp ) =>
				{
					// Keeps the later of the stored and incoming timestamps; if T2 is stored and
					// T1 earlier arrives, T2 stays.
					return timestamp < reloadRequest.ExpectedNavigatorTimestamp ? reloadRequest.ExpectedNavigatorTimestamp : timestamp;
				} );
			}
			// True only when this call created the connection's monitor.
			var triggerAllowed = AddRequest( request );
			TriggerLoadBalancing( triggerAllowed );
		}

		/// <summary>
		/// Removes the response's request from its connection load, then asks for an unforced,
		/// throttled rebalance.
		/// </summary>
		public void Notify( IContentResponse response )
		{
			if( response == null ) {
				return;
			}
			RemoveRequestFor( response );
			TriggerLoadBalancing( false );
		}

		/// <summary>
		/// Forwards one connection's status to its stats monitor; statuses for connections without
		/// a monitor are ignored.
		/// </summary>
		public void Notify( EngineAllocationStatusMessage.ConnectionAllocation status )
		{
			if( status == null ) {
				return;
			}
			ConnectionStatsMonitor connStatMonitor;
			if( _connMonitorsById.TryGetValue( status.ConnectionString, out connStatMonitor ) ) {
				connStatMonitor.Notify( status );
			}
		}

		public void Start()
		{
			if( IsStarted ) {
				return;
			}
			IsStarted = true;
			// The listener is registered before the first rebalance, so status messages can fill
			// the tables the plan relies on.
			_allocationStatusListenerRegistration = _rabbitTopology.RegisterSchedulerForAllocationStatus( OnAllocationStatusMessage );
			// Runs the first unforced trigger synchronously; later iterations run as
			// continuations.
			RebalanceLoop();
		}

		/// <summary>
		/// Rebuilds this engine's column in the three state tables from its message, then updates
		/// connection status in memory and in the database. Connections in Error are logged and
		/// their failed messages purged. All of this runs under _rebalanceLock.
		/// </summary>
		private void OnAllocationStatusMessage( IMessage<EngineAllocationStatusMessage> msg, MessageReceivedInfo info ) 
		{
			lock( _rebalanceLock ) 
			{
				var allocationMessage = msg.Body;
				var engineId = allocationMessage.EngineId;

				// Only engines returned by AssignableResolversThread are accepted; messages from
				// any other engine change nothing.
				var threadsByResolver = _sessionManager.WithSession( sess => _engineService.AssignableResolversThread() );
				if( !threadsByResolver.ContainsKey( engineId ) ) 
				{
					_log.WarnFormat( "Receiving allocation from unknown engine {0}. Message will be discarded", engineId );
					return;
				}

				if( _log.IsDebugEnabled )
				{
					_log.DebugFormat( "Received allocation status for engine {0}\n{1}", allocationMessage.EngineId,
						JsonConvert.SerializeObject( allocationMessage ) );
				}

				// clear connected connections for the engine
				foreach( var connString in _connectingConnections.RowsKey ) {
					// Zeroing this engine's column for every known connection first means
					// connections the engine no longer reports drop to 0 instead of keeping old
					// counts.
					_connectingConnections[connString, engineId] = 0;
				}
				foreach( var connString in _disconnectingConnections.RowsKey ) {
					_disconnectingConnections[connString, engineId] = 0;
				}
				foreach( var connString in _connectedConnections.RowsKey ) {
					_connectedConnections[connString, engineId] = 0;
				}

				// Counts threads per connection string by state; Disconnected and Error
				// allocations are not counted in any table.
				foreach( var allocationStatus in allocationMessage.ConnectionAllocations.GroupBy( c => c.ConnectionString ) ) {
					var connString = allocationStatus.Key;
					var cntConsumers = 0;
					var cntLoaders = 0;
					var cntCloser = 0;
					foreach( var connectionAllocation in allocationStatus ) {
						// Each allocation also reaches the connection's stats monitor through
						// Notify.
						Notify( connectionAllocation ); //or statistic monitor
						switch( connectionAllocation.Status ) {
							case EngineAllocationStatusMessage.ConnectionStatus.Connected:
								cntConsumers++;
								break;
							case EngineAllocationStatusMessage.ConnectionStatus.Connecting:
								cntLoaders++;
								break;
							case EngineAllocationStatusMessage.ConnectionStatus.Disconnecting:
								cntCloser++;
								break;
							case EngineAllocationStatusMessage.ConnectionStatus.Disconnected:
								break;
							case EngineAllocationStatusMessage.ConnectionStatus.Error:
								break;
						}
					}

					// For example, an engine reporting 3 Connected and 1 Connecting for X gives
					// connected[X,e]=3, connecting[X,e]=1 and disconnecting[X,e]=0.
					_connectedConnections[connString, engineId] = cntConsumers;
					_connectingConnections[connString, engineId] = cntLoaders;
					_disconnectingConnections[connString, engineId] = cntCloser;
				}

				// Applied before the database update below so GetConnectionStatus reflects this
				// message.
				_connectionStatusMonitor.ApplyStatusChange( allocationMessage );

				//Update connection status Db
				foreach( var connString in _connectedConnections.RowsKey ) 
				{
					// Writes one aggregate status per DataConnection, derived from every
					// connection string mapped to the same id. Strings with no known id are
					// skipped.
					try 
					{
						var connectionString = connString; // copy local
						_sessionManager.WithStatelessSession( sess => {
							List<Guid> connectionList = new List<Guid>();
							Guid connectionId;
							if( !_connectionStringsToIds.TryGetValue( connectionString, out connectionId ) )
								return true;
							DataConnection connection = sess.Get<DataConnection>( connectionId );
							if( connection == null ) {
								// A missing row raises ObjectNotFoundException, which the catch
								// below turns into removal of the connection's stats monitor.
								throw new ObjectNotFoundException( connectionId, typeof( DataConnection ) );
							}
							var allConnectionStrings = _connectionStringsToIds.Keys.Where( c => _connectionStringsToIds[c] == connectionId ).ToList();
							connectionList.Add( connection.Id );
							// The list holds only the one id just loaded, so this body runs once.
							foreach( var connId in connectionList ) {
								bool isWarning = allConnectionStrings.Any( c =>_connectionStatusMonitor.GetConnectionStatus( c ) == DataConnection.DataConnectionStatus.Warning );
								bool isError = allConnectionStrings.Any( c => _connectionStatusMonitor.GetConnectionStatus( c ) == DataConnection.DataConnectionStatus.Error );
								bool isAlive = allConnectionStrings.All( c => _connectionStatusMonitor.GetConnectionStatus( c ) == DataConnection.DataConnectionStatus.Ok );
								// isOk is true only when no string is Warning or Error and not all
								// are Ok (for example Ok plus Unknown); that case maps to Unknown.
								bool isOk = (!isError && !isWarning && !isAlive);

								// Checked in order Unknown, Ok, Warning, Error. With strings in Ok
								// and Warning the result is Warning; with Ok, Warning and Error it
								// is still Warning, because Warning is tested before Error.
								DataConnection.DataConnectionStatus r = isOk ? DataConnection.DataConnectionStatus.Unknown
									: isAlive ? DataConnection.DataConnectionStatus.Ok 
									: isWarning ? DataConnection.DataConnectionStatus.Warning :
									DataConnection.DataConnectionStatus.Error;

								// An HQL bulk update of the status column, executed through the
								// stateless session.
								var query = sess.CreateQuery( "update DataConnection set ConnectionStatus = :status where Id = :id" )
									.SetParameter( "status", r )
									.SetParameter( "id", connId );
								query.ExecuteUpdate();
							}
							return true;
						} );
					}
					catch( ObjectNotFoundException ) {
						//connection had been deleted
						RemoveStaledConnection( connString );
					}
					catch( StaleObjectStateException e ) {
						// A stale-state failure only logs a warning; the remaining connections are
						// still updated.
						_log.Warn( e.GetErrorMessage( "Error trying to update connections status" ) );
					}
				}

				//Log anomalies
				foreach( var cConn in _connectedConnections.RowsKey.Where( c => _connectionStatusMonitor.GetConnectionStatus( c ).Equals( DataConnection.DataConnectionStatus.Warning ) ) ) {
					// Warning status is only logged here.
					_log.WarnFormat( "Connection {0} recorded an error in startup ", cConn );
				}
				// The rows are filtered lazily and evaluated once by ForEach.
				var rows = _connectedConnections.RowsKey.Where( c => _connectionStatusMonitor.GetConnectionStatus( c ).Equals( DataConnection.DataConnectionStatus.Error ) );
				rows.ForEach( c => {
					_log.WarnFormat( "Connection {0} has reached ERROR status", c );
					// For a connection in Error, its queue's failed messages are purged.
					_rabbitTopology.PurgeConnectionQueueFailMessages( c );
				} );
			}
		}

		/// <summary>
		/// Removes only the stats monitor; the table rows and the string-to-id mapping stay.
		/// </summary>
		private void RemoveStaledConnection( String connectionString )
		{
			_log.DebugFormat( "Scheduler is removing connection {0}, that has been removed by user", connectionString );
			ConnectionStatsMonitor o;
			_connMonitorsById.TryRemove( connectionString, out o );
		}

		/// <summary>
		/// Runs Dispose on finalization, cancelling the loop even if Dispose was never called.
		/// </summary>
		~LoadBalancer()
		{
			Dispose();
		}

		/// <summary>
		/// Each iteration triggers an unforced rebalance and then schedules the next one after the
		/// period. Because the throttle uses the same period, an iteration can return early. For
		/// example, a forced trigger 3 s earlier set _lastRebalancing, so this call finds under 8 s
		/// elapsed and does nothing. Passing the token to ContinueWith stops the chain after
		/// Dispose.
		/// </summary>
		private void RebalanceLoop()
		{
			TriggerLoadBalancing( false );
			System.Threading.Tasks.Task.Delay( _minRebalancingPeriod ).ContinueWith( t => RebalanceLoop(), _serviceStopCancellationTokenSource.Token );
		}

		/// <summary>
		/// A response without a connection string cannot be matched to a monitor and is only
		/// logged.
		/// </summary>
		private void RemoveRequestFor( IContentResponse response )
		{
			if( response.ConnectionString == null ) {
				//this shouldn't happen
				_log.WarnFormat( "Receiving responses with null connection string in LoadBalancer" );
				return;
			}
			ConnectionStatsMonitor connStatsMonitor;
			if( _connMonitorsById.TryGetValue( response.ConnectionString, out connStatsMonitor ) ) {
				connStatsMonitor.Notify( response );
			}
			else {
				_log.DebugFormat( "Cannot find connection monitor to remove request {0} from load count", response.RequestId );
			}
		}

		/// <summary>
		/// Counts the request on the connection's monitor and returns true only when no monitor
		/// existed on lookup. AddOrUpdate keeps a monitor that another thread stored in the
		/// meantime, so the request lands on whichever monitor is stored.
		/// </summary>
		private bool AddRequest( IContentRequest request )
		{
			ConnectionStatsMonitor connStatsMonitor;
			if( _connMonitorsById.TryGetValue( request.ConnectionString, out connStatsMonitor ) ) {
				connStatsMonitor.Notify( request );
				return false;
			}

			// A new monitor is seeded with the mean AvgLoadForUnknownStatsId of the existing
			// monitors.
			connStatsMonitor = new ConnectionStatsMonitor( request.ConnectionString, PredictProcessingTimeFromAllConnection() );
			connStatsMonitor = _connMonitorsById.AddOrUpdate( request.ConnectionString, connStatsMonitor,
				( connId, currentConnMonitor ) => currentConnMonitor
			);
			connStatsMonitor.Notify( request );
			return true;

		}

		/// <summary>
		/// Mean of AvgLoadForUnknownStatsId over all monitors, or 0 when there are none; for
		/// example, values 100 and 300 give 200.
		/// </summary>
		private double PredictProcessingTimeFromAllConnection()
		{
			if( _connMonitorsById.Count == 0 )
				return 0;
			return (double)_connMonitorsById.Values.Sum( v => v.AvgLoadForUnknownStatsId ) / _connMonitorsById.Count;
		}

		/// <summary>
		/// For connections whose database row changed since the last plan was sent, clears the
		/// in-memory Error status of every mapped connection string, letting them be planned again.
		/// </summary>
		private void ResetConnectionStatus()
		{
			var connectionList = _sessionManager.WithStatelessSession( sess => sess.Query<DataConnection>().Where( c => c.LastUpdate > _lastPlanSendTs ).Select( c=>c.Id ).ToList() );
			foreach( var connectionId in connectionList) {
				var allConnectionStrings = _connectionStringsToIds.Keys.Where( c => _connectionStringsToIds[c] == connectionId ).ToList();
				foreach( var connString in allConnectionStrings ) {
					if( _connectionStatusMonitor.GetConnectionStatus(connString) == DataConnection.DataConnectionStatus.Error)
						_connectionStatusMonitor.ResetConnectionStatus( connString );
				}
			}

		}

		/// <summary>
		/// Checks the license, throttles unforced calls to one per _minRebalancingPeriod, then
		/// computes and sends a plan on a long-running task under _rebalanceLock. force skips only
		/// the throttle, never the license check.
		/// </summary>
		public void TriggerLoadBalancing( Boolean force )
		{

			if( !_licenseService.CanSchedulerRun() ) {
				_log.Debug( $"No load balancing because there are license violations." );
				return; // Cannot balance because license are over
			}

			if( !force ) {
				// Lock-free pre-check to skip contention in the common case; it is repeated under
				// the lock because another caller may have passed it meanwhile.
				if( (DateTime.UtcNow - _lastRebalancing) < _minRebalancingPeriod ) {
					return;
				}
			}
			lock( _lastRebalanceLock ) {
				if( !force ) {
					if( (DateTime.UtcNow - _lastRebalancing) < _minRebalancingPeriod ) {
						return;
					}
				}
				// Set before the work is queued, so concurrent triggers inside the period return
				// early even while this plan is still being computed.
				_lastRebalancing = DateTime.UtcNow;
			}
			System.Threading.Tasks.Task.Factory.StartNew( () => {

				lock( _rebalanceLock ) {
					Table<String, Guid, Int32> newPlan = null;
					try {
						// ImpossibleOptimizationException is handled here; any other optimizer
						// exception propagates out of the task.
						newPlan = CalculateNewBalancingPlan();
					}
					catch( ImpossibleOptimizationException e ) {
						// When the optimization is impossible, nothing is sent and the engines
						// keep their current maps.
						LogPlanTable( "Scheduler detected an impossible optimization for input plan", LogSeverity.Warn, e.CurrentPlan, null, e.EngineMaxThreads, e.ConnectingConnections,
							e.DisconnectingConnections, e.ErrorAllocations );
						return;
					}
					_log.Debug("New balancing plan");
					_sessionManager.WithSession( s => {
						// Engines that reported status but are absent from the new plan get an
						// empty allocation map.
						var diff_NewCore_OldCore = _connectedConnections.ColumnsKey.Except(newPlan.ColumnsKey);
						foreach( var engine in diff_NewCore_OldCore ) {
							_log.DebugFormat( "Sending empty mappings to engine: {0}", engine );
							var mapMessage = new EngineAllocationMapMessage {
								EngineId = engine,
								Timestamp = DateTime.UtcNow,
								ExpirationTimeMillis = Convert.ToInt32( _minRebalancingPeriod.TotalMilliseconds )
							};
							// At least 500 ms, so engine queues are not removed before the message
							// arrives; with the default 8 s period the TTL is 8000 ms.
							var ttlMillis = Math.Max( 500, Convert.ToInt32( _minRebalancingPeriod.TotalMilliseconds ) );
							_rabbitTopology.SendAllocationMappingsToEngine( new Message<EngineAllocationMapMessage>( mapMessage ), ttlMillis );
						}
						// Total threads each connection gets across all engines; for example, X
						// with 2 threads on A and 3 on B totals 5.
						var threadsByConnection = new Dictionary<String, Int32>( newPlan.RowCount );
						foreach( var connString in newPlan.RowsKey ) {
							threadsByConnection[connString] = 0;
							foreach( var engine in newPlan.ColumnsKey ) {
								threadsByConnection[connString] += newPlan[connString, engine];
							}
						}
						foreach( var engine in newPlan.ColumnsKey ) {
							_log.DebugFormat( "Sending updated mappings to engine: {0}", engine );
							var mapMessage = new EngineAllocationMapMessage {
								EngineId = engine,
								Timestamp = DateTime.UtcNow,
								ExpirationTimeMillis = Convert.ToInt32( _minRebalancingPeriod.TotalMilliseconds )
							};
							foreach( var connString in newPlan.RowsKey ) {
								var threadsForCurrentEngineAndConnection = newPlan[connString, engine];
								// Only connections with threads on this engine are included in its
								// map.
								if( threadsForCurrentEngineAndConnection > 0 ) {
									DateTime expectedNavTimestamp;
									Guid mappedConnectionId;

									var threadsForCurrentConnection = threadsByConnection[connString];
									// maximum number of requests buffered on the engine, counting also the ones in execution
									var requestBufferMaxSize = CalculateRequestBufferMaxSize( connString, threadsForCurrentEngineAndConnection, threadsForCurrentConnection );
									var connAlloc = new EngineAllocationMapMessage.ConnectionAllocation {
										ConnectionId = _connectionStringsToIds.TryGetValue( connString, out mappedConnectionId ) ? mappedConnectionId : Guid.Empty,
										ConnectionString = connString,
										ResolversCount = threadsForCurrentEngineAndConnection,
										BufferMaxSize = requestBufferMaxSize,
										BufferExceedingRequestsAllowed = CalculateExceedingRequestAllowed( requestBufferMaxSize, threadsForCurrentEngineAndConnection, threadsForCurrentConnection ),
										ResolverBufferMaxBatchSize = CalculateResolverMaxBatchSize( requestBufferMaxSize, _connectedConnections[connString, engine] )
									};
									// Set only when a metadata request has recorded an expected
									// navigator timestamp for the connection.
									if( _expectedNavigatorTimestamps.TryGetValue( connString, out expectedNavTimestamp ) )
										connAlloc.ExpectedNavigatorTimestamp = expectedNavTimestamp;
									mapMessage.ConnectionAllocations.Add( connAlloc );
								}
							}
							// I have to set ttl at least 500 milliseconds otherwise specific queues risks to be destroyed before the message arrives
							var ttlMillis = Math.Max( 500, Convert.ToInt32( _minRebalancingPeriod.TotalMilliseconds ) );
							if( _log.IsDebugEnabled ) {
									_log.DebugFormat( "Sending allocation map with timestamp {0} to engine {1}\n{2}", mapMessage.Timestamp, mapMessage.EngineId, JsonConvert.SerializeObject( mapMessage ) );
							}
							_rabbitTopology.SendAllocationMappingsToEngine( new Message<EngineAllocationMapMessage>( mapMessage ), ttlMillis );
						}
					} );
					// Set after sending; ResetConnectionStatus uses it for its next query.
					_lastPlanSendTs = DateTime.UtcNow;
				}
			}, TaskCreationOptions.LongRunning );
		}

		/// <summary>
		/// Calculate maximum requests the engine can buffer for the given connection and engine
		/// </summary>
		/// <returns></returns>
		private Int32 CalculateRequestBufferMaxSize( String connectionString, Int32 threadsForCurrentEngineAndConnection, Int32 totThreadsForCurrentConnection )
		{
			// Splits a share of the connection's pending requests across engines in proportion to
			// threads. With 50 percent, lower bound 10, 40 pending requests and this engine
			// holding 2 of 5 threads: share = min(max(20,10),40) = 20, then ceil(20*2/5) = 8, at
			// least 2 threads, capped by MaxRequestBufferSize. With 4 pending: min(max(2,10),4) =
			// 4, then ceil(1.6) = 2.
			ConnectionStatsMonitor connStatsMonitor;
			Int32 cntRequests = 0;
			if( _connMonitorsById.TryGetValue( connectionString, out connStatsMonitor ) ) {
				cntRequests = connStatsMonitor.CurrentRequestsCount;
			}

			// combine the max with the total number of request, this way the minResolution have sense also for
			// a very low number of requests and the maxbuffer never exceed the total number of requests
			var totalBufferedRequests = Math.Min( Math.Max( (_options.BufferedRequestsPercent / 100.0) * cntRequests, _options.LowerBoundForTotalBufferedRequests ), cntRequests );
			// the threads of the engine in charge for this connection, have to be the minimum buffer
			// at least they have to satisfy the request already started, no matter how long they take
			var maxAssignableBuffer = Math.Min( 
					(Int32)Math.Max(
						Math.Ceiling( ( totalBufferedRequests * threadsForCurrentEngineAndConnection ) / totThreadsForCurrentConnection ),
						threadsForCurrentEngineAndConnection ),
					_options.MaxRequestBufferSize );
			// Final clamp keeps the buffer at least 1, even when MaxRequestBufferSize is 0 or
			// negative.
			return Math.Max( RequestBufferSizeLowerBound, Math.Min( maxAssignableBuffer, RequestBufferSizeUpperBound ) );
		}

		/// <summary>
		/// Calculate the maximum batch size of a request completely in memory
		/// </summary>
		/// <returns></returns>
		private Int32 CalculateResolverMaxBatchSize( Int32 requestBufferMaxSize, Int32 alreadyConnectedThreads )
		{
			// this is required to avoid single big unbalanced allocation, e.g. at startup where 0 core are connected
			var resolverMaxBatchSize = Math.Min(
				(Int32)Math.Ceiling( requestBufferMaxSize / (Double)Math.Max( 1, alreadyConnectedThreads ) ),
				requestBufferMaxSize );
			// then apply an user set limit
			return Math.Max( RequestBatchSizeLowerBound, Math.Min( resolverMaxBatchSize, _options.MaxResolverBatchSize ) );
		}

		/// <summary>
		/// Calculate the number of exceeding requests a single engine is allowed to have
		/// </summary>
		private Int32 CalculateExceedingRequestAllowed( Int32 requestBufferMaxSize, Int32 threadsForCurrentEngineAndConnection, Int32 totThreadsForCurrentConnection )
		{
			// if this is the only engine, there is no way to rebalance exceeding request
			// to rebalance exceeding request, send to all resolvers a negative value.
			if( threadsForCurrentEngineAndConnection == totThreadsForCurrentConnection )
				return RequestBufferLimits.DoNotRebalanceExceedingRequests;

			// Ceiling of percent × buffer × the engine's thread share, raised to
			// MinExceedingRequestAllowed and capped so buffer plus the result fits in Int32. For
			// example, 25 percent, buffer 8 and 2 of 5 threads give ceil(0.8) = 1, or 2 if the
			// minimum is 2. An engine holding every thread of the connection gets
			// DoNotRebalanceExceedingRequests instead.
			var maxAssignableBuffer = Math.Min(
					Math.Max(
						(Int32)Math.Ceiling(
							( _options.ExceedingBufferedRequestsAllowedPercent / 100.0 ) * requestBufferMaxSize * threadsForCurrentEngineAndConnection / totThreadsForCurrentConnection ),
						_options.MinExceedingRequestAllowed ),
						RequestBufferSizeUpperBound - requestBufferMaxSize );
			// any negative value is normalized to zero anyway
			return Math.Max( ExceedingRequestAllowedLowerBound, maxAssignableBuffer );
		}

		private Boolean IsSamePlan( Table<String, Guid, Int32> planA, Table<String, Guid, Int32> planB )
		{
			if( planA.RowCount != planB.RowCount || planA.ColumnCount != planB.ColumnCount ) {
				return false;
			}
			return
				!( from rowA in planA.RowsKey
					from colA in planA.ColumnsKey
					select new { rowA, colA } ).Where( a => !planB.ContainsCell( a.rowA, a.colA ) || planA[a.rowA, a.colA] != planB[a.rowA, a.colA] )
						.Select( a => a.rowA ).Any();
		}

		private Table<String, Guid, Int32> CalculateNewBalancingPlan()
		{
			lock (_rebalanceLock)
			{
				// Engines with zero assignable threads are dropped before planning, so the
				// optimizer never sees them.
				var threadsByEngine = _sessionManager.WithSession( sess => _engineService.AssignableResolversThread() );
				foreach( var g in threadsByEngine.Where( pair => pair.Value == 0 ).Select( pair => pair.Key ).ToList() ) {
					threadsByEngine.Remove( g );
				}
				foreach( var connMonitorKey in _connMonitorsById.Keys ) {
					ConnectionStatsMonitor connMonitor;
					if( _connMonitorsById.TryGetValue( connMonitorKey, out connMonitor ) ) {
						var ts = DateTime.UtcNow;
						// A monitor updated for the first time just gets weight 1.0. On later
						// passes the weight grows or shrinks depending on pending requests and
						// connected threads.
						if( connMonitor.DynamicWeightLastUpdate.HasValue ) {
							if( connMonitor.CurrentRequestsCount > 0 ) {
								Int32 sumCoreRelatedContacted = 0;
								if( _connectedConnections.TryGetRow( connMonitorKey, out IReadOnlyDictionary<Guid, int> coreCountByEngine ) ) {
									sumCoreRelatedContacted = coreCountByEngine.Values.Sum();
								}
								// Pending requests with no connected thread anywhere make the
								// weight grow exponentially. Otherwise the weight is multiplied by
								// max(1 − 0.01·(1+…+n), 0.85) for n connected threads, with a
								// floor of 1. For example, n=3 gives 0.94, while n=5 and n=6 both
								// give 0.85. With no pending requests the weight drops by 25
								// percent, also floored at 1.
								if( sumCoreRelatedContacted == 0 ) {
									//exponentially increment dynamic connection value
									var elapsedMilliSecondsSinceLastUpdate = ( ts - connMonitor.DynamicWeightLastUpdate.Value ).TotalMilliseconds;
									//calculate the effective elapsed time, in case of scheduler pause or huge lag, this will avoid overincrement the weight
									var effectiveSecondsSinceLastWeightIncrementation = Math.Min( elapsedMilliSecondsSinceLastUpdate, ( _minRebalancingPeriod.TotalMilliseconds ) );
									// calculate the incremental factor
									// this is in base 2 exponent so that in DynamicConnectionWeightDoublingTime the dynamic weight gets doubled
									// this can be expressed in natural exponent as e^( secondsSinceIncremental / timeToDoubling * ln(2) )
									var incrementalFactor = Math.Pow( 2, effectiveSecondsSinceLastWeightIncrementation / DynamicConnectionWeightDoublingTime.TotalMilliseconds );
									// apply incremental factor with a limit, so overflow is not possible
									var newConnMonitorDynamicConnectionWeight = Math.Min( connMonitor.DynamicConnectionWeight * incrementalFactor, _dynamicConnectionWeightLimit );
									// Elapsed time counts at most one period, so each pass
									// multiplies by at most 2^(8000/30000) ≈ 1.203; starting from
									// 1.0, a pass 20 s later still yields about 1.203.
									connMonitor.DynamicConnectionWeight = newConnMonitorDynamicConnectionWeight;
								}
								else {
									//we are dealing with a very small request, we reduce the weight by 1% for each core contacted
									connMonitor.DynamicConnectionWeight = Math.Max( 1.0, Math.Max( ( 1.0 - 0.01 * Enumerable.Range( 1, sumCoreRelatedContacted ).Sum() ), 0.85 ) * connMonitor.DynamicConnectionWeight );
								}
							}
							else {
								//punish back hard the monitor
								//reduce dynamic weight by 25%
								connMonitor.DynamicConnectionWeight = Math.Max( 1.0, 0.75 * connMonitor.DynamicConnectionWeight );
							}
						}
						else {
							// First sight of this monitor, so there is no elapsed time to scale
							// by.
							connMonitor.DynamicConnectionWeight = 1.0;
						}
						// Stamped on every pass, so the next pass measures only the time since
						// this one.
						connMonitor.DynamicWeightLastUpdate = ts;
					}
				}

				// Statuses are refreshed and recently updated Error connections reset before
				// planning, so they can receive threads in this plan.
				_connectionStatusMonitor.RefreshStatus();
				this.ResetConnectionStatus();
				var connInfoMap = new Dictionary<String, OptimizerConnectionInfo>();
				foreach( var pair in _connMonitorsById ) {
					var connString = pair.Key;
					var connMonitor = pair.Value;
					var workLoad = connMonitor.CurrentPrioritizedProcessingTime;
					// Only weights above 1 change the workload; the result is capped at
					// UInt32.MaxValue.
					if( connMonitor.DynamicConnectionWeight > 1.0 ) {
						workLoad = CalculateWeightedWorkload( workLoad, connMonitor.DynamicConnectionWeight );
					}
					var connectionInfo = new OptimizerConnectionInfo {
						RequestCount = connMonitor.CurrentRequestsCount,
						Load = connMonitor.CurrentProcessingTime,
						PrioritizedLoad = connMonitor.CurrentPrioritizedProcessingTime,
						WeightedPrioritizedLoad = workLoad,
						StartupTime = connMonitor.StartupTime,
						ShutdownTime = connMonitor.ShutdownTime
					};
					connInfoMap.Add( connString, connectionInfo );
				}

				var errorAllocations = _connectionStatusMonitor.GetConnectionEngineErrorStatusTable();
				// The optimizer receives the live tables, not copies; this is safe only because
				// both callers hold _rebalanceLock.
				var optimizer = new MaxFlowMinCostPlanOptimizer( _options, _connectedConnections, _connectingConnections, errorAllocations, _disconnectingConnections, connInfoMap, threadsByEngine );
				var sw = new Stopwatch();
				sw.Start();
				Table<String, Guid, Int32> ret;
				try {
					ret = optimizer.Optimize();
				}
				catch( Exception e ) {
					// Logged and rethrown; an ImpossibleOptimizationException then reaches the
					// caller's dedicated handler.
					_log.Error( e.GetErrorMessage( "Unexpected error while calculating next plan" ) );
					throw;
				}
				sw.Stop();
				LogPlanTable( $"Optimization done in {sw.ElapsedMilliseconds} ms. New plan is:", LogSeverity.Debug, ret, _connectedConnections, threadsByEngine, _connectingConnections, _disconnectingConnections, errorAllocations );
				// The connected table stands in as the previous plan when computing shifts.
				SendPlanTableMonitoring( ret, _connectedConnections, _connectingConnections, _disconnectingConnections, errorAllocations );
				return ret;
			}
		}

		/// <summary>
		/// Builds a PlanMonitorRequest with one entry per connection and, inside it, one per
		/// engine. Rows are the plan's connections plus those still disconnecting on a plan engine,
		/// sorted, and engines are sorted by id. A second pass adds each engine's total cores.
		/// Nothing is sent when the plan or its keys are null.
		/// </summary>
		private void SendPlanTableMonitoring( Table<String, Guid, Int32> newPlan, Table<String, Guid, Int32> prevPlan, Table<String, Guid, Int32> connectingConnections,
			Table<String, Guid, Int32> disconnectingConnections, Table<String, Guid, Boolean> errorAllocations )
		{

			var planData = new PlanMonitorRequest {
				PlanMonitorRequestId = Guid.NewGuid(),
				PlanMonitorMessage = new PlanMonitorMessage { Connections = new List<PlanMonitorConnection>() }
			};
			if( newPlan == null || newPlan.ColumnsKey == null || newPlan.RowsKey == null )
				return;
			var engineIds = new List<Guid>( newPlan.ColumnsKey );
			engineIds.Sort();


			// A connection dropped from the plan but with threads still disconnecting stays
			// visible in the report.
			HashSet<string> connectionInDisconnecting = new HashSet<string>();
			foreach( var connId in disconnectingConnections.RowsKey ) {
				foreach( var engineId in engineIds ) {
					if( disconnectingConnections.TryGetValue( connId, engineId, out var heavyTasks ) && heavyTasks > 0 ) {
						connectionInDisconnecting.Add( connId );
					}
				}
			}

			List<string> connectionStringIds = new List<string>( newPlan.RowsKey.Union( connectionInDisconnecting ) );
			connectionStringIds.Sort();

			// first loop cycles connections keys
			var totalCoresContacted = new Dictionary<String, int>();
			foreach( var connId in connectionStringIds ) {

				// The factory's ConnectionString supplies the connection entry that engine data is
				// added to.
				var cs = this._connectionStringFactory( connId );
				var planMonitorConnection = cs.ToPlanMonitorConnection( connId );

				foreach( var engineId in engineIds ) {
					var planMonitorEngine = new PlanMonitorEngine {
						EngineId = engineId.ToString( "N" ).Substring( 0, 4 )
					};
					// scheduler tell engines which core IDs contact which connection
					var expectedCoresContacted = newPlan.GetOrElse( connId, engineId, 0 );
					var connectingConn = connectingConnections.GetOrElse( connId, engineId, 0 );
					var disconnectingConn = disconnectingConnections.GetOrElse( connId, engineId, 0 );
					planMonitorEngine.ExpectedCores = expectedCoresContacted;
					planMonitorEngine.ConnectingConnections = connectingConn;
					planMonitorEngine.DisconnectingConnections = disconnectingConn;
					planMonitorEngine.AllocationInError = errorAllocations[connId, engineId];

					// Engines are labelled by the first 4 hex characters of their id, and totals
					// are keyed by that label.
					if( totalCoresContacted.TryGetValue( planMonitorEngine.EngineId, out var currCore ) ) {
						totalCoresContacted[planMonitorEngine.EngineId] = currCore + expectedCoresContacted;
					}
					else {
						totalCoresContacted.Add( planMonitorEngine.EngineId, expectedCoresContacted );
					}
					// if prev map is available evaluate if new connection must be allocated
					if( prevPlan != null ) {
						// core ID previously were randomly assigned with the new planning algorithm we need
						// to evaluate deltas. Suppose cores id 1,2,3 coming from engineA, had been assigned to 
						// connection X and 2 new id coming again from engine A has been assigned
						// id = 1,2,3,4,5 and connection Y, this will result in: 1,2,3 that are already assigned to X
						// so no new connections will be created while 4,5 that are new must be connected to Y
						var coresPreviouslyAssigned = prevPlan.GetOrElse( connId, engineId, 0 );
						// For example, 5 planned cores against 3 previously connected gives a
						// shift of +2; a negative shift means threads are removed.
						var netGainForEngine = expectedCoresContacted - coresPreviouslyAssigned;
						planMonitorEngine.ConnectedConnections = coresPreviouslyAssigned;
						planMonitorEngine.ExpectedCoreShift = netGainForEngine;
					}

					planMonitorConnection.Engines.Add( planMonitorEngine );
				}

				// add aggregated information per connection
				if( _connMonitorsById.TryGetValue( connId, out var connMonitor ) ) {
					var dynamicConnWeight = connMonitor.DynamicConnectionWeight.ToString( "N3" );
					planMonitorConnection.Workload = connMonitor.CurrentProcessingTime;
					planMonitorConnection.PrioritizedWorkload = connMonitor.CurrentPrioritizedProcessingTime;
					planMonitorConnection.PrioritizedWeightedWorkload = CalculateWeightedWorkload( connMonitor.CurrentPrioritizedProcessingTime, connMonitor.DynamicConnectionWeight );
					planMonitorConnection.DynConnWeight = dynamicConnWeight;
					planMonitorConnection.Requests = connMonitor.CurrentRequestsCount;
					planMonitorConnection.StartUpTime = connMonitor.StartupTime;
					planMonitorConnection.ShutDownTime = connMonitor.ShutdownTime;
				}

				planData.PlanMonitorMessage.Connections.Add( planMonitorConnection );
			}

			// Totals are complete only after every connection is visited, hence a second pass; for
			// example, engine A with 2 cores for X and 3 for Y shows 5 on both entries.
			foreach( var connection in planData.PlanMonitorMessage.Connections ) {

				foreach( var engine in connection.Engines ) {
					if( totalCoresContacted.TryGetValue( engine.EngineId, out var totCore ) ) {
						engine.TotalCores = totCore;
					}
				}
			}

			_schedulerRabbitTopology.SendRequestToScheduler( planData );
		}

		/// <summary>
		/// Writes the plan as tab-separated lines: a header of engine labels and workload columns,
		/// one line per connection, then the thread capacity per engine. Every line ends with the
		/// same fresh GUID, so lines from one call can be grouped in interleaved logs.
		/// </summary>
		private void LogPlanTable( string firstString, LogSeverity logSeverity, Table<String, Guid, Int32> newPlan, Table<String, Guid, Int32> prevPlan, Dictionary<Guid, Int32> threadsByEngine, Table<String, Guid, Int32> connectingConnections, Table<String, Guid, Int32> disconnectingConnections, Table<String, Guid, Boolean> errorAllocations )
		{
			string uniqueLogId = Guid.NewGuid().ToString();

			WriteLogEntry( logSeverity, firstString );
			if( newPlan == null || newPlan.ColumnsKey == null || newPlan.RowsKey == null ) {
				WriteLogEntry( logSeverity, "Null values found - impossible to print" );
				return;
			}
			// Rows and engines are sorted as in SendPlanTableMonitoring, so the log and the
			// monitoring message list them in the same order.
			var engineIds = new List<Guid>( newPlan.ColumnsKey );
			engineIds.Sort();
			HashSet<string> connectionInDisconnecting = new HashSet<string>();
			foreach( var connId in disconnectingConnections.RowsKey ) {
				foreach( var engineId in engineIds ) {
					if( disconnectingConnections.TryGetValue( connId, engineId, out var heavyTasks ) && heavyTasks > 0 ) {
						connectionInDisconnecting.Add( connId );
					}
				}
			}
			List<string> connectionStringIds = new List<string>( newPlan.RowsKey.Union( connectionInDisconnecting ) );
			connectionStringIds.Sort();

			var sbEngineTable = new StringBuilder();
			foreach( Guid id in engineIds ) {
				sbEngineTable.AppendFormat( "\t{0}", id.ToString( "N" ).Substring( 0, 4 ) );
			}
			// Per-connection workload columns follow the engine columns, in this order.
			sbEngineTable.Append( "\tWorkload\tPrioritizedWorkload\tDynConnWeight\tWeightedWorkload\t#Req\tStartup\tShutdown" );
			WriteLogEntry( logSeverity, sbEngineTable + "\t" + uniqueLogId );
			var totalCoreEngine = new Dictionary<String, int>();
			// first loop cycles connections keys
			foreach( var connId in connectionStringIds ) {
				var sb = new StringBuilder( string.Format( "{0}\t", connId ) );

				foreach( var engineId in engineIds ) {
					var planMonitorEngine = new PlanMonitorEngine {
						EngineId = engineId.ToString( "N" ).Substring( 0, 4 )
					};

					// scheduler tell engines which core IDs contact which connection
					var expectedCoresContacted = newPlan.GetOrElse( connId, engineId, 0 );
					var connectingConn = connectingConnections.GetOrElse( connId, engineId, 0 );
					var disconnectingConn = disconnectingConnections.GetOrElse( connId, engineId, 0 );
					planMonitorEngine.ExpectedCores = expectedCoresContacted;
					planMonitorEngine.ConnectingConnections = connectingConn;
					planMonitorEngine.DisconnectingConnections = disconnectingConn;
					planMonitorEngine.AllocationInError = errorAllocations[connId, engineId];

					if( totalCoreEngine.TryGetValue( planMonitorEngine.EngineId, out var currCore ) ) {
						totalCoreEngine[planMonitorEngine.EngineId] = currCore + expectedCoresContacted;
					}
					else {
						totalCoreEngine.Add( planMonitorEngine.EngineId, expectedCoresContacted );
					}

					// if prev map is available evaluate if new connection must be allocated
					if( prevPlan != null ) {
						// core ID previously were randomly assigned with the new planning algorithm we need
						// to evaluate deltas. Suppose cores id 1,2,3 coming from engineA, had been assigned to 
						// connection X and 2 new id coming again from engine A has been assigned
						// id = 1,2,3,4,5 and connection Y, this will result in: 1,2,3 that are already assigned to X
						// so no new connections will be created while 4,5 that are new must be connected to Y
						var coresPreviouslyAssigned = prevPlan.GetOrElse( connId, engineId, 0 );
						var netGainForEngine = expectedCoresContacted - coresPreviouslyAssigned;
						// Cell format is planned,shift(connecting,previous,disconnecting); for
						// example, 5,2(1,3,0) means 5 planned, 3 already connected, 1 connecting
						// and none disconnecting.
						sb.AppendFormat( "{0},{1}({2},{3},{4})\t", expectedCoresContacted, netGainForEngine, connectingConn, coresPreviouslyAssigned, disconnectingConn );
						planMonitorEngine.ConnectedConnections = coresPreviouslyAssigned;
						planMonitorEngine.ExpectedCoreShift = netGainForEngine;
					}
					else {
						// Without a previous plan the shift is shown as "-" and the previous count
						// as 0.
						sb.AppendFormat( "{0},-,({1},0,{2}),\t", expectedCoresContacted, connectingConn, disconnectingConn );
					}

				}
				// add aggregated information per connection
				if( _connMonitorsById.TryGetValue( connId, out var connMonitor ) ) {
					var weightedWorkload = CalculateWeightedWorkload( connMonitor.CurrentPrioritizedProcessingTime, connMonitor.DynamicConnectionWeight );
					var dynamicConnWeight = connMonitor.DynamicConnectionWeight.ToString( "N3" );
					sb.AppendFormat( "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}", connMonitor.CurrentProcessingTime, connMonitor.CurrentPrioritizedProcessingTime, dynamicConnWeight, weightedWorkload, connMonitor.CurrentRequestsCount, connMonitor.StartupTime,
						connMonitor.ShutdownTime );
				}
				else {
					// Placeholders keep the columns aligned for connections that have no stats
					// monitor.
					sb.Append( "-\t-\t-\t-\t-\t-\t-" );
				}
				WriteLogEntry( logSeverity, sb + "\t" + uniqueLogId );
			}
			var sbThreads = new StringBuilder();
			bool hasThreads = false;
			if( threadsByEngine != null && threadsByEngine.Count > 0 ) {
				foreach( Guid id in engineIds ) {
					// Values follow the sorted engine order, under the matching header columns.
					sbThreads.AppendFormat( "\t{0}", threadsByEngine[id] );
					hasThreads = true;
				}
			}
			if( hasThreads ) {
				WriteLogEntry( logSeverity, sbThreads + "\t" + uniqueLogId );
			}

		}

		/// <summary>
		/// Routes a message to the logger method for its severity; any other severity value throws.
		/// </summary>
		private void WriteLogEntry( LogSeverity severity, String message )
		{
			switch( severity ) {
				case LogSeverity.Info:
					_log.Info( message );
					break;
				case LogSeverity.Debug:
					_log.Debug( message );
					break;
				case LogSeverity.Warn:
					_log.Warn( message );
					break;
				case LogSeverity.Error:
					_log.Error( message );
					break;
				case LogSeverity.Fatal:
					_log.Fatal( message );
					break;
				default:
					throw new ArgumentOutOfRangeException( "severity" );
			}
		}

		private Int64 CalculateWeightedWorkload( Int64 workload, Double dynConnWeight )
		{
			// The product is capped at UInt32.MaxValue before the cast, and the fraction is
			// truncated; for example, 1000 × 1.5 gives 1500.
			return (Int64)Math.Min( ( workload * dynConnWeight ), UInt32.MaxValue );
		}
	}
}
