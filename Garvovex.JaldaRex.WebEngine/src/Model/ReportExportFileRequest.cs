/*
 * Carries the password that accompanies a request to export a report file.
 */
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class ReportExportFileRequest
    {
        public string Password { get; set; }
    }
}
