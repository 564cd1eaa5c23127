/*
 * Derives permission checks for time-based triggers from those of T, the task type that owns them.
 * Queries are narrowed through a subquery built from the task filter's Expression and SubQuery.
 * Single-object checks load the owning task and hand it to the task filter.
 */
using System;
using System.Linq.Expressions;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class TimeBasedTriggerPermissionFilter<T> : ICrudPermissionFilter<TimeBasedTrigger>, IWhereSubQuery<TimeBasedTrigger> where T : Model.Task
    {
        private readonly ISessionManager _sessionManager;
        private readonly Action<TimeBasedTrigger> _checkRead;
        private readonly Action<TimeBasedTrigger> _checkUpdate;

        public TimeBasedTriggerPermissionFilter(ISessionManager sessionManager, ICrudPermissionFilter<T> mainPermissionFilter)
        {
            _sessionManager = sessionManager;
            // Built once per instance: the main filter's Expression is matched against its
            // SubQuery to keep permitted tasks, which are joined to their Triggers to select ids.
            var qo =
                QueryOver.Of<TimeBasedTrigger>()
                    .WithSubquery.WhereProperty(t => t.Task.Id)
                    .In(QueryOver.Of<T>().WithSubquery.WhereProperty(mainPermissionFilter.Expression).In(mainPermissionFilter.SubQuery)
                        .JoinQueryOver(at => at.Triggers)
                        .Select(t => t.Id))
                    .Select(tr => tr.Id);

            SubQuery = qo;
            _checkRead = t =>
            {
                var task = _sessionManager.GetCurrentSession().Get<T>(t.Task.Id);
                mainPermissionFilter.CheckRead(task);
            };

            // Create, update and delete all use this check, so changing a trigger in any way needs
            // update rights on its task, while reading needs only read rights.
            _checkUpdate = t =>
            {
                var task = _sessionManager.GetCurrentSession().Get<T>(t.Task.Id);
                mainPermissionFilter.CheckUpdate(task);
            };
        }

        public Expression<Func<TimeBasedTrigger, object>> Expression => (t => t.Id);

        public QueryOver<TimeBasedTrigger> SubQuery { get; set; }
        public void CheckRead(TimeBasedTrigger obj)
        {
            _checkRead(obj);
        }

        public void CheckCreate(TimeBasedTrigger obj)
        {
            _checkUpdate(obj);
        }

        public void CheckUpdate(TimeBasedTrigger obj)
        {
            _checkUpdate(obj);
        }

        public void CheckDelete(TimeBasedTrigger obj)
        {
            _checkUpdate(obj);
        }
    }
}
