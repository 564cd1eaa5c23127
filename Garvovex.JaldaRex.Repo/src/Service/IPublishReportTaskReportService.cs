/*
 * Paged CRUD over PublishReportTaskReport, plus a SaveOrUpdate that returns an entity.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishReportTaskReportService : ICrudPagedService<PublishReportTaskReport>
    {
        PublishReportTaskReport SaveOrUpdate(PublishReportTaskReport pr);
    }
}
