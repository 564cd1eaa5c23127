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
    /// How the load balancer reads the engines' allocation reports.
    /// </summary>
    public class LoadBalancingTests
    {
        private static readonly Guid EngineA = new Guid("00000000-0000-0000-0000-00000000000a");
        private static readonly Guid EngineB = new Guid("00000000-0000-0000-0000-00000000000b");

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
