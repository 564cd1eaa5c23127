/*
 * Stores a report import's template file from a stream with its extension, returns it as bytes or
 * as a File, and deletes it. File is aliased to the model type so it does not clash with
 * System.IO.File.
 */
using System.IO;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public interface IReportImportCachingService
    {
        void CacheTemplateFile(ReportImport import, Stream templateFileStream,string fileExtension);
        byte[] GetTemplateFileBytes(ReportImport import);
        File GetTemplateFile(ReportImport import);
        void DeleteTemplateFile(ReportImport import);
    }
}
