using Garvovex.Printing;
using Garvovex.Printing.Filters;
using System;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Failure notice request. Carries the exception and report details for recipients, plus this
    /// node's progress share.
    /// </summary>
    public class ReportFailureRequest : BaseContentNodeRequest
    {
        public ReportDestination[] ReportDestinations { get; set; }
        public Exception GenerationException { get; set; }

        public bool IsSubscription { get; set; }

        public Guid UserId { get; set; }

        /// <summary>
        /// Gets or sets task id
        /// </summary>
        public Guid TaskId { get; set; }

        /// <summary>
        /// Gets or sets report id
        /// </summary>
        public Guid ReportId { get; set; }

        /// <summary>
        /// Gets or sets output format (pdf, html, etc.)
        /// </summary>
        public Model.ReportOutputFormatId OutputFormat { get; set; }

        /// <summary>
        /// Gets or sets report title
        /// </summary>
        public string ReportTitle { get; set; }

        /// <summary>
        /// Gets or sets description for report
        /// </summary>

        public string ReportDescription { get; set; }

        public string ReportAdvancedSettings { get; set; }

        public float NodeProgress { get; set; }
        public float ProgressTolerance { get; set; }

        public ReportFailureRequest(Guid executionId) : base(Guid.Empty, string.Empty, executionId)
        {
        }
    }
}
