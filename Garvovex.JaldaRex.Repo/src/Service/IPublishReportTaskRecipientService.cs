/*
 * Paged CRUD over PublishReportTaskRecipient, plus a SaveOrUpdate that takes and returns one
 * entity.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishReportTaskRecipientService : ICrudPagedService<PublishReportTaskRecipient>
    {
        PublishReportTaskRecipient SaveOrUpdate(PublishReportTaskRecipient pr);
    }
}
