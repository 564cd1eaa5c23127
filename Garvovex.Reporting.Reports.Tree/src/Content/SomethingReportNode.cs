using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Report content node for node type template
    /// </summary>
    public class SomethingReportNode : ContentNode, IReportContentNode
    {
        /// <summary>
        /// Created without children. The bytes, format and connection string are filled in after
        /// construction.
        /// </summary>
        public SomethingReportNode() : base(null) { }
        public byte[] RawBytes { get; set; }
        public string ReportFormat { get; set; }
        public string ConnectionString { get; set; }
    }
}
