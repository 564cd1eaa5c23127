/*
 * Pages the recipients that can still be added to a publish-report task. A subquery collects the
 * recipient ids already attached to the task, and the outer query excludes them. When an existing
 * task-recipient entry is being edited, its id is passed in so that entry's own recipient is not
 * excluded.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class PublishReportTaskAvailableRecipientService : BaseCrudService<Recipient>, IPublishReportTaskAvailableRecipientService
    {
        private readonly System.Guid _taskId;
        private readonly System.Guid? _taskRecipientId;

        public PublishReportTaskAvailableRecipientService(ISessionManager sessionManager, QueryUtils queryUtils, System.Guid taskId, System.Guid? taskRecipientId)
            : base(sessionManager, queryUtils)
        {
            _taskId = taskId;
            _taskRecipientId = taskRecipientId;
        }

        public override DataPage<Recipient> GetDataPage(int page = 0, int pageSize = 50, System.Collections.Generic.IList<System.Collections.Generic.KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var alreadySelectedRecipients = QueryOver.Of<PublishReportTaskRecipient>().Where(u => u.PublishReportTask.Id == _taskId)
                .Select(r => r.Recipient.Id);

            if (_taskRecipientId != null)
            {
                // Drops the entry being edited from the exclusion list. For example, if a task has
                // recipients A and B and B's entry is being edited, only A is excluded.
                alreadySelectedRecipients.WhereNot(r => r.Id == _taskRecipientId.Value);
            }

            var recipients = session.QueryOver<Recipient>()
                .Where(r => r.Id != _taskRecipientId)
                .WithSubquery.WhereProperty(r => r.Id)
                .NotIn(alreadySelectedRecipients);

            return QueryUtils.GetDataPage(recipients, page, pageSize, sorting, filters);
        }
    }
}
