/*
 * Paged CRUD over published reports, with success and failure callbacks. The publishing callbacks
 * address a report by Guid, while the preview callbacks take the PublishedReport object. A success
 * carries a stream, file name and extension, and a failure carries a message.
 */
using System.IO;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishedReportService : ICrudPagedService<PublishedReport>
    {
        void PublishReportContent(System.Guid publishedReportId, Stream reportStream, string fileName,
            ReportFileExtensionId fileExtension);

        void PublishReportFailure(System.Guid publishedReportId, string message);

        void CreateReportPreviewSuccess(PublishedReport report, Stream reportStream, string fileName,
            ReportFileExtensionId fileExtension);

        void CreateReportPreviewFailure(PublishedReport report, string message);
    }
}
