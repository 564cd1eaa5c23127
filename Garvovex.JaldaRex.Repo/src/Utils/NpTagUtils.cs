using System;
using FluentNHibernate.Utils;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Utils
{
    /// <summary>
    /// Implements a utility class for JaldaRex tags.
    /// </summary>
    public class NpTagUtils
    {
        /// <summary>
        /// Supported OutpuFormats for embed reports
        /// </summary>
        public static readonly ReportOutputFormatId[] SupportedImageOutputFormats = { ReportOutputFormatId.HTML, ReportOutputFormatId.PDF };

        /// <summary>
        /// Checks if a Report can be Embedded
        /// </summary>
        /// <param name="report">Report to be embed</param>
        /// <returns>A boolean that represents if the report can be embedded.</returns>
        public static bool IsEmbeddable(PublishReportTaskReport report)
        {
            // Inline reports embed in any output format. Pixel reports embed only as Html or Pdf.
            return report.Report.ReportTypeId == ReportTypeId.Inline || ( report.OutputFormat.In(SupportedImageOutputFormats) && report.Report.ReportTypeId == ReportTypeId.PixelPerfect);
        }

        /// <summary>
        /// Gets the embeded tag of a report.
        /// </summary>
        /// <param name="report">A report.</param>
        /// <returns>The embed tag for this report.</returns>
        public static string AsReportTag(PublishReportTaskReport report)
        {
            // Fields run title, format, quality, id, e.g. %%Embed_Sales_Pdf_High_{id}%%. Throws if
            // the advanced settings have no quality key.
            return string.Format("%%Embed_{3}_{1}_{2}_{0}%%", report.Report.Id, report.OutputFormat, RepoAdvancedSettingsUtils.GetQualityString(report.AdvancedSettings), report.Report.Title);
        }

        /// <summary>
        /// Gets the report name tag of a report.
        /// </summary>
        /// <param name="report">A report.</param>
        /// <returns>The report name tag for this report.</returns>
        public static string AsReportNameTag(PublishReportTaskReport report)
        {
            // Title then id, e.g. %%ReportName_Sales_{id}%%.
            return string.Format("%%ReportName_{1}_{0}%%", report.Report.Id, report.Report.Title);
        }

        /// <summary>
        /// Gets a report tag id.
        /// </summary>
        /// <param name="reportId">The report identifier.</param>
        /// <param name="outputFormat">The report output format id.</param>
        /// <param name="imageQuality">The image quality.</param>
        /// <returns>A report tag id.</returns>
        public static string GetReportTagId(Guid reportId, ReportOutputFormatId outputFormat, string imageQuality)
        {
            // Same order as the embed tag after its title, so the embed tag equals "%%Embed_" +
            // title + this id + "%%".
            return string.Format("_{1}_{2}_{0}", reportId, outputFormat, imageQuality);
        }

    }
}
