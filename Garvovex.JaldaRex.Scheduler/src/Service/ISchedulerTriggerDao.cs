/*
 * Declares lookup of enabled time-based triggers, either for one task or grouped by task id across
 * all enabled tasks.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Scheduler.Service
{
	public interface ISchedulerTriggerDao
	{
		Dictionary<Guid, List<TimeBasedTrigger>> GetEnabledTriggersOfAllEnabledTasks();
		IList<TimeBasedTrigger> GetEnabledTriggersByTask(Guid taskId);
	}
}
