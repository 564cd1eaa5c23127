/*
 * Maps a report output format to its file extension by matching enum names case-insensitively.
 */
using System;

namespace Garvovex.JaldaRex.Common.Model
{
    public static class ReportOutputFormatIdExtension
    {
        public static ReportFileExtensionId ToFileExtension(this ReportOutputFormatId outputFormat)
        {
            try
            {

                // HTM and HTML map to ZIP instead of a same-named member.
                if (outputFormat == ReportOutputFormatId.HTM || outputFormat == ReportOutputFormatId.HTML)
                {
                    return ReportFileExtensionId.ZIP;
                }

                return (ReportFileExtensionId)Enum.Parse(typeof(ReportFileExtensionId), outputFormat.ToString(), true);
            }
            catch
            {
                // Any parse failure surfaces as this ArgumentException.
                throw new ArgumentException("Unsupported output format");
            }
        }
    }
}
