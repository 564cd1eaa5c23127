/*
 * Exports a report using a SecureString password and hands back a MemoryStream and a download file
 * name through out parameters. Import first extracts an uploaded file id into a ReportImport, and
 * Import then produces a Report from it.
 */
using System;
using System.IO;
using System.Security;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public interface IReportExportImportService
    {
        void GetExportFileInfo(Guid reportId, SecureString password, bool isInternetExplorer,
            out MemoryStream reportStream, out string downloadFileName);

        ReportImport ExtractImportFile(Guid fileId, SecureString password, Guid appId, Guid? reportId);
        Report Import(ReportImport import);
    }
}
