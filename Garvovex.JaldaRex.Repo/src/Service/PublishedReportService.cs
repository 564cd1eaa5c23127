/*
 * Records published report outputs and their stored files. The preview methods create the
 * PublishedReport row themselves, while the publish methods work on an existing row loaded by id.
 * On success the report stream is written through the file service to a folder and path derived
 * from the report, the file is attached and the status becomes "Ready". Any exception is logged
 * and sets the status to "Failed" with no file.
 */
using System;
using System.IO;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class PublishedReportService : BaseCrudService<PublishedReport>, IPublishedReportService
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(PublishedReportService));
        private readonly IAuthorizationService _authorizationService;
        private readonly FileNameResolver _fileNameResolver;
        private readonly IFileService _fileService;

        public PublishedReportService(ISessionManager sessionManager, IAuthorizationService authorizationService, QueryUtils queryUtils, IFileService fileService, FileNameResolver fileNameResolver) : base(sessionManager, queryUtils)
        {
            _authorizationService = authorizationService;
            _fileService = fileService;
            _fileNameResolver = fileNameResolver;
        }

        #region Preview

        public void CreateReportPreviewSuccess(PublishedReport report, Stream reportStream, string fileName, ReportFileExtensionId fileExtension)
        {
            try
            {
                // create publish report
                report = OnCreate(report);

                var fileFolderPath = _fileNameResolver.GetPublishedReportFolder(report);
                var filePath = _fileNameResolver.GetPublishedReportFile(report);

                // create file
                var file = _fileService.SaveOrUpdate(fileName, fileExtension.ToLowerInvariantString(), fileFolderPath, filePath, reportStream);

                // publish report
                report.File = file;
                report.Status = "Ready";
                OnUpdate(report);
            }
            catch (Exception ex)
            {
                // If OnCreate itself threw, report is still the caller's object, and the catch
                // marks and updates that object.
                _log.Error($"Error saving PublishedReport {report.Id}", ex, new NPLoggingContext { TaskId = report.TaskId, ReportId = report.Id });

                report.File = null;
                report.Status = "Failed";
                OnUpdate(report);
            }
        }

        /// <summary>
        /// Stores the failure as a new row holding the message; unlike the success path there is no
        /// file and no try block.
        /// </summary>
        public void CreateReportPreviewFailure(PublishedReport report, string message)
        {
            report.Status = "Failed";
            report.Error = message;
            OnCreate(report);
        }

        #endregion

        #region Publish

        public void PublishReportContent(Guid publishedReportId, Stream reportStream, string fileName, ReportFileExtensionId fileExtension)
        {
            var session = GetSession();
            // Nothing here calls Update or SaveOrUpdate, so changes to the loaded entity depend on
            // the session persisting them, unlike PublishReportFailure, which calls Update.
            var publishedReport = session.Load<PublishedReport>(publishedReportId);

            try
            {
                var fileFolderPath = _fileNameResolver.GetPublishedReportFolder(publishedReport);
                var filePath = _fileNameResolver.GetPublishedReportFile(publishedReport);

                // create file
                var file = _fileService.SaveOrUpdate(fileName, fileExtension.ToLowerInvariantString(), fileFolderPath, filePath, reportStream);

                // publish report
                publishedReport.File = file;
                publishedReport.Status = "Ready";
            }
            catch (Exception ex)
            {
                // The failure is recorded on the same entity instead of being rethrown, so callers
                // see no exception.
                _log.Error($"Error saving PublishedReport {publishedReport.Id}", ex, new NPLoggingContext { TaskId = publishedReport.TaskId, ReportId = publishedReport.Id });

                publishedReport.File = null;
                publishedReport.Status = "Failed";
            }
        }

        /// <summary>
        /// Records a failure reported by the caller on an existing row, keeping the message in
        /// Error; no file is touched.
        /// </summary>
        public void PublishReportFailure(Guid publishedReportId, string message)
        {
            var session = GetSession();
            var publishedReport = session.Load<PublishedReport>(publishedReportId);

            publishedReport.Status = "Failed";
            publishedReport.Error = message;
            session.Update(publishedReport);
        }

        #endregion
    }
}
