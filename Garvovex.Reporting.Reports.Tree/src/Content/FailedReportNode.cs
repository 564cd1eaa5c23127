using System;
using Newtonsoft.Json;
using Garvovex.Printing.Trees.Content;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    /// <summary>
    /// Content presentation of report generation cycle node along with exceptions ocurred during generation of content node.
    /// </summary>
    /// <remarks>
    /// To be used with in report tree adjustment.
    /// </remarks>
    public class FailedReportNode : ContentNode
    {
        /// <summary>
        /// Exception of that ocurred during generation
        /// </summary>
        public Exception GenerationException { get; set; }
        
        /// <summary>
        /// Initializes failed report content node with exception
        /// </summary>
        /// <param name="ex">Report generation exception</param>
        public FailedReportNode(Exception ex) : base(new ContentNode[0])
        {
            // Built with an empty child array, so a failed node is a leaf. The exception may be
            // null.
            GenerationException = ex;
        }
    }
}
