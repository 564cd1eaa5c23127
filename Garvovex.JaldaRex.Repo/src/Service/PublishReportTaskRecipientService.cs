/*
 * Manages the recipients of one publish report task, whose id is fixed at construction, on top of
 * the generic CRUD base. Paging returns only that task's rows. Create and update both go through
 * SaveOrUpdate, which checks update permission on the task, rejects a recipient id already owned
 * by another task, and reattaches the task and recipient as session references before saving.
 * Delete runs the same permission and ownership checks before handing off to the base.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PublishReportTaskRecipientService : BaseCrudService<PublishReportTaskRecipient>, IPublishReportTaskRecipientService
    {
        private readonly Guid _taskId;
        private readonly ICrudPermissionFilter<PublishReportTask> _taskPermissionFilter;

        public PublishReportTaskRecipientService(ISessionManager sessionManager, QueryUtils queryUtils, Guid taskId, ICrudPermissionFilter<PublishReportTask> taskPermissionFilter) : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
            _taskPermissionFilter = taskPermissionFilter;
        }

        public override DataPage<PublishReportTaskRecipient> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters)
        {
            var session = GetSession();
            var criteria = session
                           .QueryOver<PublishReportTaskRecipient>()
                           .Where(p => p.PublishReportTask.Id == _taskId);
   
            var result = QueryUtils.GetDataPage<PublishReportTaskRecipient, PublishReportTaskRecipient>(criteria, page, pageSize, sorting, filters: filters);

            return result;
        }

        public override PublishReportTaskRecipient Create(PublishReportTaskRecipient pr)
        {
            return SaveOrUpdate(pr);
        }

        protected override bool OnUpdate(PublishReportTaskRecipient pr)
        {
            SaveOrUpdate(pr);

            return true;
        }

        /// <summary>Delete Task Recipient and Condition</summary>
        protected override PublishReportTaskRecipient OnDelete(Guid id)
        {
            // Deleting a recipient is checked as an update of the owning task, not as a delete.
            var publishReportTask = GetSession().Load<PublishReportTask>(_taskId);
            _taskPermissionFilter.CheckUpdate(publishReportTask);

            var existing = GetSession().Get<PublishReportTaskRecipient>(id);
            // An id that matches no row passes on to the base delete; only a row linked to a
            // different task is refused.
            if (existing != null && existing.PublishReportTask?.Id != _taskId)
            {
                throw new ArgumentException("Task recipient does not belong to this task", nameof(id));
            }

            return base.OnDelete(id);
        }

        #region Public Functions

        public PublishReportTaskRecipient SaveOrUpdate(PublishReportTaskRecipient pr)
        {
            var session = GetSession();
            var task = session.Load<PublishReportTask>(_taskId);
            _taskPermissionFilter.CheckUpdate(task);

            // Counts rows with this id under another task; a new recipient whose id matches no row
            // gives zero and passes.
            if (session.QueryOver<PublishReportTaskRecipient>().Where(e => e.Id == pr.Id && e.PublishReportTask.Id != _taskId).RowCount() > 0)
            {
                throw new ArgumentException("Task recipient does not belong to this task", nameof(pr));
            }

            // Replaces the caller's Recipient with a session reference by id, so only Recipient.Id
            // from the input is used; a null Recipient throws here.
            var recipient = session.Load<Recipient>(pr.Recipient.Id);

            pr.PublishReportTask = task;
            pr.Recipient = recipient;
            session.SaveOrUpdate(pr);

            return pr;
        }

        #endregion
    }
}
