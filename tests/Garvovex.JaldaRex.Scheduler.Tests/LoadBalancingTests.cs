using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Scheduler.Service;
using Xunit;
using Allocation = Garvovex.JaldaRex.Common.Messages.EngineAllocationStatusMessage.ConnectionAllocation;
using Status = Garvovex.JaldaRex.Common.Messages.EngineAllocationStatusMessage.ConnectionStatus;

namespace Garvovex.JaldaRex.Scheduler.Tests
{
    /// <summary>
    /// How the load balancer shares the engines' resolvers among the connections with work, and
    /// how it reads the engines' allocation reports.
    /// </summary>
    public class LoadBalancingTests
    {
        private static readonly Guid EngineA = new Guid("00000000-0000-0000-0000-00000000000a");
        private static readonly Guid EngineB = new Guid("00000000-0000-0000-0000-00000000000b");

        [Fact]
        public void The_plan_gives_each_busy_connection_resolvers_within_each_engines_cores()
        {
            var info = new Dictionary<string, OptimizerConnectionInfo>
            {
                { "Navigator=SelneTro;AppId=sales", new OptimizerConnectionInfo { Load = 9000, PrioritizedLoad = 9000, WeightedPrioritizedLoad = 9000, RequestCount = 30, StartupTime = 1000, ShutdownTime = 100 } },
                { "Navigator=SelneTro;AppId=stock", new OptimizerConnectionInfo { Load = 1000, PrioritizedLoad = 1000, WeightedPrioritizedLoad = 1000, RequestCount = 3, StartupTime = 1000, ShutdownTime = 100 } }
            };
            var threads = new Dictionary<Guid, int> { { EngineA, 4 }, { EngineB, 2 } };
            var optimizer = new MaxFlowMinCostPlanOptimizer(new Options(), new Table<string, Guid, int>(), new Table<string, Guid, int>(),
                new Table<string, Guid, bool>(), new Table<string, Guid, int>(), info, threads);

            var plan = optimizer.Optimize();

            foreach (var connection in info.Keys)
                Assert.True(plan.GetOrElse(connection, EngineA, 0) + plan.GetOrElse(connection, EngineB, 0) > 0, connection);
            Assert.True(info.Keys.Sum(c => plan.GetOrElse(c, EngineA, 0)) <= 4);
            Assert.True(info.Keys.Sum(c => plan.GetOrElse(c, EngineB, 0)) <= 2);
            Assert.True(plan.GetOrElse("Navigator=SelneTro;AppId=sales", EngineA, 0) + plan.GetOrElse("Navigator=SelneTro;AppId=sales", EngineB, 0)
                        >= plan.GetOrElse("Navigator=SelneTro;AppId=stock", EngineA, 0) + plan.GetOrElse("Navigator=SelneTro;AppId=stock", EngineB, 0));
        }

        [Fact]
        public void Without_engine_cores_there_is_no_plan()
        {
            var optimizer = new MaxFlowMinCostPlanOptimizer(new Options(), new Table<string, Guid, int>(), new Table<string, Guid, int>(),
                new Table<string, Guid, bool>(), new Table<string, Guid, int>(),
                new Dictionary<string, OptimizerConnectionInfo> { { "Navigator=SelneTro;AppId=sales", new OptimizerConnectionInfo { Load = 10, RequestCount = 1 } } },
                new Dictionary<Guid, int> { { EngineA, 0 } });

            Assert.True(optimizer.Optimize().IsEmpty);
        }

        private static EngineAllocationStatusMessage Report(Guid engine, DateTime at, params (string Connection, Status Status)[] allocations) =>
            new EngineAllocationStatusMessage
            {
                EngineId = engine,
                LastAllocationMapTimestamp = at,
                ConnectionAllocations = allocations.Select(a => new Allocation { ConnectionString = a.Connection, Status = a.Status }).ToList()
            };

        [Fact]
        public void A_connection_is_in_error_when_an_engine_fails_it_and_stale_reports_are_ignored()
        {
            var monitor = new ConnectionStatusMonitor();
            var now = DateTime.UtcNow;

            monitor.ApplyStatusChange(Report(EngineA, now, ("sales", Status.Connected), ("stock", Status.Error)));
            monitor.ApplyStatusChange(Report(EngineB, now, ("sales", Status.Error), ("stock", Status.Error)));
            monitor.ApplyStatusChange(Report(EngineA, now.AddSeconds(-5), ("sales", Status.Error)));

            Assert.Equal(DataConnection.DataConnectionStatus.Error, monitor.GetConnectionStatus("sales"));
            Assert.Equal(DataConnection.DataConnectionStatus.Error, monitor.GetConnectionStatus("stock"));
            Assert.Equal(DataConnection.DataConnectionStatus.Unknown, monitor.GetConnectionStatus("other"));
            Assert.False(monitor.GetConnectionEngineErrorStatusTable().GetOrElse("sales", EngineA, false));
            Assert.True(monitor.GetConnectionEngineErrorStatusTable().GetOrElse("sales", EngineB, false));

            monitor.ApplyStatusChange(Report(EngineB, now.AddSeconds(1), ("sales", Status.Connected)));
            Assert.Equal(DataConnection.DataConnectionStatus.Ok, monitor.GetConnectionStatus("sales"));
        }
    }
}
