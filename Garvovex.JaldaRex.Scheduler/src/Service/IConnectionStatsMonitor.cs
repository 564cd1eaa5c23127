/*
 * Declares read-only connection statistics: current request count, processing times, and startup
 * and shutdown times.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
	public interface IConnectionStatsMonitor
	{
		int CurrentRequestsCount { get; }
		long CurrentProcessingTime { get; }
		long CurrentPrioritizedProcessingTime { get; }
		int StartupTime { get; }
		int ShutdownTime { get; }
	}
}
