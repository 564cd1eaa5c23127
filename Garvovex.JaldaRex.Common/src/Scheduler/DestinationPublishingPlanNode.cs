/*
 * Plan node that publishes a finished report file to its configured destinations. Callers fill the
 * node through its properties, and GenerateRequests copies them into a single
 * DestinationPublishingRequest and remembers that request's id. Accepts takes only a publishing or
 * failure response that carries that id. On success, the node's CompletedWithWarnings flag is
 * passed to the end successors, which are then scheduled; on failure, the report-failure
 * successors receive the exception.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.JaldaRex.Common.Model;
    using Garvovex.Printing;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class DestinationPublishingPlanNode : PlanNode, IProgressPlanNode
    {
        /// <summary>
        /// Set by GenerateRequests; Accepts compares each response's id against it.
        /// </summary>
        private Guid _requestId;

        public DestinationPublishingPlanNode(Guid planId, Guid? executionId)
            : base(planId, executionId)
        {
            // Starting progress values exposed through IProgressPlanNode; the setters can
            // overwrite both.
            NodeProgress = 1f;
            ProgressTolerance = 0.0002f;
        }

        public ReportDestination[] Destinations { get; set; }
        public byte[] FileContent { get; set; }
        public string FileName { get; set; }
        public ReportFileExtensionId FileExtension { get; set; }
        public ReportOutputFormatId OutputFormat { get; set; }
        public string ReportTitle { get; set; }
        public string ReportDescription { get; set; }
        public string ReportAdvancedSettings { get; set; }
        public bool IsSubscription { get; set; }
        public Guid UserId { get; set; }
        public Guid TaskId { get; set; }

        public Guid ReportId { get; set; }
        public Guid PublishReportTaskReportId { get; set; }
        public float NodeProgress { get; set; }
        public float ProgressTolerance { get; set; }
        public bool IsCycle { get; set; }
        public bool CompletedWithWarnings { get; set; }
        public List<VariableBag> ResolvedVariableValues { get; set; }

        /// <summary>
        /// These overloads limit successors to end and report-failure nodes at compile time. Unlike
        /// ConditionPlanNode there is no duplicate check, so adding the same node twice links it
        /// twice.
        /// </summary>
        public void AddSuccessor(EndPlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public void AddSuccessor(ReportFailurePlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        /// <summary>
        /// Copies every property into one request that is marked as unable to trigger more
        /// requests; PlanId goes into the constructor's execution id parameter.
        /// </summary>
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new DestinationPublishingRequest(PlanId)
            {
                Destinations = Destinations,
                FileContent = FileContent,
                ResolvedFileName = FileName,
                FileExtension = FileExtension,
                OutputFormat = OutputFormat,
                ReportTitle = ReportTitle,
                ReportDescription = ReportDescription,
                ReportAdvancedSettings = ReportAdvancedSettings,
                CanTriggerMoreRequests = false,
                IsSubscription = IsSubscription,
                UserId = UserId,
                TaskId = TaskId,
                ReportId = ReportId,
                IsCycle = IsCycle,
                CompletedWithWarnings = CompletedWithWarnings,
                ResolvedVariableValues = ResolvedVariableValues,
                PublishReportTaskReportId = PublishReportTaskReportId
            };
            // Storing the id is what lets Accepts tie the publishing response back to this node; a
            // later call overwrites it.
            _requestId = request.RequestId;
            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            var specificResp = response as DestinationPublishingResponse;

            if (specificResp != null)
            {
                // End nodes receive this node's warning flag before they run.
                foreach (var endNode in Successors.OfType<EndPlanNode>())
                {
                    endNode.CompletedWithWarnings = this.CompletedWithWarnings;
                }

                // On success only the end successors are scheduled, never the report-failure ones.
                return new ExecuteNextStep { NodesToExecute = Successors.Where(n => n is EndPlanNode).ToList() };
            }

            var specificFailureResp = response as FailureContentNodeResponse;

            if (response != null)
            {
                // Every report-failure successor receives the failure's exception and is
                // scheduled; end nodes are not.
                var nodes = new List<PlanNode>();
                foreach (var node in Successors.OfType<ReportFailurePlanNode>())
                {
                    node.GenerationException = specificFailureResp.Exception;
                    nodes.Add(node);
                }

                return new ExecuteNextStep { NodesToExecute = nodes };
            }

            throw new ArgumentException(string.Format("Node of type DestinationPublishingPlanNode cannot process {0}", response.GetType()), "response");
        }

        /// <summary>
        /// Both checks are needed, because the type check alone would also accept responses to
        /// other nodes' requests.
        /// </summary>
        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is FailureContentNodeResponse || response is DestinationPublishingResponse)
                && response.RequestId == _requestId;
        }
    }
}
