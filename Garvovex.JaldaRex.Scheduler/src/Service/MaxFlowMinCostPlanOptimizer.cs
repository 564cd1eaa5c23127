/*
 * Builds and solves a min-cost max-flow problem with Google OR-Tools to decide how many resolver
 * cores each engine should give to each connection in the next plan. Optimize reads the current
 * connected, connecting, disconnecting and error allocation tables and the per-connection load
 * figures. It numbers the graph nodes in a fixed order (source, engines, cores, connections,
 * optional fairness slot nodes, sink) and derives per-engine and per-connection arc capacities.
 * PopulateSolverInputArrays turns this into parallel arc arrays and node supplies,
 * InternalOptimize passes them to the solver, and ConvertSolutionToTable reads the
 * core-to-connection flows back as a connection-by-engine count table. All intermediate state
 * lives in instance fields that Optimize rebuilds, so the private steps only work in that order
 * and after Optimize has filled the maps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Google.OrTools.Graph;
using Garvovex.JaldaRex.Common.Utils;
using MinCostFlow = Google.OrTools.Graph.MinCostFlow;

namespace Garvovex.JaldaRex.Scheduler.Service
{
    /// <summary>
    /// Keeps references to the caller's allocation tables and rebuilds every graph field on each
    /// Optimize call, so two overlapping Optimize calls on one instance would overwrite each
    /// other's fields.
    /// </summary>
    public class MaxFlowMinCostPlanOptimizer
    {
        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(MaxFlowMinCostPlanOptimizer));
        /// <summary>
        /// Length of one planning period in milliseconds; ceil(PlanPeriodMs / startupTime) gives
        /// how many connection startups fit in a period, e.g. a 3000 ms startup gives ceil(2.67) =
        /// 3.
        /// </summary>
        private const double PlanPeriodMs = 8000;

        private readonly Options _options;
        /// <summary>
        /// Allocation tables are keyed by connection name (row) and engine id (column); the int
        /// tables hold resolver counts and the bool table marks engine/connection pairs in error.
        /// </summary>
        private readonly Table<string, Guid, int> _connectedAlloc;
        private readonly Table<string, Guid, int> _connectingAlloc;
        private readonly Table<string, Guid, bool> _errorAlloc;
        private readonly Table<string, Guid, int> _disconnectingAlloc;
        private readonly Dictionary<string, OptimizerConnectionInfo> _connectionsInfo;
        private readonly Dictionary<Guid, int> _engineMaxThreads;

        /// <summary>
        /// Subset of _engineMaxThreads with a thread count above zero; only these engines get graph
        /// nodes, and the fallback union filters by it.
        /// </summary>
        private Dictionary<Guid, int> _validEngineThreads;
        /// <summary>
        /// Connection name to its graph node index and back; connection nodes follow the core nodes
        /// in sorted name order.
        /// </summary>
        private Dictionary<string, int> _connectionToNodeMap;
        private Dictionary<int, string> _nodeToConnectionMap;
        /// <summary>
        /// Engine node index (1.._engines) to engine id, assigned in ascending Guid order.
        /// </summary>
        private Dictionary<int, Guid> _nodeToEngineMap;
        /// <summary>
        /// Per engine, Item1 is its first core node index and Item2 its core count, so its cores
        /// occupy Item1 .. Item1 + Item2 - 1.
        /// </summary>
        private Dictionary<Guid, Tuple<int, int>> _engineToCoreNodeRangeMap;
        private Dictionary<int, Guid> _coreNodeToEngineMap;

        /// <summary>
        /// Counts of the engines with threads, their summed threads (one core node each) and the
        /// connections placed in the graph.
        /// </summary>
        private int _engines;
        private int _cores;
        private int _connections;

        /// <summary>
        /// Graph size and the flow pushed from source to sink; _supply never exceeds _cores.
        /// </summary>
        private int _nodes;
        private int _arcs;
        private int _supply;

        /// <summary>
        /// Parallel arrays indexed by arc id; index i must equal the id the solver returns for the
        /// i-th added arc, because ConvertSolutionToTable reads flows back by that id.
        /// </summary>
        private int[] _startNodes;
        private int[] _endNodes;
        private int[] _supplies;
        private int[] _capacities;
        private long[] _unitCosts;

        /// <summary>
        /// Marks (core node, connection node) pairs where the core is counted as already working
        /// for the connection; each core gets at most one mark.
        /// </summary>
        private Table<int, int, bool> _coreNodeConnNodeUseStatus;
        /// <summary>
        /// Resolver counts summed over all valid engines per connection, from the connected and
        /// connecting tables.
        /// </summary>
        private Dictionary<string, int> _connectedResolversForConn;
        private Dictionary<string, int> _connectingResolversForConn;

        /// <summary>
        /// Number of cores the connection may receive in this plan; always at least 1.
        /// </summary>
        private Dictionary<string, int> _connectionArcCapacity;
        /// <summary>
        /// Engines whose marked cores plus disconnecting resolvers fill all their threads; new
        /// connections on them are charged the shutdown time of the core's current connection.
        /// </summary>
        private HashSet<Guid> _enginesCompletelyUsed;
        private long _totalRequests;
        private long _totalLoad;
        /// <summary>
        /// Per engine, the summed startup time of every connection with connecting resolvers on it,
        /// used as a cost for opening another connection there.
        /// </summary>
        private Dictionary<Guid, int> _possibleConnectingPhaseTimeToWait;
        /// <summary>
        /// Capacity of the source-to-engine arc, i.e. the most cores the engine may use.
        /// </summary>
        private Dictionary<Guid, int> _engineArcCapacity;

        /// <summary>
        /// Stores the given references without copying; Optimize reads them each time it runs, so
        /// changes the caller makes between calls are seen by the next plan.
        /// </summary>
        public MaxFlowMinCostPlanOptimizer(
            Options options,
            Table<string, Guid, int> connectedAlloc,
            Table<string, Guid, int> connectingAlloc,
            Table<string, Guid, bool> errorAlloc,
            Table<string, Guid, int> disconnectingAlloc,
            Dictionary<string, OptimizerConnectionInfo> connectionsInfo,
            Dictionary<Guid, int> engineMaxThreads)
        {
            if (options == null) throw new ArgumentNullException("options");
            if (connectedAlloc == null) throw new ArgumentNullException("connectedAlloc");
            if (connectingAlloc == null) throw new ArgumentNullException("connectingAlloc");
            if (errorAlloc == null) throw new ArgumentNullException("errorAlloc");
            if (disconnectingAlloc == null) throw new ArgumentNullException("disconnectingAlloc");
            if (connectionsInfo == null) throw new ArgumentNullException("connectionsInfo");
            if (engineMaxThreads == null) throw new ArgumentNullException("engineMaxThreads");

            _options = options;
            _connectedAlloc = connectedAlloc;
            _connectingAlloc = connectingAlloc;
            _errorAlloc = errorAlloc;
            _disconnectingAlloc = disconnectingAlloc;
            _connectionsInfo = connectionsInfo;
            _engineMaxThreads = engineMaxThreads;
        }

        /// <summary>
        /// Works on instance fields and recounts _cores from zero on each call. It returns an empty table
        /// when no engine has threads, and it throws ImpossibleOptimizationException when the
        /// solver finds no solution.
        /// </summary>
        public Table<string, Guid, int> Optimize()
        {
            // Works on instance fields and recounts _cores from zero on each call.
            Log.DebugFormat("Calculating next optimal plan. Connection fairness policy: {0}. Force unused resolver closure policy: {1}",
                _options.ConnectionFairnessPolicy, _options.ForceUnusedResolversClosurePolicy);

            //engines and cores
            var enginesWithMaxThreads = new List<KeyValuePair<Guid, int>>(_engineMaxThreads.Count);
            // Engines with zero or negative threads are dropped here and get no nodes or arcs.
            _validEngineThreads = new Dictionary<Guid, int>(_engineMaxThreads.Count);
            _cores = 0;

            foreach (var kv in _engineMaxThreads)
            {
                var mtr = kv.Value;
                if (mtr > 0)
                {
                    _validEngineThreads.Add(kv.Key, mtr);
                    enginesWithMaxThreads.Add(kv);
                    _cores += mtr;
                }
            }

            _engines = enginesWithMaxThreads.Count;

            // No engine means no cores, so the plan is an empty table regardless of load.
            if (_engines == 0 || _cores == 0)
            {
                Log.Debug("Optimization not performed because there are no engines/cores to use");
                return new Table<string, Guid, int>();
            }

            // Sorting by Guid makes node numbering independent of dictionary enumeration order, so
            // the same input gives the same graph.
            enginesWithMaxThreads.Sort((pairA, pairB) => pairA.Key.CompareTo(pairB.Key));

            Log.DebugFormat("Engines available {0}, cores available {1}", _engines, _cores);

            var sb = new StringBuilder();
            // Node 0 is the source, engines take nodes 1.._engines, and cores start right after
            // them; e.g. 2 engines with 3 and 2 threads give engine nodes 1, 2 and core nodes 3-5
            // and 6-7.
            var nodeIdx = 1;
            var coreIdxsStart = 1 + _engines;

            _coreNodeToEngineMap = new Dictionary<int, Guid>(_cores);
            _engineToCoreNodeRangeMap = new Dictionary<Guid, Tuple<int, int>>(_engines);
            _nodeToEngineMap = new Dictionary<int, Guid>(_engines);

            foreach (var keyValue in enginesWithMaxThreads)
            {
                var engineId = keyValue.Key;
                var coresInEngine = keyValue.Value;

                _nodeToEngineMap[nodeIdx] = engineId;
                _engineToCoreNodeRangeMap[engineId] = Tuple.Create(coreIdxsStart, coresInEngine);

                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.Append(string.Format("Engine {0}, cores {1}, engineIdx {2}, coreIndexes: ", engineId, coresInEngine, nodeIdx));
                }
                #endregion

                for (var j = 0; j < coresInEngine; j++)
                {
                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        sb.AppendFormat("{0} ", coreIdxsStart);
                    }
                    #endregion

                    _coreNodeToEngineMap[coreIdxsStart++] = engineId;
                }

                nodeIdx++;

                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine();
                }
                #endregion
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                Log.Debug(sb.ToString());
            }
            #endregion

            //connections
            var connections = new HashSet<string>();

            _totalRequests = 0;
            _totalLoad = 0;
            // Smallest startup time among connections with requests; it bounds the incremental
            // engine capacity below and stays int.MaxValue only when no connection has requests.
            var minStartupTimeFromConnectionLoads = int.MaxValue;

            foreach (var pair in _connectionsInfo)
            {
                var connInfo = pair.Value;
                var requestCount = connInfo.RequestCount;

                if (requestCount > 0)
                {
                    _totalRequests += requestCount;
                    _totalLoad += connInfo.Load;
                    minStartupTimeFromConnectionLoads = Math.Min(minStartupTimeFromConnectionLoads, connInfo.StartupTime);

                    connections.Add(pair.Key);
                }
            }

            // With no requests or no load there is nothing to weigh; every policy except Disabled
            // returns an empty plan, which releases all resolvers, while Disabled keeps the
            // current connecting and connected counts.
            if (_totalRequests == 0 || _totalLoad == 0)
            {
                Log.Debug("Optimization not performed because there are no requests/load");

                return _options.ForceUnusedResolversClosurePolicy != Options.ForceUnusedResolversClosure.Disabled
                    ? new Table<string, Guid, int>()
                    : ConnectingAndConnectedUnion();
            }

            // Under the other policies, connections without requests that still hold connected or
            // connecting resolvers on a valid engine stay in the graph, so their cores can keep
            // working on them instead of being freed.
            if (_options.ForceUnusedResolversClosurePolicy != Options.ForceUnusedResolversClosure.OnlyForConnectionsWithNoLoad
                &&
                _options.ForceUnusedResolversClosurePolicy != Options.ForceUnusedResolversClosure.AggressivelyBasedOnConnectionLoad)
            {
                foreach (var conn in _connectedAlloc.RowsKey)
                {
                    if (!connections.Contains(conn) && _connectionsInfo.ContainsKey(conn))
                    {
                        var connectedAlloc = _connectedAlloc.Row(conn);

                        if (connectedAlloc.Any(connectedAllocPair => _validEngineThreads.ContainsKey(connectedAllocPair.Key) && connectedAllocPair.Value > 0))
                        {
                            connections.Add(conn);
                        }
                    }
                }

                foreach (var conn in _connectingAlloc.RowsKey)
                {
                    if (!connections.Contains(conn) && _connectionsInfo.ContainsKey(conn))
                    {
                        var connectingAlloc = _connectingAlloc.Row(conn);

                        if (connectingAlloc.Any(connectingAllocPair => _validEngineThreads.ContainsKey(connectingAllocPair.Key) && connectingAllocPair.Value > 0))
                        {
                            connections.Add(conn);
                        }
                    }
                }
            }

            // Sorting by name fixes connection node order; connection nodes start at 1 + _engines
            // + _cores.
            var connectionsList = new List<string>(connections);
            connectionsList.Sort();

            _connections = connectionsList.Count;

            #region Log
            if (Log.IsDebugEnabled)
            {
                var unusedResolversLogicLog = _options.ConnectionFairnessPolicy == Options.ConnectionFairness.Enabled ?
                    string.Format(". Connection fairness enabled. Decrease gain policy: {0}", _options.ResolverGainDecreasePolicy)
                    : string.Empty;
                Log.DebugFormat("Connections to consider: {0}{1}", _connections, unusedResolversLogicLog);
            }
            #endregion

            var connIdxsStart = coreIdxsStart;

            _nodeToConnectionMap = new Dictionary<int, string>(_connections);
            _connectionToNodeMap = new Dictionary<string, int>(_connections);
            _connectingResolversForConn = new Dictionary<string, int>(_connections);
            _connectedResolversForConn = new Dictionary<string, int>(_connections);

            // Starts at the engine count and is decremented for each engine in error on the
            // connection, giving the number of engines that may open it.
            var engineTimesUsedForConnection = new Dictionary<string, int>(_connections);
            foreach (var connection in connectionsList)
            {
                _connectionToNodeMap.Add(connection, connIdxsStart);
                _nodeToConnectionMap.Add(connIdxsStart, connection);
                connIdxsStart++;

                _connectingResolversForConn[connection] = 0;
                _connectedResolversForConn[connection] = 0;
                engineTimesUsedForConnection[connection] = _engines;
            }

            _coreNodeConnNodeUseStatus = new Table<int, int, bool>();
            var totalConnectingOrConnected = 0;
            _enginesCompletelyUsed = new HashSet<Guid>();
            _possibleConnectingPhaseTimeToWait = new Dictionary<Guid, int>();
            _engineArcCapacity = new Dictionary<Guid, int>(_engines);
            var totalEngineArcCapacity = 0;
            // Incremental capping applies only with more than one engine; with one engine its full
            // thread count is always used.
            var useIncrementalEngineCapacityIncrease = _options.IncrementalEngineCapacityIncrease && _engines > 1;
            // Minimum extra capacity an engine may grow by per period; e.g. a 2000 ms fastest
            // startup gives ceil(8000 / 2000) = 4.
            var minIncrementalEngineCapacity = Math.Ceiling(PlanPeriodMs / minStartupTimeFromConnectionLoads);

            foreach (var engineId in enginesWithMaxThreads.Select(kv => kv.Key))
            {
                var coreNodeRange = EngineToCoreNodeRange(engineId);
                var coreIdxInEngine = 0;

                var requestsForThisEngine = 0;
                var loadForThisEngine = 0;
                var startupTimeForThisEngine = 0;
                var disconnectingCount = 0;

                // Walks connections in sorted order and hands each one the next run of consecutive
                // cores of this engine, one per connecting or connected resolver, stopping when
                // the engine's cores run out.
                foreach (var connection in connectionsList)
                {
                    // Each engine in error on this connection reduces how many engines may open it
                    // in the capacity formula below.
                    if (_errorAlloc.GetOrElse(connection, engineId, false))
                    {
                        engineTimesUsedForConnection[connection]--;
                    }

                    var connIdx = ConnectionToNode(connection);

                    var connectingCount = _connectingAlloc.GetOrElse(connection, engineId, 0);
                    _connectingResolversForConn[connection] += connectingCount;

                    var connectedCount = _connectedAlloc.GetOrElse(connection, engineId, 0);
                    _connectedResolversForConn[connection] += connectedCount;

                    disconnectingCount += _disconnectingAlloc.GetOrElse(connection, engineId, 0);
                    var connectingOrConnectedCount = connectingCount + connectedCount;
                    requestsForThisEngine += connectingCount;
                    loadForThisEngine += connectedCount;
                    startupTimeForThisEngine += connectingCount > 0 ? _connectionsInfo[connection].StartupTime : 0;

                    totalConnectingOrConnected += connectingOrConnectedCount;
                    var i = 0;
                    var coreIdxInEngineStart = coreNodeRange.Item1 + coreIdxInEngine;
                    // The loop stops at the engine's core count, so extra resolvers beyond the
                    // threads are counted in totals but not marked on any core.
                    while (coreIdxInEngine + i < coreNodeRange.Item2 && i < connectingOrConnectedCount)
                    {
                        _coreNodeConnNodeUseStatus[coreIdxInEngineStart + i, connIdx] = true;
                        i++;
                    }

                    coreIdxInEngine += i;
                }

                var mtx = _validEngineThreads[engineId];
                // Marked cores plus disconnecting resolvers equal to the thread count means no
                // core is idle, so a new connection here must displace one already in use.
                if (coreIdxInEngine + disconnectingCount == mtx)
                {
                    _enginesCompletelyUsed.Add(engineId);
                }

                _possibleConnectingPhaseTimeToWait[engineId] = startupTimeForThisEngine;
                // With incremental capping, capacity is current connected load plus the larger of
                // current connecting count and the minimum increment, capped at the thread count;
                // e.g. mtx 8, connected 3, connecting 1, increment 4 gives min(8, 3 + 4) = 7.
                // Without it, int.MaxValue makes the result the thread count.
                var engineCapacity = (int)Math.Min(mtx,
                    useIncrementalEngineCapacityIncrease ? loadForThisEngine + Math.Max(requestsForThisEngine, minIncrementalEngineCapacity) : int.MaxValue);
                _engineArcCapacity[engineId] = engineCapacity;
                totalEngineArcCapacity += engineCapacity;
            }

            var totalConnArcLoadOverGlobalLoad = 0d;
            // Each connection's share is _cores * sqrt(load * requests) / sqrt(totalLoad *
            // totalRequests); by the Cauchy-Schwarz inequality the shares of connections with
            // requests sum to at most _cores. E.g. 10 cores and two connections with (load 4,
            // requests 1) and (load 1, requests 4) give 2 * 2 = 4 each.
            var connArcLoadOverGlobalLoadCoefficient = _cores / Math.Sqrt(_totalLoad * _totalRequests);
            var connArcLoadOverGlobalLoad = new Dictionary<string, double>(_connections);

            foreach (var connection in connectionsList)
            {
                var connInfo = _connectionsInfo[connection];
                var val = connArcLoadOverGlobalLoadCoefficient * Math.Sqrt((double)connInfo.Load * connInfo.RequestCount);
                totalConnArcLoadOverGlobalLoad += val;
                connArcLoadOverGlobalLoad[connection] = val;
            }

            var totalConnectionArcCapacityCeiling = (int)Math.Ceiling(totalConnArcLoadOverGlobalLoad);
            // Supply is the largest of current use, total engine capacity and the rounded-up share
            // sum, capped at _cores.
            _supply = Math.Min(_cores, Math.Max(totalConnectingOrConnected, Math.Max(totalEngineArcCapacity, totalConnectionArcCapacityCeiling)));
            // Scale factor for the shares; it is below 1 only when _supply is smaller than the
            // share sum, shrinking every share proportionally.
            var supplyTotalConnArcOverCapacity = Math.Min(1, _supply / totalConnArcLoadOverGlobalLoad);

            #region  Log
            if (Log.IsDebugEnabled)
            {
                sb = new StringBuilder();
            }
            #endregion

            _connectionArcCapacity = new Dictionary<string, int>(_connections);
            foreach (var connection in connectionsList)
            {
                var connInfo = _connectionsInfo[connection];
                var connectedResolvers = _connectedResolversForConn[connection];
                var connectingResolvers = _connectingResolversForConn[connection];
                // Capacity = max(1, max(current resolvers, min(scaled share rounded up, requests,
                // connected + min(max(startups per period * usable engines, connecting), requests
                // - connected)))), with current resolvers taken as 0 under the aggressive policy.
                // E.g. requests 10, connected 2, connecting 1, startup 4000 ms, 2 usable engines,
                // share 5.3: max(2*2, 1) = 4, min(4, 8) = 4, 2 + 4 = 6, min(6, 10, 6) = 6, result
                // 6.
                _connectionArcCapacity[connection] = (int)Math.Max(1,
                    Math.Max(_options.ForceUnusedResolversClosurePolicy == Options.ForceUnusedResolversClosure.AggressivelyBasedOnConnectionLoad ? 0 : connectingResolvers + connectedResolvers,
                        Math.Min(Math.Ceiling(supplyTotalConnArcOverCapacity * connArcLoadOverGlobalLoad[connection]),
                        Math.Min(connInfo.RequestCount,
                        connectedResolvers + Math.Min(Math.Max(Math.Ceiling(PlanPeriodMs / connInfo.StartupTime) * engineTimesUsedForConnection[connection], connectingResolvers),
                            Math.Max(0, connInfo.RequestCount - connectedResolvers))))));

                #region  Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine(string.Format("Connection {0}, connectionIdx {1}, connectionArcCapacities {2}, _connectionArcCapacity {3}",
                        connection, ConnectionToNode(connection), connArcLoadOverGlobalLoad[connection], _connectionArcCapacity[connection]));
                }
                #endregion
            }

            #region  Log
            if (Log.IsDebugEnabled)
            {
                Log.Debug(sb.ToString());
            }
            #endregion

            // Base graph has source, engines, cores, connections and sink; arcs are source-engine,
            // engine-core and one per core and connection pair.
            _nodes = _engines + _cores + _connections + 2;
            _arcs = _engines + _cores + _cores * _connections;

            // With fairness, each connection gets one extra node per unit of arc capacity and two
            // arcs per extra node (connection to slot, slot to sink); without it, one
            // connection-to-sink arc per connection.
            if (_options.ConnectionFairnessPolicy == Options.ConnectionFairness.Enabled)
            {
                foreach (var connection in connectionsList)
                {
                    var connExtraArcSize = _connectionArcCapacity[connection];
                    _nodes += connExtraArcSize;
                    _arcs += connExtraArcSize * 2;
                }
            }
            else
            {
                _arcs += _connections;
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("totalConnectingOrConnected {0}, totalEngineArcCapacity {1}, totalConnectionArcCapacityCeiling {2}, " +
                    "supplyTotalConnArcOverCapacity {3}, _supply {4}, _nodes {5}, _arcs {6}",
                    totalConnectingOrConnected, totalEngineArcCapacity, totalConnectionArcCapacityCeiling,
                    supplyTotalConnArcOverCapacity, _supply, _nodes, _arcs);
            }
            #endregion

            PopulateSolverInputArrays();

            return InternalOptimize();
        }

        /// <summary>
        /// Fills the arc arrays in a fixed layout the solver and ConvertSolutionToTable rely on:
        /// source-engine arcs at 0.._engines-1, engine-core arcs next, then core-connection arcs in
        /// core-major order, then connection-to-sink arcs (possibly via fairness slots) at the end.
        /// Needs every map and capacity computed by Optimize.
        /// </summary>
        private void PopulateSolverInputArrays()
        {
            // The sink is the highest node index; the fairness slot nodes, if any, sit just below
            // it.
            var lastNode = _nodes - 1;
            _startNodes = new int[_arcs];
            _endNodes = new int[_arcs];
            _capacities = new int[_arcs];
            _unitCosts = new long[_arcs];
            var sb = new StringBuilder("First part of the graph\n");

            // from source to engine
            for (var i = 0; i < _engines; i++)
            {
                var engineIdx = i + 1;
                _startNodes[i] = 0;
                _endNodes[i] = engineIdx;
                var engineId = NodeToEngine(engineIdx);
                // Engine arc capacity limits how many of the engine's cores can receive flow,
                // regardless of its thread count.
                _capacities[i] = _engineArcCapacity[engineId];
                _unitCosts[i] = 0;

                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}",
                        i, _startNodes[i], _endNodes[i], _capacities[i], _unitCosts[i]));
                }
                #endregion
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                sb.AppendLine("\nSecond part of the graph");
            }
            #endregion

            // from engine to core
            var k = _engines;
            // Every engine-core arc has capacity 1 and no cost, so each core carries at most one
            // unit and thus serves at most one connection.
            for (var i = 0; i < _engines; i++)
            {
                var engineIdx = i + 1;
                var engineId = NodeToEngine(engineIdx);
                var coreNodeRange = EngineToCoreNodeRange(engineId);
                var coresStartInNodesArr = coreNodeRange.Item1;
                var coresInEngine = coreNodeRange.Item2;

                for (var m = 0; m < coresInEngine; m++)
                {
                    _startNodes[k] = engineIdx;
                    _endNodes[k] = coresStartInNodesArr + m;
                    _capacities[k] = 1;
                    _unitCosts[k] = 0;

                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}",
                            k, _startNodes[k], _endNodes[k], _capacities[k], _unitCosts[k]));
                    }
                    #endregion

                    k++;
                }
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                sb.AppendLine("\nThird part of the graph");
            }
            #endregion

            var coreIdx0 = 1 + _engines;
            var firstConnIdx = 1 + _engines + _cores;
            var arrayIdxStart = _engines + _cores;

            // from core to connection
            for (var i = 0; i < _cores; i++)
            {
                // Core i's arcs occupy a block of _connections entries, so the arc for core i and
                // connection j is at _engines + _cores + i * _connections + j.
                var arrayIdxNode = arrayIdxStart + _connections * i;
                var coreIdx = coreIdx0 + i;
                var engineId = CoreNodeToEngine(coreIdx);

                // Shutdown time of the connection this core currently holds, or 0 if the core
                // holds none; each core is marked for at most one connection.
                var shutdownStageTimeInUnitCostToUseIt = 0;
                var possibleConnectingPhaseTimeToWaitInUnitCostToUseIt = _possibleConnectingPhaseTimeToWait[engineId];

                IReadOnlyDictionary<int, bool> connsInUse;
                if (_coreNodeConnNodeUseStatus.TryGetRow(coreIdx, out connsInUse))
                {
                    foreach (var kv in connsInUse)
                    {
                        if (kv.Value)
                        {
                            var connUsed = NodeToConnection(kv.Key);
                            shutdownStageTimeInUnitCostToUseIt = _connectionsInfo[connUsed].ShutdownTime;
                        }
                    }
                }

                for (var j = 0; j < _connections; j++)
                {
                    var connIdx = firstConnIdx + j;
                    var connection = NodeToConnection(connIdx);
                    var connInfo = _connectionsInfo[connection];
                    var connectionArcCapacity = _connectionArcCapacity[connection];

                    var isConnInCoreClosure = _coreNodeConnNodeUseStatus[coreIdx, connIdx];
                    // Per-core gain for the connection is its load spread over its allowed cores;
                    // a higher load makes the arc more negative and more attractive to the solver.
                    var loadCoefficient = (double)connInfo.Load / connectionArcCapacity;
                    double engineGainToUseNewConn = 0;
                    double stopWorkingOnCurrentConnectionCoefficient = 0;
                    double gainLossDuringOpeningPhase = 0;

                    var arrayIdx = arrayIdxNode + j;
                    var isEngineInError = _errorAlloc[connection, engineId];
                    _startNodes[arrayIdx] = coreIdx;
                    _endNodes[arrayIdx] = connIdx;

                    // A core already on this connection keeps it at a cost of minus the load gain
                    // times the keep-working percentage, regardless of error or load state.
                    if (isConnInCoreClosure)
                    {
                        _capacities[arrayIdx] = 1;
                        _unitCosts[arrayIdx] = (long)Math.Max(long.MinValue, Math.Min(
                            Math.Round(-loadCoefficient * _options.KeepWorkingCoreOnConnectionGainPercent), long.MaxValue));
                    }
                    else if (isEngineInError || connInfo.RequestCount == 0 || connInfo.Load == 0)
                    {
                        _capacities[arrayIdx] = 0;
                        _unitCosts[arrayIdx] = (long)Math.Max(long.MinValue, Math.Min(
                            Math.Round(0d), long.MaxValue));
                    }
                    else
                    {
                        _capacities[arrayIdx] = 1;
                        var usedResolversSoFar = _connectedResolversForConn[connection] + _connectingResolversForConn[connection];
                        // Fraction of the connection's capacity already taken by existing
                        // resolvers; it scales every switching penalty, so a connection that
                        // already has most of its resolvers is costlier to open on yet another
                        // core.
                        var usedGuaranteeCoefficientSoFar = usedResolversSoFar / (double)connectionArcCapacity;
                        if (_enginesCompletelyUsed.Contains(engineId))
                        {
                            // Only on fully used engines does a new connection force a core off
                            // its current work, so only there is the shutdown time charged.
                            stopWorkingOnCurrentConnectionCoefficient = shutdownStageTimeInUnitCostToUseIt * usedGuaranteeCoefficientSoFar;
                        }
                        engineGainToUseNewConn = connInfo.StartupTime * usedGuaranteeCoefficientSoFar;
                        gainLossDuringOpeningPhase = possibleConnectingPhaseTimeToWaitInUnitCostToUseIt * usedGuaranteeCoefficientSoFar;
                        // Cost = -load gain + (startup time + engine's pending startup time +
                        // shutdown time when fully used) * used fraction; e.g. load 100 over
                        // capacity 4, startup 2000, used 1 of 4, no other penalties: -25 + 500 =
                        // 475.
                        var unitCostToUseThisConnWithResolver = (-loadCoefficient + engineGainToUseNewConn + stopWorkingOnCurrentConnectionCoefficient
                            + gainLossDuringOpeningPhase);
                        _unitCosts[arrayIdx] = (long)Math.Max(long.MinValue, Math.Min(
                            Math.Round(unitCostToUseThisConnWithResolver), long.MaxValue));
                    }

                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}, " +
                            "coreAlreadyUsedOnConn {5}, isEngineInErrorOnConnection {6}, -gainToUseConnection {7}, _keepWorkingOnCurrentConnectionCoefficient {8}, " +
                            "gainLossDuringOpeningPhase {9}, possibleGainLossDuringClosingPhaseOfPrevConn {10}, possibleGainLossDuringConnectingPhaseOfAnotherResolver {11}",
                            arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx], isConnInCoreClosure, isEngineInError,
                            -loadCoefficient, _options.KeepWorkingCoreOnConnectionGainPercent, engineGainToUseNewConn, stopWorkingOnCurrentConnectionCoefficient,
                            gainLossDuringOpeningPhase));
                    }
                    #endregion
                }
            }

            // Connection-to-sink arcs start right after the core-connection block and fill up to
            // _arcs.
            var connArcsStart = arrayIdxStart + _cores * _connections;

            if (_options.ConnectionFairnessPolicy == Options.ConnectionFairness.Enabled)
            {
                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine("\nFourth part of the graph");
                }
                #endregion

                // Slot node k (counted across all connections) is firstConnIdx + _connections + k,
                // so slots of all connections form one contiguous range just below the sink.
                var fourthPartArcEnd = firstConnIdx + _connections;
                var extraArcEndCount = 0;
                for (var i = 0; i < _connections; i++)
                {
                    var connIdx = firstConnIdx + i;
                    var connection = NodeToConnection(connIdx);
                    var connectionArcCapacity = _connectionArcCapacity[connection];
                    var arrayIdx = connArcsStart + extraArcEndCount;

                    // A single-slot connection gets its whole weighted prioritized load as the
                    // negative cost of that one slot.
                    if (connectionArcCapacity == 1)
                    {
                        _startNodes[arrayIdx] = connIdx;
                        _endNodes[arrayIdx] = fourthPartArcEnd + extraArcEndCount;
                        _capacities[arrayIdx] = 1;
                        _unitCosts[arrayIdx] = -_connectionsInfo[connection].WeightedPrioritizedLoad;
                        extraArcEndCount++;

                        #region Log
                        if (Log.IsDebugEnabled)
                        {
                            sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}, remainingWeightedPrioritizedLoadToAssign 0",
                                arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx]));
                        }
                        #endregion
                    }
                    else
                    {
                        //give a part of the weighted load in negative to this resolver, then what is left is distributed in the other resolvers
                        var remainingWeightedPrioritizedLoadToAssign = _connectionsInfo[connection].WeightedPrioritizedLoad;

                        _startNodes[arrayIdx] = connIdx;
                        _endNodes[arrayIdx] = fourthPartArcEnd + extraArcEndCount;
                        _capacities[arrayIdx] = 1;
                        // First slot takes ResolverGainCoefficient of the weight; the rest is
                        // shared by the remaining slots. E.g. weight 100, coefficient 0.5,
                        // capacity 3: first slot -50, remaining 50.
                        long unitCostForConnWithResolver = (long)Math.Round(remainingWeightedPrioritizedLoadToAssign * _options.ResolverGainCoefficient);
                        _unitCosts[arrayIdx] = -unitCostForConnWithResolver;
                        remainingWeightedPrioritizedLoadToAssign = Math.Max(0, remainingWeightedPrioritizedLoadToAssign - unitCostForConnWithResolver);
                        extraArcEndCount++;

                        #region Log
                        if (Log.IsDebugEnabled)
                        {
                            sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}, remainingWeightedPrioritizedLoadToAssign {5}",
                                arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx], remainingWeightedPrioritizedLoadToAssign));
                        }
                        #endregion

                        //now distribute remaining weight in the other arcs
                        var equalAssignableWeight = (long)Math.Round((double)remainingWeightedPrioritizedLoadToAssign / (connectionArcCapacity - 1));
                        var equalAssignableWeightNegAbsVal = (long)Math.Round(-(double)remainingWeightedPrioritizedLoadToAssign / (connectionArcCapacity - 1));

                        for (var j = 1; j < connectionArcCapacity; j++)
                        {
                            arrayIdx = connArcsStart + extraArcEndCount;

                            _startNodes[arrayIdx] = connIdx;
                            _endNodes[arrayIdx] = fourthPartArcEnd + extraArcEndCount;
                            _capacities[arrayIdx] = 1;

                            //what is the gain for this resolver?
                            if (_options.ResolverGainDecreasePolicy == Options.ResolverGainDecrease.Proportional)
                            {
                                //if last use all left
                                if (j < connectionArcCapacity - 1)
                                {
                                    unitCostForConnWithResolver = (long)Math.Round(remainingWeightedPrioritizedLoadToAssign * _options.ResolverGainCoefficient);
                                    _unitCosts[arrayIdx] = -unitCostForConnWithResolver;
                                }
                                else
                                {
                                    unitCostForConnWithResolver = remainingWeightedPrioritizedLoadToAssign;
                                    _unitCosts[arrayIdx] = -remainingWeightedPrioritizedLoadToAssign;
                                }
                            }
                            else
                            {
                                unitCostForConnWithResolver = equalAssignableWeight;
                                _unitCosts[arrayIdx] = equalAssignableWeightNegAbsVal;
                            }

                            // The remainder is clamped at zero, since rounding can make the equal
                            // shares add up to more than the weight.
                            remainingWeightedPrioritizedLoadToAssign = Math.Max(0, remainingWeightedPrioritizedLoadToAssign - unitCostForConnWithResolver);

                            extraArcEndCount++;

                            #region Log
                            if (Log.IsDebugEnabled)
                            {
                                sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}, remainingWeightedPrioritizedLoadToAssign {5}",
                                    arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx], remainingWeightedPrioritizedLoadToAssign));
                            }
                            #endregion
                        }
                    }
                }

                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine("\nFifth part of the graph");
                }
                #endregion

                // Each slot node gets one capacity-1, zero-cost arc to the sink, laid out in the
                // last extraArcEndCount entries in slot order.
                for (var i = extraArcEndCount; i > 0; i--)
                {
                    var arrayIdx = _arcs - i;
                    _startNodes[arrayIdx] = lastNode - i;
                    _endNodes[arrayIdx] = lastNode;
                    _capacities[arrayIdx] = 1;
                    _unitCosts[arrayIdx] = 0;

                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}",
                            arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx]));
                    }
                    #endregion
                }
            }
            else
            {
                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine("\nFourth part of the graph");
                }
                #endregion

                // One arc per connection to the sink, in the last _connections entries; connection
                // node lastNode - i walks from the first connection node upward.
                for (var i = _connections; i > 0; i--)
                {
                    var arrayIdx = _arcs - i;
                    var connIdx = lastNode - i;
                    var connection = NodeToConnection(connIdx);
                    var connectionArcCapacity = _connectionArcCapacity[connection];
                    _startNodes[arrayIdx] = connIdx;
                    _endNodes[arrayIdx] = lastNode;
                    _capacities[arrayIdx] = connectionArcCapacity;
                    // Each unit on this arc earns the weight divided by capacity, so filling it
                    // fully earns about the whole weight, e.g. weight 90, capacity 3 gives -30 per
                    // core.
                    _unitCosts[arrayIdx] = (long)Math.Round(-(double)_connectionsInfo[connection].WeightedPrioritizedLoad / connectionArcCapacity);

                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        sb.AppendLine(string.Format("Arc {0}, _startNode {1}, _endNode {2}, _capacity {3}, _unitCost {4}",
                            arrayIdx, _startNodes[arrayIdx], _endNodes[arrayIdx], _capacities[arrayIdx], _unitCosts[arrayIdx]));
                    }
                    #endregion
                }
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                Log.Debug(sb.ToString());
            }
            #endregion

            // Only the source supplies and only the sink demands; all other nodes are transit
            // nodes.
            _supplies = new int[_nodes];

            _supplies[0] = _supply;

            for (var i = 1; i < lastNode; i++)
            {
                _supplies[i] = 0;
            }

            _supplies[lastNode] = -_supply;
        }

        /// <summary>
        /// Loads the arrays into a new solver, asks it for the largest flow up to the source supply
        /// at least cost, and converts the result. A status other than optimal or feasible ends in
        /// ImpossibleOptimizationException carrying the inputs.
        /// </summary>
        private Table<string, Guid, int> InternalOptimize()
        {
            using (var solver = new MinCostFlow())
            {
                for (var i = 0; i < _arcs; i++)
                {
                    var arcId = solver.AddArcWithCapacityAndUnitCost(_startNodes[i], _endNodes[i], _capacities[i], _unitCosts[i]);
                    // The solver's arc id must equal the array index, since ConvertSolutionToTable
                    // reads Tail, Head and Flow by that index.
                    if (arcId != i)
                    {
                        throw new Exception("Optimizer internal error");
                    }
                }

                for (var i = 0; i < _nodes; i++)
                {
                    solver.SetNodeSupply(i, _supplies[i]);
                }

                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var solutionResult = solver.SolveMaxFlowWithMinCost();
                stopwatch.Stop();
                var elapsedMs = stopwatch.ElapsedMilliseconds;

                // Both optimal and feasible results are accepted and converted the same way.
                if (solutionResult == MinCostFlowBase.Status.OPTIMAL || solutionResult == MinCostFlowBase.Status.FEASIBLE)
                {
                    #region Log
                    if (Log.IsDebugEnabled)
                    {
                        var cost = solver.OptimalCost();
                        var maxFlow = solver.MaximumFlow();

                        Log.Debug(string.Format("{0} plan found. Stats: cores to use {1}/{2} ({3:P}), cost {4}, solver elapsed ms {5}",
                            solutionResult == MinCostFlowBase.Status.OPTIMAL ? "Optimal" : "Feasible",
                            maxFlow, _cores, (double)maxFlow / _cores, cost, elapsedMs));
                    }
                    #endregion

                    return ConvertSolutionToTable(solver);
                }

                Log.WarnFormat("Solution not found. Solver status: {0}", solutionResult);

                throw new ImpossibleOptimizationException()
                {
                    ConnectionsInfo = _connectionsInfo,
                    EngineMaxThreads = _engineMaxThreads,
                    CurrentPlan = _connectedAlloc,
                    ConnectingConnections = _connectingAlloc,
                    DisconnectingConnections = _disconnectingAlloc,
                    ErrorAllocations = _errorAlloc
                };
            }
        }

        /// <summary>
        /// Reads only the core-to-connection arcs; since each has capacity at most 1, its flow is 0
        /// or 1 and adds that many resolvers for the core's engine on the connection.
        /// </summary>
        private Table<string, Guid, int> ConvertSolutionToTable(MinCostFlow solutionFound)
        {
            var sb = new StringBuilder("Next plan\n");
            var solutionTable = new Table<string, Guid, int>();

            var arrayIdxStart = _engines + _cores;

            // from core to connection
            for (var i = arrayIdxStart; i < arrayIdxStart + _cores * _connections; i++)
            {
                var coreNodeIdx = solutionFound.Tail(i);
                var connectionNodeIdx = solutionFound.Head(i);
                var ret = (int)solutionFound.Flow(i);

                #region Log
                if (Log.IsDebugEnabled)
                {
                    sb.AppendLine(string.Format("Arc {0} from CoreIdx {1} to ConnectionIdx {2} is {3}",
                        i, coreNodeIdx, connectionNodeIdx, ret == 1 ? "SELECTED" : "NOT SELECTED"));
                }
                #endregion

                // Summing over cores turns per-core choices into per-engine counts, e.g. two
                // selected cores of one engine on one connection give a count of 2.
                solutionTable[NodeToConnection(connectionNodeIdx), CoreNodeToEngine(coreNodeIdx)] += ret;
            }

            #region Log
            if (Log.IsDebugEnabled)
            {
                foreach (var engineId in solutionTable.ColumnsKey)
                {
                    sb.AppendLine(string.Format("\nEngine {0} allocations:", engineId));
                    foreach (var conn in solutionTable.RowsKey)
                    {
                        sb.AppendLine(string.Format("Connection {0}, Resolvers {1}", conn, solutionTable.GetOrElse(conn, engineId, 0)));
                    }
                }

                Log.Debug(sb.ToString());
            }
            #endregion

            return solutionTable;
        }

        /// <summary>
        /// Node lookups read the maps Optimize filled; they throw for indices or ids not in the
        /// current graph.
        /// </summary>
        private Guid CoreNodeToEngine(int coreNodeIdx)
        {
            return _coreNodeToEngineMap[coreNodeIdx];
        }

        private Tuple<int, int> EngineToCoreNodeRange(Guid engineId)
        {
            return _engineToCoreNodeRangeMap[engineId];
        }

        private Guid NodeToEngine(int engineNodeIdx)
        {
            return _nodeToEngineMap[engineNodeIdx];
        }

        private string NodeToConnection(int connectionNodeIdx)
        {
            return _nodeToConnectionMap[connectionNodeIdx];
        }

        private int ConnectionToNode(string connection)
        {
            return _connectionToNodeMap[connection];
        }

        /// <summary>
        /// Current plan kept when Disabled sees no requests: for each known connection, connecting
        /// plus connected resolver counts on valid engines, skipping zero or negative counts.
        /// </summary>
        private Table<string, Guid, int> ConnectingAndConnectedUnion()
        {
            var solutionTable = new Table<string, Guid, int>();

            foreach (var conn in _connectionsInfo.Keys)
            {
                IReadOnlyDictionary<Guid, int> allocPerEngine;
                if (_connectingAlloc.TryGetRow(conn, out allocPerEngine))
                {
                    foreach (var pair in allocPerEngine)
                    {
                        var engineId = pair.Key;
                        if (_validEngineThreads.ContainsKey(engineId))
                        {
                            var resolversCount = pair.Value;
                            if (resolversCount > 0)
                            {
                                // Connecting counts are set first and connected counts added on
                                // top.
                                solutionTable[conn, engineId] = resolversCount;
                            }
                        }
                    }
                }

                if (_connectedAlloc.TryGetRow(conn, out allocPerEngine))
                {
                    foreach (var pair in allocPerEngine)
                    {
                        var engineId = pair.Key;
                        if (_validEngineThreads.ContainsKey(engineId))
                        {
                            var resolversCount = pair.Value;
                            if (resolversCount > 0)
                            {
                                solutionTable[conn, engineId] += resolversCount;
                            }
                        }
                    }
                }
            }

            // Valid engines without any allocation are added as empty columns, so the result
            // covers every engine with threads; an empty table is returned as is.
            if (solutionTable.IsEmpty) return solutionTable;

            foreach (var pair in _validEngineThreads)
            {
                var engineId = pair.Key;

                if (!solutionTable.ContainsColumn(engineId))
                {
                    solutionTable.AddColumn(engineId);
                }
            }

            return solutionTable;
        }
    }
}
