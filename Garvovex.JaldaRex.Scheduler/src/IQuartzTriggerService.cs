/*
 * Declares a disposable service that pings tasks and triggers, removes triggers by id, and shuts
 * down.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface IQuartzTriggerService : IDisposable
	{
		void PingTask(Guid taskId);
		void PingTrigger(Guid taskId, Guid triggerId);
		void RemoveTrigger(Guid triggerId);
		void Shutdown();
	}
}
