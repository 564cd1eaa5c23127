/*
 * Manages the links between one publish report task, fixed at construction, and its conditions.
 * Listing returns only links of that task. Create and update both go through SaveOrUpdate, which
 * checks update rights on the task when a permission filter is supplied and refuses a link id that
 * already belongs to another task. It also refuses a second link to the same condition, then
 * attaches the task and condition and saves. Delete checks the same update right and that the link
 * belongs to this task before the base delete runs.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NHibernate;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PublishReportTaskConditionService : BaseCrudService<TaskToConditionEvaluation>, IPublishReportTaskConditionService
    {
        private readonly ICrudPermissionFilter<PublishReportTask> _permissionFilter;
        private readonly Guid _taskId;

        public PublishReportTaskConditionService(ISessionManager sessionManager, QueryUtils queryUtils, Guid taskId, ICrudPermissionFilter<PublishReportTask> permissionFilter)
            : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
            _permissionFilter = permissionFilter;
        }

        public override DataPage<TaskToConditionEvaluation> GetDataPage(int page = 0,
           int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            ISession session = GetSession();
            var taskConditions = session.QueryOver<TaskToConditionEvaluation>()
                .Where(c => c.PublishReportTask.Id == _taskId);

            return QueryUtils.GetDataPage(taskConditions, page, pageSize, sorting, filters);
        }

        /// <summary>
        /// Create and update share SaveOrUpdate, so both pass the same permission, ownership and
        /// duplicate checks.
        /// </summary>
        public override TaskToConditionEvaluation Create(TaskToConditionEvaluation c)
        {
            return SaveOrUpdate(c);
        }

        /// <summary>
        /// Always reports success, because every failure in SaveOrUpdate surfaces as an exception.
        /// </summary>
        protected override bool OnUpdate(TaskToConditionEvaluation c)
        {
            SaveOrUpdate(c);
            return true;
        }

        /// <summary>
        /// Removing a link counts as changing the parent task, so the task's update right is
        /// checked rather than a delete right.
        /// </summary>
        protected override TaskToConditionEvaluation OnDelete(Guid id)
        {
            if (_permissionFilter != null)
            {
                PublishReportTask task = GetSession().Load<PublishReportTask>(_taskId);
                _permissionFilter.CheckUpdate(task);
            }

            var existing = GetSession().Get<TaskToConditionEvaluation>(id);
            // An id that matches nothing skips this ownership check and is left to base.OnDelete;
            // the null-conditional also covers a link with no task.
            if (existing != null && existing.PublishReportTask?.Id != _taskId)
            {
                throw new ArgumentException("Task condition does not belong to this task", nameof(id));
            }

            return base.OnDelete(id);
        }

        public TaskToConditionEvaluation SaveOrUpdate(TaskToConditionEvaluation c)
        {
            ISession session = GetSession();
            PublishReportTask task = GetSession().Load<PublishReportTask>(_taskId);

            if (_permissionFilter != null)
            {
                _permissionFilter.CheckUpdate(task);
            }

            // Counts rows that have the incoming id but a different task, so a link of another
            // task cannot be rewritten through this service.
            if (session.QueryOver<TaskToConditionEvaluation>().Where(e => e.Id == c.Id && e.PublishReportTask.Id != _taskId).RowCount() > 0)
            {
                throw new ArgumentException("Task condition does not belong to this task", nameof(c));
            }

            // Excludes the link's own id so re-saving it is not counted as a duplicate: if link L1
            // already ties condition C to this task, a new link to C finds L1 and throws, while
            // re-saving L1 itself finds nothing; c.Condition must not be null.
            var firstFind = FindDuplicate(_taskId, c.Condition.Id, c.Id);
            if (firstFind != null)
            {
                throw new InvalidOperationException(string.Format("Duplicate Task Condition"));
            }

            // Overwrites any task the caller set, so the link is always attached to this service's
            // task, and replaces the caller's condition with a session-bound reference loaded by
            // id.
            c.PublishReportTask = task;
            c.Condition = session.Load<Condition>(c.Condition.Id);
            session.SaveOrUpdate(c);

            return c;
        }

        /// <summary>
        /// Finds another link from the same task to the same condition, ignoring the link that has
        /// taskConditionId.
        /// </summary>
        private TaskToConditionEvaluation FindDuplicate(Guid taskId, Guid conditionId, Guid taskConditionId)
        {
            ISession session = GetSession();

            var result = session.QueryOver<TaskToConditionEvaluation>()
                .Where(c => c.PublishReportTask.Id == taskId)
                .Where(c => c.Condition.Id == conditionId)
                .Where(c => c.Id != taskConditionId);

            return result.SingleOrDefault();
        }
    }
}
