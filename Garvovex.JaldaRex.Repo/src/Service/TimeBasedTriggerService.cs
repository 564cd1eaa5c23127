/*
 * Stores the time-based triggers of one task, whose id is fixed when the service is built. Create
 * and update first validate a trigger and attach it to that task. Both then set NextRun from the
 * current UTC time. Delete first clears references from task executions. The remaining queries and
 * fire-count helpers let callers find enabled triggers and enforce event-count end limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Linq;
using NodaTime;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class TimeBasedTriggerService<TParent> : BaseCrudService<TimeBasedTrigger>, ITimeBasedTriggerService
        where TParent : Model.Task
    {
        /// <summary>
        /// Page queries, creates and updates all bind to this task. The lookup helpers further down
        /// take their own ids instead.
        /// </summary>
        private readonly Guid _taskId;
        private readonly IDateTimeZoneProvider _tzProvider;

        public TimeBasedTriggerService(ISessionManager sessionManager, Utils.QueryUtils queryUtils, IDateTimeZoneProvider tzProvider, Guid taskId, TimeBasedTriggerPermissionFilter<TParent> permissionFilter)
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _tzProvider = tzProvider;
            _taskId = taskId;
        }

        public override DataPage<TimeBasedTrigger> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();

            var query = session.QueryOver<TimeBasedTrigger>().Where(t => t.Task.Id == _taskId);

            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters);
        }

        /// <summary>
        /// Validation can change one-shot triggers before checking them. A failed check may clear
        /// isValid without a message, which gives the generic "Invalid trigger" error.
        /// </summary>
        private void ValidateTrigger(TimeBasedTrigger t)
        {
            bool isValid = true;
            string msg = null;

            switch (t.TriggerSchedule.TriggerScheduleType)
            {
                // For a one-shot trigger, the daily frequency becomes Once and every end condition
                // is turned off. After that, only Time is required.
                case TriggerScheduleType.OneShot:
                    // ignore schedule configuration
                    t.TriggerDailyFrequency.TriggerDailyFrequencyType = TriggerDailyFrequencyType.Once;
                    t.End.DateActive = false;
                    t.End.DayCountActive = false;
                    t.End.EventCountActive = false;
                    break;

                case TriggerScheduleType.DailyCardinalDay:
                    isValid = t.TriggerSchedule.DailyPeriod.HasValue;
                    break;

                case TriggerScheduleType.Weekly:
                    isValid = t.TriggerSchedule.WeeklyPeriod.HasValue;
                    break;

                // Any other schedule type fails validation.
                default:
                    isValid = false;
                    break;
            }

            switch (t.TriggerDailyFrequency.TriggerDailyFrequencyType)
            {
                case TriggerDailyFrequencyType.Once:
                    // The AND with isValid keeps an earlier failure from the schedule check.
                    isValid = isValid && t.TriggerDailyFrequency.Time.HasValue;
                    break;

                case TriggerDailyFrequencyType.Periodic:
                    isValid = isValid && t.TriggerDailyFrequency.StartTime.HasValue && t.TriggerDailyFrequency.EndTime.HasValue && t.TriggerDailyFrequency.PeriodMillis.HasValue;

                    // A start of 09:00 and an end of 08:00 fails with this message. Equal start
                    // and end times pass.
                    if (isValid && (t.TriggerDailyFrequency.EndTime.Value < t.TriggerDailyFrequency.StartTime.Value))
                    {
                        isValid = false;
                        msg = "Trigger daily frequency end time must be after start time";
                    }
                    break;

                default:
                    isValid = false;
                    break;
            }

            // Each end condition that is active must carry its value.
            isValid = isValid && (!t.End.DateActive || t.End.Date.HasValue);

            isValid = isValid && (!t.End.DayCountActive || t.End.DayCount.HasValue);

            isValid = isValid && (!t.End.EventCountActive || t.End.EventCount.HasValue);

            // Only the date part of End.Date is compared. An end on the same day as Start passes.
            if (isValid && t.End.DateActive && t.End.Date.Value.Date < t.Start.Date)
            {
                isValid = false;
                msg = "Trigger end date must be after start date";
            }

            if (!isValid)
            {
                throw new ServiceException(msg ?? "Invalid trigger", ServiceExceptionCode.InvalidTrigger);
            }
        }

        public override TimeBasedTrigger Create(TimeBasedTrigger t)
        {
            ValidateTrigger(t);

            var session = GetSession();

            // Load returns a reference to the bound task, which then adds the trigger before the
            // base create runs.
            t.Task = session.Load<Model.Task>(_taskId);
            t.Task.AddTrigger(t);

            // The first run is computed from the current UTC time.
            t.NextRun = t.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow);

            var created = base.Create(t);

            return created;
        }

        protected override bool OnUpdate(TimeBasedTrigger t)
        {
            ValidateTrigger(t);

            var session = GetSession();

            // Field values are copied onto the stored entity. FiresCount is not copied, so an edit
            // keeps the count already reached.
            var target = Get(t.Id);

            t.Task = session.Load<Model.Task>(_taskId);

            target.Description = t.Description;
            target.Enabled = t.Enabled;
            target.End = t.End;
            target.Name = t.Name; 
            target.Start = t.Start;
            target.Task = t.Task;
            target.TriggerDailyFrequency = t.TriggerDailyFrequency;
            target.TriggerSchedule = t.TriggerSchedule;
            target.TimeZone = t.TimeZone;
            // NextRun is recomputed from now on every update, even when the schedule is unchanged.
            target.NextRun = t.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow);
           
            session.Merge(target);

            return true;
        }

        protected override TimeBasedTrigger OnDelete(Guid id)
        {
            //We need to remove the reference to the triggers from the task executions 
            var session = GetSession();
            // An HQL bulk update nulls TaskExecution.Trigger for this id, so no execution still
            // points at the trigger when the base delete runs.
            var query = session.CreateQuery("update TaskExecution set Trigger = null where Trigger.Id = :id");
            query.SetParameter("id", id);
            query.ExecuteUpdate();

            return base.OnDelete(id);
        }

        public Dictionary<Guid, List<TimeBasedTrigger>> GetEnabledTriggersOfAllEnabledTasks()
        {
            var session = GetSession();

            // Reloads the enabled triggers of a single task, which costs one query per task.
            List<TimeBasedTrigger> LoadEnabledTriggersByTask(IGrouping<Guid, TimeBasedTrigger> r)
            {
                return session.Query<TimeBasedTrigger>().Where(trigger =>
                    trigger.Enabled &&
                    trigger.Task.Id == r.Key).ToList();
            }

            // Only tasks that are enabled and have at least one enabled trigger get a key. Other
            // tasks are absent from the result.
            var enabledTriggersByTask = session.Query<TimeBasedTrigger>()
                .Where(trigger => trigger.Enabled && trigger.Task.Enabled)
                .GroupBy(trigger => trigger.Task.Id)
                .ToDictionary(r => r.Key, LoadEnabledTriggersByTask);

            return enabledTriggersByTask;
        }

        public IList<TimeBasedTrigger> GetEnabledTriggersByTask(Guid taskId)
        {
            var session = GetSession();

            return session.Query<TimeBasedTrigger>().Where(t => t.Task.Id == taskId && t.Enabled).ToList();
        }

        public bool HasReachedFiresCountLimit(Guid triggerId)
        {
            var entity = Get(triggerId);

            // With EventCount set to 5, a FiresCount of 5 or more returns true. When
            // EventCountActive is false, the method returns false.
            if (entity.End.EventCountActive)
            {
                var fireCountLimit = entity.End.EventCount;
                var firesCount = entity.FiresCount;

                if (fireCountLimit <= firesCount)
                {
                    return true;
                }
            }

            return false;
        }

        public void IncrementFiresCount(Guid triggerId)
        {
            var session = GetSession();

            var entity = Get(triggerId);
            // The count is read, incremented and written back through Update in the current
            // session.
            entity.FiresCount++;

            session.Update(entity);
        }

        /// <summary>
        /// Takes the constructor's taskId and permissionFilter, while the resolver supplies the
        /// other dependencies.
        /// </summary>
        public delegate TimeBasedTriggerService<TParent> Factory(Guid taskId, TimeBasedTriggerPermissionFilter<TParent> permissionFilter);
    }
}
