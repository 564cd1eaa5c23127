/*
 * Plain holder for one rendered report: its bytes, attachment and report names, report id, output
 * format and extension, advanced settings, and cycle and attach-to-email flags.
 */
using Garvovex.JaldaRex.Common.Model;

namespace Garvovex.JaldaRex.Repo.Model
{
    public class ReportFragment
    {
        public byte[] Data { get; set; }
        public string AttachmentName { get; set; }
        public System.Guid ReportId { get; set; }
        public string ReportName { get; set; }
        public ReportOutputFormatId OutputFormat { get; set; }
        public ReportFileExtensionId Extension { get; set; }
        public string ReportAdvancedSettings { get; set; }
        public bool IsCycle { get; set; }
        public bool AttachToEmail { get; set; }
    }
}
