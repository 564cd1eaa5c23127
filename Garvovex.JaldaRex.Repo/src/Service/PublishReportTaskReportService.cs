/*
 * Manages the report entries of one publish report task, fixed at construction, with the same task
 * scoping as the recipient service. SaveOrUpdate is the only write path for both create and
 * update. It checks task update permission when a filter is given and rejects a second entry with
 * the same report, output format and advanced settings. It also rejects repeated condition ids and
 * ids owned by another task. For an existing row it replaces the stored conditions with copies of
 * the input ones and copies fields onto the stored entity, which is then returned.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model;
using System.Linq;
using NHibernate.Util;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using ArgumentException = System.ArgumentException;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PublishReportTaskReportService : BaseCrudService<PublishReportTaskReport>, IPublishReportTaskReportService
    {
        private readonly ICrudPermissionFilter<PublishReportTask> _permissionFilter;
        private readonly Guid _taskId;

        public PublishReportTaskReportService(ISessionManager sessionManager, QueryUtils queryUtils, Guid taskId, ICrudPermissionFilter<PublishReportTask> permissionFilter) : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
            _permissionFilter = permissionFilter;
        }

        public override DataPage<PublishReportTaskReport> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, params QueryFilter[] filters)
        {
            var session = GetSession();
            var criteria = session
                           .QueryOver<PublishReportTaskReport>()
                           .Where(p => p.PublishReportTask.Id == _taskId);
   
            // The caller's filters are not forwarded here, so results are limited by task, page
            // and sorting only.
            var result = QueryUtils.GetDataPage<PublishReportTaskReport, PublishReportTaskReport>(criteria, page, pageSize, sorting, null);

            return result;
        }

        public override PublishReportTaskReport Create(PublishReportTaskReport pr)
        {
            return SaveOrUpdate(pr);
        }

        protected override bool OnUpdate(PublishReportTaskReport pr)
        {
            SaveOrUpdate(pr);

            return true;
        }

        /// <summary>Delete Task Report and Condition</summary>
        protected override PublishReportTaskReport OnDelete(Guid id)
        {
            // The permission filter is optional in this service; when it is null, no permission
            // check runs.
            if (_permissionFilter != null)
            {
                var publishReportTask = GetSession().Load<PublishReportTask>(_taskId);
                _permissionFilter.CheckUpdate(publishReportTask);
            }

            var existing = GetSession().Get<PublishReportTaskReport>(id);
            if (existing != null && existing.PublishReportTask?.Id != _taskId)
            {
                throw new ArgumentException("Task report does not belong to this task", nameof(id));
            }

            return base.OnDelete(id);
        }

        #region Public Functions

        public PublishReportTaskReport SaveOrUpdate(PublishReportTaskReport pr)
        {
            var session = GetSession();
            var task = GetSession().Load<PublishReportTask>(_taskId);

            if (_permissionFilter != null)
            {
                _permissionFilter.CheckUpdate(task);
            }

            // Excludes pr.Id itself, so saving an entry again without changes is not a duplicate;
            // SingleOrDefault throws if two or more stored rows already match.
            if (FindDuplicate(_taskId, pr.Report.Id, pr.Id, pr.OutputFormat, pr.AdvancedSettings) != null)
            {
                throw new ServiceException($"Duplicate Report Task OutputFormat", ServiceExceptionCode.DuplicatePublishReportTaskReport);
            }

            // Find duplicate Condition in TaskReport's conditions collection.
            if (FindDuplicateCondition(pr.Conditions) != null)
            {
                throw new InvalidOperationException($"Duplicate Task Report Condition");
            }

            var dbTaskReport = session.Get<PublishReportTaskReport>(pr.Id);

            if (dbTaskReport != null && dbTaskReport.PublishReportTask?.Id != _taskId)
            {
                throw new ArgumentException("Task report does not belong to this task", nameof(pr));
            }

            if (dbTaskReport != null)
            {
                // Clearing and flushing first sends the removal of the old conditions to the
                // database before any replacement condition is added.
                dbTaskReport.Conditions.Clear();
                session.Update(dbTaskReport);
                session.Flush();

                pr.Conditions.ForEach(c =>
                                      {
                                          // Copies each input condition into a new evaluation
                                          // bound to the stored entry instead of reusing the
                                          // caller's objects.
                                          dbTaskReport.AddCondition(new TaskReportToConditionEvaluation
                                                                    {
                                                                        Condition = c.Condition, ExpectedResult = c.ExpectedResult, Report = dbTaskReport
                                                                    });
                                      });
            }

            pr.PublishReportTask = task;
            // Also points the input conditions at pr, although for an existing row pr itself is
            // not saved, only dbTaskReport.
            pr.Conditions.ForEach(c => { c.Report = pr; });

            // Uses the stored row when one exists, otherwise the caller's new object; the field
            // copies below update whichever was chosen.
            var publishReportTask = (dbTaskReport ?? pr);
            // Only the report id from the input is used; the report is replaced by a session
            // reference.
            publishReportTask.Report = session.Load<Report>(pr.Report.Id);
            publishReportTask.OutputFormat = pr.OutputFormat;
            publishReportTask.Enabled = pr.Enabled;
            publishReportTask.IsEmailAttachment = pr.IsEmailAttachment;
            publishReportTask.Title = pr.Title;
            publishReportTask.AdvancedSettings = pr.AdvancedSettings;

            session.SaveOrUpdate(publishReportTask);

            return publishReportTask;
        }

        #endregion

        #region Private Functions

        private PublishReportTaskReport FindDuplicate(Guid taskId, Guid reportId, Guid taskReportId, ReportOutputFormatId outputFormatId, String advancedSettings)
        {
            var session = GetSession();

            return session
                   .QueryOver<PublishReportTaskReport>()
                   .Where(r => r.PublishReportTask.Id == taskId)
                   .Where(r => r.Report.Id == reportId)
                   .Where(r => r.Id != taskReportId)
                   .Where(r => r.OutputFormat == outputFormatId)
                   .Where(r => r.AdvancedSettings == advancedSettings)
                   .SingleOrDefault();
        }

        /// <summary>
        /// Groups by condition id and returns the extra members of repeated groups. For example,
        /// ids A, B, A yield one extra A, which is returned. Ids A, A, B, B yield two extras, so
        /// SingleOrDefault throws instead. An empty list or one without repeats returns null.
        /// </summary>
        private TaskReportToConditionEvaluation FindDuplicateCondition(IList<TaskReportToConditionEvaluation> conditions)
        { 
            return conditions
                   .GroupBy(c => c.Condition.Id)
                   .Where(c => c.Count() > 1)
                   .SelectMany(v => v.Skip(1))
                   .SingleOrDefault();
        }
        #endregion
    }
}
