/*
 * Reads time-based triggers through the NHibernate session from BaseService and returns only
 * triggers flagged Enabled, either grouped for all enabled tasks or for a single task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Scheduler.Service
{
    public class SchedulerTriggerDao : BaseService, ISchedulerTriggerDao
    {
        public SchedulerTriggerDao(ISessionManager sessionManager) : base(sessionManager)
        {
        }

        public Dictionary<Guid, List<TimeBasedTrigger>> GetEnabledTriggersOfAllEnabledTasks()
        {
            var session = GetSession();
            // Keys are ids of enabled tasks that have at least one enabled trigger. Each value
            // list comes from a separate query per task, so a task with no enabled triggers is
            // absent rather than mapped to an empty list.
            var enabledTriggersOfAllEnabledTasks = session.Query<TimeBasedTrigger>()
                .Where(trigger => (trigger.Enabled && trigger.Task.Enabled))
                .GroupBy(trigger => trigger.Task.Id)
                .ToDictionary(r => r.Key, r => session.Query<TimeBasedTrigger>().Where(trigger => (trigger.Enabled && trigger.Task.Id == r.Key)).ToList());
            return enabledTriggersOfAllEnabledTasks;
        }

        public IList<TimeBasedTrigger> GetEnabledTriggersByTask(Guid taskId)
        {
            var session = GetSession();
            var enabledTriggersByTask = session.Query<TimeBasedTrigger>()
                .Where(t => t.Task.Id == taskId && t.Enabled).ToList();
            return enabledTriggersByTask;
        }
    }
}
