/*
 * Builds relative folder and file names for stored items and touches no disk; folders and file
 * names come back separately for callers to combine. Per-entity folders nest under the apps folder
 * plus the app id formatted with "N", and every result stays relative to whatever base the caller
 * resolves it against.
 */
using Garvovex.JaldaRex.Repo.Model;
using System.IO;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class FileNameResolver
    {
        const string NsqFileExtension = ".nsq";
        const string ConnectionCacheFileExtension = ".cache";

        const string AppsFolderName = "apps";
        const string OnDemandsFolderName = "ondemand";
        const string ConnectionsFolderName = "connections";
        const string TemplatesFolderName = "templates";
        const string ReportsFolderName = "reports";
        /// <summary>
        /// The backslash sits inside the constant, so it stays a backslash whatever separator
        /// Path.Combine uses; SamlConfigFolderName works the same way.
        /// </summary>
        const string ImportReportsFolderName = "imports\\reports";
        const string ImagesFolderName = "images";
        const string TempFolderName = "tmp";
        const string SamlConfigFolderName = @"settings\saml";

        public string GetAppFolderPath()
        {
            return AppsFolderName;
        }

        /// <summary>
        /// A relative name gives a FileInfo resolved against the process's current directory, not
        /// against any folder of this class.
        /// </summary>
        public FileInfo GetFile(string nameOrRelativePath)
        {
            return new FileInfo(nameOrRelativePath);
        }

        public string GetAppFileFolder(App app)
        {
            // Every per-app folder below builds on this one, so the entity passed in must have its
            // App (or Report.App) set.
            return Path.Combine(GetAppFolderPath(), app.Id.ToString("N"));
        }

        // OnDemand
        public string GetOnDemandResultFolder()
        {
            return Path.Combine(OnDemandsFolderName, "responses");
        }

        public string GetOnDemandResultFile(OnDemandRequest request)
        {
            return request.Id.ToString("N");
        }

        // Report Template
        public string GetReportTemplateFolder(Report report)
        {
            return Path.Combine(GetAppFileFolder(report.App), TemplatesFolderName);
        }

        public string GetReportTemplateFile(Report report, string extensionWithDot)
        {
            // A null extension gives the bare id; no dot is added, so the caller must include it.
            return report.Id.ToString("N") + (extensionWithDot ?? "");
        }

        // PublishedReport
        public string GetPublishedReportFolder(PublishedReport pubReport)
        {
            // Gives apps, app id, "reports", "published" joined by Path.Combine, reached through
            // pubReport.Report.App.
            return Path.Combine(GetAppFileFolder(pubReport.Report.App), ReportsFolderName, "published");
        }

        public string GetPublishedReportFile(PublishedReport pubReport)
        {
            return pubReport.Id.ToString("N");
        }

        // DataConnection
        public string GetQvConnectionCacheFolder(DataConnection connection)
        {
            return Path.Combine(GetAppFileFolder(connection.App), ConnectionsFolderName);
        }

        public string GetQvConnectionCacheFile(DataConnection connection)
        {
            // Unlike the other file names here, this one carries its extension, ".cache".
            return connection.Id.ToString("N") + ConnectionCacheFileExtension;
        }

        public string GetImagesFolderName()
        {
            return ImagesFolderName;
        }

        public string GetTempFolderName()
        {
            return TempFolderName;
        }

        public string GetTemplatesFolderName()
        {
            return TemplatesFolderName;
        }

        public string GetImportReportFolderName()
        {
            return ImportReportsFolderName;
        }

        public string GetSamlConfigFolderName()
        {
            return SamlConfigFolderName;
        }
    }
}
