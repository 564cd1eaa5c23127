using Garvovex.JaldaRex.Common.Messages;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Service
{
    /// <summary>
    /// The plan monitor's entry for one connection string, before its engines and workload are
    /// added. PlanMonitorConnection has no field naming the connection, so the entry starts empty.
    /// </summary>
    public static class PlanMonitorConnectionExtensions
    {
        public static PlanMonitorConnection ToPlanMonitorConnection(this ConnectionString connectionString, string connectionStringId)
        {
            return new PlanMonitorConnection();
        }
    }
}
