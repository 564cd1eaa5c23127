/*
 * Data that DestinationPublishingPlanNode hands on for publishing a report: the file bytes and
 * resolved file name, the format, report metadata, the owning user, task and report ids, and the
 * resolved variable values.
 */
using Garvovex.JaldaRex.Common.Model;
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using System;
    using System.Collections.Generic;

    public class DestinationPublishingRequest : BaseContentNodeRequest
    {
        /// <summary>
        /// DestinationPublishingPlanNode passes its PlanId here; the base request gets an empty
        /// Guid and an empty string as its first two arguments.
        /// </summary>
        public DestinationPublishingRequest(Guid executionId)
            : base(Guid.Empty, string.Empty, executionId)
        {
        }

        public ReportDestination[] Destinations { get; set; }

        public byte[] FileContent { get; set; }

        public string ResolvedFileName { get; set; }

        public ReportFileExtensionId FileExtension { get; set; }

        public ReportOutputFormatId OutputFormat { get; set; }

        public string ReportTitle { get; set; }

        public string ReportDescription { get; set; }

        public string ReportAdvancedSettings { get; set; }

        public bool IsSubscription { get; set; }

        public bool IsCycle { get; set; }
        public bool CompletedWithWarnings { get; set; }
        public Guid UserId { get; set; }
        public Guid TaskId { get; set; }
        public Guid ReportId { get; set; }
        public List<VariableBag> ResolvedVariableValues { get; set; }
        public Guid PublishReportTaskReportId { get; set; }
    }
}
