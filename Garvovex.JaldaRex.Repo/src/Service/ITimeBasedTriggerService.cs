/*
 * Paged CRUD over time-based triggers. It returns enabled triggers grouped by task id or for one
 * task, and keeps a per-trigger fire count that can be checked against its limit and incremented.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ITimeBasedTriggerService : ICrudPagedService<TimeBasedTrigger>
    {
        Dictionary<Guid, List<TimeBasedTrigger>> GetEnabledTriggersOfAllEnabledTasks();
        IList<TimeBasedTrigger> GetEnabledTriggersByTask(Guid taskId);

        bool HasReachedFiresCountLimit(Guid triggerId);

        void IncrementFiresCount(Guid triggerId);
    }
}
