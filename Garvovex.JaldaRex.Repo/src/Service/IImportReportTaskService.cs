/*
 * Names the paged CRUD service for ImportReportTask entities, adding no members.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IImportReportTaskService : ICrudPagedService<ImportReportTask>
    {
    }
}
