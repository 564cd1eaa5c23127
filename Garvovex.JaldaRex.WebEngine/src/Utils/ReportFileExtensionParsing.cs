using System;
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.WebEngine.Utils
{
    public static class ReportFileExtensionParsing
    {
        /// <summary>
        /// The file extension id of a stored file's extension, ignoring case and a leading dot
        /// ("pdf", ".PDF" and "PDF" give PDF). An unknown extension throws ArgumentException.
        /// </summary>
        public static ReportFileExtensionId FromString(this string fileExtension)
        {
            return (ReportFileExtensionId)Enum.Parse(typeof(ReportFileExtensionId), fileExtension.Trim().TrimStart('.'), true);
        }
    }
}
