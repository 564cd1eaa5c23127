/*
 * Lists, one page at a time, the conditions that can still be attached to a single publish report
 * task. These are conditions that belong to the same app as the task and are not yet linked to it
 * through a TaskToConditionEvaluation. The task id is fixed when the service is constructed.
 */
using NHibernate;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class PublishReportTaskAvailableConditionService : BaseCrudService<Condition>, IPublishReportTaskAvailableConditionService
    {
        private readonly Guid _taskId;

        public PublishReportTaskAvailableConditionService(ISessionManager sessionManager, QueryUtils queryUtils, Guid taskId) : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
        }

        public override DataPage<Condition> GetDataPage(int page = 0,
            int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            ISession session = GetSession();
            // Detached query of the ids of conditions already linked to this task.
            var assignedConditionsIds = QueryOver.Of<TaskToConditionEvaluation>()
                .Where(tc => tc.PublishReportTask.Id == _taskId)
                .Select(tc => tc.Condition.Id);

            // Excludes the linked conditions and keeps only those whose App equals the task's App,
            // found by a scalar subquery; if no task has this id, that subquery returns no row and
            // no condition matches.
            var conditionsFromTheSameApp = session.QueryOver<Condition>()
                .WithSubquery.WhereProperty(c => c.Id).NotIn(assignedConditionsIds)
                .WithSubquery.WhereProperty(c => c.App).Eq(QueryOver.Of<PublishReportTask>().Where(t => t.Id == _taskId).Select(t => t.App));

            // Paging, sorting and the caller's filters are applied on top of the restricted query
            // by QueryUtils.
            return QueryUtils.GetDataPage(conditionsFromTheSameApp, page, pageSize, sorting, filters);
        }
    }
}
