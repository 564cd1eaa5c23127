using Garvovex.Printing;
using Garvovex.Printing.Filters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Reports a false condition by sending a failure request to mail destinations, then moves on
    /// to the end node.
    /// </summary>
    public class ConditionFalsePlanNode : PlanNode, IProgressPlanNode
    {
        private Guid requestId;
        public List<ReportDestination> ReportDestinations { get; set; }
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

        public ConditionFalsePlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
            ReportDestinations = new List<ReportDestination>();

            // Progressed nodes are set up with 1 to prevent negative progressions in case the node fails
            NodeProgress = 1;
            // Unlike ReportFailurePlanNode, the progress values are not copied into the request.
            ProgressTolerance = 0.0002f;
        }
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request =
                new ReportFailureRequest(PlanId)
                {
                    // Every conditional destination gets authmapped to a mail destination so we only want to replicate the mail ones for the failure and let the filter non mail destinations
                    ReportDestinations = ReportDestinations.Where(d => d is Messages.MailPublishingDestination).ToArray(),
                    GenerationException = GenerationException,
                    IsSubscription = IsSubscription,
                    UserId = UserId,
                    TaskId = TaskId,
                    ReportId = ReportId,
                    OutputFormat = OutputFormat,
                    ReportTitle = ReportTitle,
                    ReportDescription = ReportDescription,
                    ReportAdvancedSettings = ReportAdvancedSettings
                };
            requestId = request.RequestId;
            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            // Any accepted response, failure included, leads to the end node.
            return new ExecuteNextStep { NodesToExecute = Successors.Where(n => n is EndPlanNode).ToList() };
        }


        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is ReportFailureResponse || response is FailureContentNodeResponse) &&
                   response.RequestId == requestId;
        }
    }
}
