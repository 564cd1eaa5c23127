/*
 * Implements plan nodes that gate and route the execution of a content plan. The Or and And nodes
 * track required node and condition ids in dictionaries fed by SolveNodeId and SolveConditionId,
 * and each issues one join request. On the matching response they decide whether to release their
 * successors: the Or node once each non-empty group has a resolved entry, the And node once every
 * entry is resolved, swapping in failure or condition-false nodes when results call for it. The
 * filter materialization node sends one request per data connection and collects the materialized
 * sequences as they arrive. Once every connection has answered, it pushes the combined filters
 * onto reachable filtered nodes and then releases its successors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Newtonsoft.Json;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class OrPlanNode : PlanNode
    {
        private OrPlanNodeRequest _generatedRequest;
        /// <summary>
        /// RequestId of the request built by GenerateRequests; Accepts matches incoming responses
        /// against it.
        /// </summary>
        private Guid _requestId;
        public Guid ExecutionId { get; set; }

        /// <summary>
        /// Requisite ids mapped to their result; entries start Unsolved and are overwritten by
        /// SolveNodeId and SolveConditionId, and an empty map imposes no requirement in canProceed.
        /// </summary>
        private Dictionary<Guid, RequisiteResult> nodesToSolve;
        private Dictionary<Guid, RequisiteResult> conditionsToSolve;

        public OrPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
            nodesToSolve = new Dictionary<Guid, RequisiteResult>();
            conditionsToSolve = new Dictionary<Guid, RequisiteResult>();
        }

        /// <summary>
        /// Keeps the link two-way, so the successor also records this node among its Predecessors.
        /// </summary>
        public void AddSuccessor(PlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        /// <summary>
        /// Duplicate ids are ignored, so a result already recorded for the id is not reset to
        /// Unsolved.
        /// </summary>
        public void AddNodeIdToSolve(Guid nodeId)
        {
            if (!nodesToSolve.ContainsKey(nodeId))
            {
                nodesToSolve.Add(nodeId, RequisiteResult.Unsolved);
            }
        }

        public void AddConditionIdToSolve(Guid conditionId)
        {
            if (!conditionsToSolve.ContainsKey(conditionId))
            {
                conditionsToSolve.Add(conditionId, RequisiteResult.Unsolved);
            }
        }

        /// <summary>
        /// The indexer assigns, so an id never registered with AddNodeIdToSolve is added here with
        /// the given result and then takes part in canProceed.
        /// </summary>
        public void SolveNodeId(Guid nodeId, RequisiteResult result)
        {
            nodesToSolve[nodeId] = result;
        }

        public void SolveConditionId(Guid conditionId, RequisiteResult result)
        {
            conditionsToSolve[conditionId] = result;
        }

        public bool ContainsNodeIdToSolve(Guid nodeId)
        {
            return nodesToSolve.ContainsKey(nodeId);
        }

        public bool ContainsConditionIdToSolve(Guid conditionId)
        {
            return conditionsToSolve.ContainsKey(conditionId);
        }

        /// <summary>
        /// Builds the single join request from PlanId and keeps its RequestId; a second call
        /// replaces the id, so replies to the earlier request stop being accepted.
        /// </summary>
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new OrPlanNodeRequest(PlanId);
            _requestId = request.RequestId;
            return new List<IContentNodeRequest> { request };
        }

        /// <summary>
        /// Checks run in order: once successors have been released, every later response, failures
        /// included, yields WaitForCompletion, so successors are released at most once; a failure
        /// before that yields NodeExecutionFailed with NodesToExecute left unset.
        /// </summary>
        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            if (_orNodeObliterated)
            {
                return new WaitForCompletion();
            }

            if (response is FailureContentNodeResponse)
            {
                return new NodeExecutionFailed();
            }

            if (canProceed())
            {
                _orNodeObliterated = true;
                return new ExecuteNextStep { NodesToExecute = Successors };
            }
            else
            {
                return new WaitForCompletion();
            }
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            // Only Or replies or failures carrying this node's RequestId are taken.
            var itsMe = (
                response is OrPlanNodeResponse ||
                response is FailureContentNodeResponse) && response.RequestId == _requestId;

            return itsMe;
        }

        /// <summary>
        /// Set when successors are released; ApplyResponse checks it first to avoid releasing them
        /// again.
        /// </summary>
        private bool _orNodeObliterated = false;

        /// <summary>
        /// Any-of rule per group: each non-empty map needs at least one entry that is not Unsolved,
        /// and Error or NotOk count as resolved just like Ok. Example: nodes {A: Unsolved, B:
        /// Error} with no conditions gives true; empty nodes with conditions {C: Unsolved} gives
        /// false.
        /// </summary>
        private bool canProceed()
        {
            return (
                    (nodesToSolve.Count == 0 || nodesToSolve.Any(x => x.Value != RequisiteResult.Unsolved))
                        &&
                    (
                        (conditionsToSolve.Count != 0 ? conditionsToSolve.Any(x => x.Value != RequisiteResult.Unsolved) : true)
                    )
                );
        }
    }

    /// <summary>
    /// Join node that releases its successors only when every registered requisite is resolved; it
    /// has no release flag, so each accepted response that passes canProceed returns the successors
    /// again.
    /// </summary>
    public class AndPlanNode : PlanNode
    {
        private AndPlanNodeRequest _generatedRequest;
        private Guid _requestId;

        public Guid ExecutionId { get; set; }

        private Dictionary<Guid, RequisiteResult> nodesToSolve;
        private Dictionary<Guid, RequisiteResult> conditionsToSolve;

        public AndPlanNode(Guid planId, Guid? executionId) : base(planId, executionId)
        {
            nodesToSolve = new Dictionary<Guid, RequisiteResult>();
            conditionsToSolve = new Dictionary<Guid, RequisiteResult>();
        }

        public void AddSuccessor(PlanNode successor)
        {
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public void AddNodeIdToSolve(Guid nodeId)
        {
            if (!nodesToSolve.ContainsKey(nodeId))
            {
                nodesToSolve.Add(nodeId, RequisiteResult.Unsolved);
            }
        }

        public void AddConditionIdToSolve(Guid conditionId)
        {
            if (!conditionsToSolve.ContainsKey(conditionId))
            {
                conditionsToSolve.Add(conditionId, RequisiteResult.Unsolved);
            }
        }

        public void SolveNodeId(Guid nodeId, RequisiteResult result)
        {
            nodesToSolve[nodeId] = result;
        }

        public void SolveConditionId(Guid conditionId, RequisiteResult result)
        {
            conditionsToSolve[conditionId] = result;
        }

        public bool ContainsNodeIdToSolve(Guid nodeId)
        {
            return nodesToSolve.ContainsKey(nodeId);
        }

        public bool ContainsConditionIdToSolve(Guid conditionId)
        {
            return conditionsToSolve.ContainsKey(conditionId);
        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            var request = new AndPlanNodeRequest(PlanId);
            _requestId = request.RequestId;
            return new List<IContentNodeRequest> { request };
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            // On failure, successors are narrowed to the TaskFailurePlanNode ones, each given the
            // failure's exception, and those are executed; Successors itself is replaced, so later
            // calls see only the failure nodes.
            if (response is FailureContentNodeResponse fcResponse)
            {
                var successors = new List<TaskFailurePlanNode>();

                foreach (var node in Successors.OfType<TaskFailurePlanNode>())
                {
                    if (node != null)
                        node.Exception = fcResponse.Exception;
                    successors.Add(node);
                }

                Successors = successors.ConvertAll(x => (PlanNode)x);

                return new ExecuteNextStep
                {
                    NodesToExecute = successors.ConvertAll(x => (PlanNode)x)
                };
            }

            // Generated file content is copied into DestinationPublishing successors, while Or and
            // And successors are kept so they can pass artifacts on. The Contains check is false
            // when canProceed has just swapped Successors for a failure or condition-false node,
            // and control then falls through to the general release below, which executes the
            // swapped-in node.
            if (response is ArtifactGenerationResponse artifactResponse)
            {
                var newSuccessors = new List<PlanNode>();
                // Only Or, And or DestinationPublishing nodes hold generated artifacts. We need to propagate them.
                foreach (var node in Successors.Where(x => x is DestinationPublishingPlanNode || x is OrPlanNode || x is AndPlanNode))
                {
                    if (node is DestinationPublishingPlanNode) ((DestinationPublishingPlanNode) node).FileContent = artifactResponse.FileContent;
                    newSuccessors.Add(node);
                }

                if (canProceed() && newSuccessors.All(n => Successors.Contains(n)))
                {
                    return new ExecuteNextStep { NodesToExecute = newSuccessors };
                }
            }

            // canProceed runs here for its side effects as well, so Successors may now hold only a
            // ReportFailurePlanNode or ConditionFalsePlanNode.
            if (canProceed())
            {
                return new ExecuteNextStep { NodesToExecute = Successors };
            }
            else
            {
                return new WaitForCompletion();
            }
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            // Unlike the Or node, condition replies are also taken, still only when they carry
            // this node's RequestId.
            var itsMe = (
                response is AndPlanNodeResponse ||
                response is Reporting.Engine.Messages.Responses.ConditionPlanNodeResponse ||
                response is FailureContentNodeResponse) && response.RequestId == _requestId;

            return itsMe;
        }

        /// <summary>
        /// All-of rule: every entry in each non-empty map must be resolved. Whatever that outcome,
        /// any Error replaces successors with one ReportFailurePlanNode, and any NotOk condition
        /// then replaces them with one ConditionFalsePlanNode, so NotOk wins when both occur.
        /// Example: nodes {N: Error}, conditions {C1: Ok, C2: NotOk} returns true with successors
        /// [ConditionFalsePlanNode]; nodes {N: Error, M: Unsolved} returns false, yet successors
        /// are already [ReportFailurePlanNode].
        /// </summary>
        private bool canProceed()
        {
            var proceed = (
                (nodesToSolve.Count == 0 || nodesToSolve.All(x => x.Value != RequisiteResult.Unsolved))
                    &&
                (
                    (conditionsToSolve.Count != 0 ? conditionsToSolve.All(x => x.Value != RequisiteResult.Unsolved) : true)
                )
            );

            if ((nodesToSolve.Count > 0 && nodesToSolve.Any(n => n.Value == RequisiteResult.Error)) ||
                (conditionsToSolve.Count > 0 && conditionsToSolve.Any(n => n.Value == RequisiteResult.Error)))
            {
                Successors.Clear(); //Avoid to publish
                Successors.Add(new ReportFailurePlanNode(PlanId, ExecutionId));
            }
            if (conditionsToSolve.Count > 0)
            {
                if (conditionsToSolve.Any(n => n.Value == RequisiteResult.NotOk))
                {
                    Successors.Clear(); //Avoid to publish
                    Successors.Add(new ConditionFalsePlanNode(PlanId, ExecutionId));
                }
            }

            return proceed;
        }
    }

    public class FilterMaterializationPlanNode : PlanNode, IFilteredPlanNode
    {
        public FilterSequence Filters { get; set; }
        /// <summary>
        /// RequestIds of the requests GenerateRequests produced; Accepts admits responses only for
        /// these.
        /// </summary>
        public List<Guid> RequestsIds = new List<Guid>();

        FilterSequence _tempFilterSequence;
        /// <summary>
        /// Connection id to connection string; GenerateRequests looks up every connection the
        /// filters reference here and throws KeyNotFoundException for one that is absent.
        /// </summary>
        private Dictionary<Guid, string> _connectionStrings;
        /// <summary>
        /// Connection id to whether its materialization response has arrived; GenerateRequests
        /// fills it with false and ApplyResponse sets entries to true.
        /// </summary>
        private Dictionary<Guid, bool> _connectionMaterialized = new Dictionary<Guid, bool>();
        
        public FilterMaterializationPlanNode(Guid planId, Guid? executionId, Dictionary<Guid, string> connectionStrings) : base(planId, executionId)
        {
            _connectionStrings = connectionStrings;
        }
        
        public void AddSuccessor(PlanNode successor)
        {
            // Only task execution, task failure and condition nodes may be linked here; anything
            // else throws before any link is made.
            if (!(successor is TaskExecutionPlanNode) && !(successor is TaskFailurePlanNode) && !(successor is ConditionPlanNode))
            {
                throw new ArgumentException("Unsupported successor type for FilterMaterializationPlanNode");
            }
            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        /// <summary>
        /// Splits each filter by data connection, keyed by the connection of each group's first
        /// field, and merges groups for the same connection into one FilterSequence that keeps
        /// Filters.InitialBookmarkId. Example: F1 spanning connections X and Y plus F2 on X gives
        /// X: [F1x, F2x] and Y: [F1y], hence two requests. A newly seen connection is registered
        /// with Add, so a second call on the same node throws for connections already present.
        /// </summary>
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var requests = new List<IContentNodeRequest>();

            var dictionary = new Dictionary<Guid, FilterSequence>();
            foreach (var filter in this.Filters.Filters)
            {
                var groupedByConnId = filter.GroupedByConnId();
                foreach (var grouped in groupedByConnId)
                {
                    var connectionId = grouped.Fields.FirstOrDefault().QvDataConnectionId;
                    if (dictionary.ContainsKey(connectionId))
                    {
                        // The sequence is rebuilt with the new group appended after the earlier
                        // groups.
                        var filters = dictionary[connectionId].Filters.ToList();
                        filters.AddRange(new List<Filter> { grouped });
                        var filterSequence = new FilterSequence(filters, Filters.InitialBookmarkId);
                        dictionary[connectionId] = filterSequence;
                    }
                    else
                    {
                        var filterSequence =
                            new FilterSequence(new List<Filter> { grouped }, Filters.InitialBookmarkId);
                        dictionary.Add(connectionId, filterSequence);
                        _connectionMaterialized.Add(connectionId, false);
                    }
                }
            }
            
            foreach (var actPair in dictionary)
            {
                var request = new FilterMaterializationRequest(actPair.Key, _connectionStrings[actPair.Key], actPair.Value, PlanId);
                RequestsIds.Add(request.RequestId);
                requests.Add(request);
            }

            return requests;
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            // Each materialization response is attributed to the connection of its first filter's
            // first field; if either is absent, the node fails and hands over its
            // TaskFailurePlanNode successors.
            var filterMaterializationResponse = response as FilterMaterializationResponse;
            if (filterMaterializationResponse != null)
            {
                var actFilter = filterMaterializationResponse.FilterSequenceMaterialized.Filters.FirstOrDefault();
                if (actFilter == null)
                {
                    return new NodeExecutionFailed
                    {
                        NodesToExecute = Successors.Where(s => s is TaskFailurePlanNode).ToList()
                    };
                }
                var actField = actFilter.Fields.FirstOrDefault();
                if (actField == null)
                {
                    return new NodeExecutionFailed
                    {
                        NodesToExecute = Successors.Where(s => s is TaskFailurePlanNode).ToList()
                    };
                }
                var connectionId = actField.QvDataConnectionId;
                _connectionMaterialized[connectionId] = true;
                // Results accumulate in arrival order, seeded from the first response's own
                // InitialBookmarkId.
                if (_tempFilterSequence == null)
                {
                    _tempFilterSequence = new FilterSequence(filterMaterializationResponse.FilterSequenceMaterialized.Filters, filterMaterializationResponse.FilterSequenceMaterialized.InitialBookmarkId);
                }
                else
                {
                    _tempFilterSequence =
                        _tempFilterSequence.Concat(filterMaterializationResponse.FilterSequenceMaterialized);
                }
                // Waits until every connection registered in GenerateRequests is marked; with
                // connections X and Y, the first response waits and the second proceeds.
                if (!IsLastSequenceToProcess())
                    return new WaitForCompletion();
                
                Filters = _tempFilterSequence;

                // Each filtered node returned by RetrieveAllNodesOfType gets the materialized
                // filters combined with its own through Filters.Concat, or just these filters if
                // it had none.
                var filtered = this.RetrieveAllNodesOfType<IFilteredPlanNode>();
                foreach (IFilteredPlanNode actNode in filtered)
                {
                    if (actNode.Filters != null)
                    {
                        actNode.Filters = Filters.Concat(actNode.Filters);
                    }
                    else
                    {
                        actNode.Filters = Filters;
                    }
                }

                // Keep in sync with TaskExecutionRequestProducer
                var successors = this.Successors.Where(
                    s => (s is ConditionPlanNode) ||
                         (s is TaskExecutionPlanNode) ||
                         (s is OrPlanNode) ||
                         (s is AndPlanNode)
                    ).ToList();

                // Only condition, task execution, Or and And successors run on success; failure
                // successors are left out.
                return new ExecuteNextStep { NodesToExecute = successors };
            }
            var failureResponse = response as FailureContentNodeResponse;
            // A failure narrows Successors to the TaskFailurePlanNode ones, each carrying the
            // failure's exception, and executes them.
            if (failureResponse != null)
            {
                var successors = new List<TaskFailurePlanNode>();

                foreach (var node in Successors.OfType<TaskFailurePlanNode>())
                {
                    node.Exception = failureResponse.Exception;
                    successors.Add(node);
                }

                Successors = successors.ConvertAll(x => (PlanNode)x);

                return new ExecuteNextStep
                {
                    NodesToExecute = Successors
                };
            }

            // An empty response is handled like a failure but with a generic exception.
            if (response is EmptyContentNodeResponse)
            {
                var successors = new List<TaskFailurePlanNode>();

                foreach (var node in Successors.OfType<TaskFailurePlanNode>())
                {
                    node.Exception = new Exception("Filter application returned a filter application error");
                    successors.Add(node);
                }

                Successors = successors.ConvertAll(x => (PlanNode)x);

                return new ExecuteNextStep
                {
                    NodesToExecute = Successors
                };
            }

            // Any other response type is rejected.
            throw new ArgumentException("Cannot process response in FilterMaterializationNode", nameof(response));
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is FilterMaterializationResponse 
                || response is FailureContentNodeResponse
                || response is EmptyContentNodeResponse) 
                && RequestsIds.Contains(response.RequestId);
        }

        private bool IsLastSequenceToProcess()
        {
            // An empty map, as when the filters referenced no connections, counts as fully
            // materialized.
            var flag = _connectionMaterialized.Any(x => x.Value == false);
            return !flag;
        }
    }

    /// <summary>
    /// Outcome returned when a node cannot continue; NodesToExecute names the nodes to run next,
    /// and the Or node leaves it null.
    /// </summary>
    public class NodeExecutionFailed : NextPlanStep
    {
        public List<PlanNode> NodesToExecute { get; set; }
    }

    /// <summary>
    /// Result of a requisite; Unsolved is 0, so a default value means not yet resolved. The Or node
    /// counts Ok, Error and NotOk alike as resolved, while the And node reroutes on Error, and on
    /// NotOk for conditions.
    /// </summary>
    public enum RequisiteResult
    {
        Unsolved = 0,
        Ok = 1,
        Error = 2,
        NotOk = 3,
    }
}
