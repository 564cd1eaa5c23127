using System.IO;

namespace Garvovex.JaldaRex.Common.Utils
{
    /// <summary>
    /// The file name a report is delivered under: its title, with each character a file name
    /// cannot hold replaced by '_'.
    /// </summary>
    public static class ReportUtils
    {
        public static string GetReportFileName(string reportTitle)
        {
            var fileName = reportTitle ?? string.Empty;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }
    }
}
