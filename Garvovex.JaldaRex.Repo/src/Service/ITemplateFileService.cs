/*
 * Paged CRUD over template files, with the allowed report types and an upload check per type.
 */
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ITemplateFileService : ICrudPagedService<TemplateFile>
    {
        string[] AllowedReportTypes { get; }
        bool CanUpload(ReportTypeId type);
    }
}
