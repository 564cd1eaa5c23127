using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Messages
{
    /// <summary>
    /// Represents a source of a publish arc/part of a report
    /// 
    /// For now, represents the report content itself
    /// </summary>
    public class ReportFragment
    {
        /// <summary>
        /// Content of the fragment
        /// 
        /// It's not null when publishing to anywhere that is not a mail template
        /// </summary>
        public byte[][] Data { get; set; }
    }

    /// <summary>
    /// Message describing an attempt to publish a report into its destinations
    /// </summary>
    public class PublishReportMessage : PublishReportFragmentMessage<ReportFragment>
    {
    }
}
