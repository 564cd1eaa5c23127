/*
 * Plan step that requests generation of one report and routes the result. GenerateRequests builds
 * a single ReportGenerationRequest from the template, content tree, connections, filters, cycle
 * and variable data, with a deadline derived from Duration. Accepts takes only a
 * ReportGenerationResponse or FailureContentNodeResponse with that request's id. On success,
 * ApplyResponse hands the returned template, content tree and output settings to each
 * ArtifactGenerationPlanNode successor and runs those. On failure, it gives the remote exception
 * to each ReportFailurePlanNode successor and runs those instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class ReportGenerationPlanNode : PlanNode, IFilteredPlanNode
    {
        public Template Template { get; set; }
        public Guid ReportId { get; set; }
        public ContentTree ContentTree { get; set; }
        public OutputSettings OutputSettings { get; set; }
        public int Priority { get; set; }
        public Dictionary<Guid, string> ConnectionStrings { get; set; }
        public Dictionary<Guid, DateTime?> DataReloadTimestamps { get; set; }
        public FilterSequence Filters { get; set; }
        public TimeSpan? Duration { get; set; }
        public List<RootCycleProperties> RootCycleproperties { get; set; }
        public List<VariableBag> VariableValues { get; set; }
        public ContentNodeEmptyStrategy EmptyStrategy { get; set; }
        public string DefaultEmptyContentText { get; set; }

        public bool HasCycle { get; set; }

        private ReportGenerationRequest generationRequest;

        /// <summary>
        /// Used when Duration is null: no Duration gives a MaxRequestDuration of 24 hours and an
        /// AbsoluteTimeout of the current UTC time plus 24 hours.
        /// </summary>
        private static readonly TimeSpan DefaultDuration = TimeSpan.FromHours(24);

        public ReportGenerationPlanNode(Guid planId, Guid? executionId, ContentNodeEmptyStrategy emptyStrategy, string defaultEmptyContentText = "Invalid selections")
            : base(planId, executionId)
        {
            EmptyStrategy = emptyStrategy;
            DefaultEmptyContentText = defaultEmptyContentText;
        }

        public void AddSuccessor(PlanNode successor)
        {
            // Only these two types are allowed because ApplyResponse only ever runs those two; the
            // link is recorded in both directions.
            if (!(successor is ArtifactGenerationPlanNode || successor is ReportFailurePlanNode))
            {
                throw new ArgumentException("Unsupported successor type for ConditionPlanNode");
            }

            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public bool ContentEquals(ReportGenerationPlanNode node)
        {
            // Nodes match when the report ids and filters are equal and the connection strings
            // form the same set, ignoring Guid keys, order and duplicates. For example, {a:"x",
            // b:"x"} matches {c:"x"}. Filters and both ConnectionStrings must be non-null.
            return ReportId.Equals(node.ReportId) && Filters.Equals(node.Filters) &&
                ConnectionStrings.Values.ToImmutableHashSet().SetEquals(node.ConnectionStrings.Values.ToImmutableHashSet());
        }

        /// <summary>
        /// Generates a ReportGenerationRequest
        /// </summary>
        /// <returns></returns>
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var duration = Duration ?? DefaultDuration;
            // AbsoluteTimeout is fixed when the request is built, so rebuilding it moves the
            // deadline later. The dictionaries and lists are assigned, not copied.
            generationRequest = new ReportGenerationRequest(PlanId, EmptyStrategy, DefaultEmptyContentText)
            {
                Template = Template,
                ContentTree = ContentTree,
                OutputSettings = OutputSettings,
                Priority = Priority,
                ConnectionStrings = ConnectionStrings,
                DocumentReloadTimestamps = DataReloadTimestamps,
                Filter = Filters,
                MaxRequestDuration = duration,
                AbsoluteTimeout = DateTime.UtcNow.Add(duration),
                RootCycleproperties = RootCycleproperties,
                VariableValues = VariableValues
            };

            return new List<IContentNodeRequest> { generationRequest };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            var successResponse = response as ReportGenerationResponse;
            if (successResponse != null)
            {
                List<PlanNode> children = new List<PlanNode>();
                // Each artifact successor receives the response's results before it is returned to
                // run.
                foreach (ArtifactGenerationPlanNode node in Successors.OfType<ArtifactGenerationPlanNode>())
                {
                    node.ContentTree = successResponse.ContentTree;
                    node.OutputSettings = successResponse.OutputSettings;
                    node.Template = successResponse.Template;
                    children.Add(node);
                }

                return new ExecuteNextStep
                {
                    NodesToExecute = children
                };
            }

            if (response is FailureContentNodeResponse failureResponse)
            {
                List<PlanNode> tempSuccessors = new List<PlanNode>();
                foreach (ReportFailurePlanNode node in Successors.OfType<ReportFailurePlanNode>())
                {
                    node.GenerationException = failureResponse.Exception;
                    tempSuccessors.Add(node);
                }

                return new ExecuteNextStep()
                {
                    NodesToExecute = tempSuccessors
                };
            }

            // Reached only by response types that Accepts would reject.
            throw new ArgumentException("Invalid response type for ReportPlanGenerationNode", nameof(response));
        }

        /// <summary>
        /// De kind of matches and accepts response after sending the request. The message can be an answer to the report generation request or a failure
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool Accepts(IContentNodeResponse response)
        {
            // Must only be called after GenerateRequests, because generationRequest is null until
            // then.
            return (response is ReportGenerationResponse || response is FailureContentNodeResponse)
                   && response.RequestId == generationRequest.RequestId;
        }
    }
}
