/*
 * Plan node that evaluates conditions before task or report nodes are allowed to run.
 * GenerateRequests groups the ConditionPlanNodeRequests by connection id into one aggregated
 * request per connection, marks every condition request id as unprocessed, and sets the node's
 * Filters on each aggregated request. ApplyResponse marks the returned condition requests as
 * processed and ANDs their results per source condition, waiting until none is left unprocessed.
 * It then compares each final result with its expected value and schedules either the
 * execution/generation successors or the end/condition-false successors. Failure and empty
 * responses send the error to the failure successors instead. GenerateRequests must run before
 * Accepts is called and before a condition response is applied, because both read the state it
 * builds.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using Garvovex.Printing.Filters;
    using Garvovex.Reporting.Engine.Messages.Requests;
    using Garvovex.Reporting.Engine.Messages.Responses;
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;

    public class ConditionPlanNode : PlanNode, IFilteredPlanNode
    {
        /// <summary>
        /// Maps a source condition id to the value it must evaluate to for the successful branch;
        /// AddExpectedResultForCondition fills it and ApplyResponse reads it.
        /// </summary>
        private Dictionary<Guid, bool> _conditionToExpectedResult = new Dictionary<Guid, bool>();
        /// <summary>
        /// Running AND of the results received so far, keyed by source condition id.
        /// </summary>
        private Dictionary<Guid, bool> _conditionToFinalResult = new Dictionary<Guid, bool>();
        public List<ConditionPlanNodeRequest> ConditionPlanNodeRequests { get; private set; }
        public List<IContentNodeRequest> AggregatedConditionPlanNodeRequests { get; private set; }
        public FilterSequence Filters { get; set; }
        public Dictionary<Guid, string> ConnectionStrings { get; set; }
        /// <summary>
        /// Maps a condition request id to whether a response has covered it; GenerateRequests
        /// creates it lazily and IsLastConditionToProcess reads it.
        /// </summary>
        private Dictionary<Guid, bool> _conditionRequestProcessedMap { get; set; }

        public ConditionPlanNode(Guid planId, Guid? executionId, List<ConditionPlanNodeRequest> conditionNodeRequests, Dictionary<Guid, string> connectionStrings) : base(planId, executionId)
        {
            ConditionPlanNodeRequests = conditionNodeRequests;
            ConnectionStrings = connectionStrings;

            // Gathers the source condition ids from all requests; when several requests share an
            // id, the set holds it once.
            var idsFromRequest = conditionNodeRequests
                                       .SelectMany(r => r.ConditionRequests.Select(c => c.SourceConditionId));

            HandledConditionsGuids = idsFromRequest.ToImmutableHashSet();
        }

        public ImmutableHashSet<Guid> HandledConditionsGuids { get; protected set; }

        /// <summary>
        /// Only five successor kinds are accepted, and task successors cannot be mixed with report
        /// successors, because a node represents conditions on one or the other.
        /// </summary>
        public void AddSuccessor(PlanNode successor)
        {
            if (!(successor is TaskExecutionPlanNode || successor is TaskFailurePlanNode || successor is ReportGenerationPlanNode || successor is ReportFailurePlanNode || successor is ConditionFalsePlanNode))
            {
                throw new ArgumentException("Unsupported successor type for ConditionPlanNode");
            }

            if (successor is TaskExecutionPlanNode || successor is TaskFailurePlanNode)
            {
                if (Successors.Any(n => n is ReportGenerationPlanNode || n is ReportFailurePlanNode))
                {
                    throw new ArgumentException("Trying to add a task execution or failure node to a node representing conditions on reports");
                }
            }

            if (successor is ReportGenerationPlanNode || successor is ReportFailurePlanNode)
            {
                if (Successors.Any(n => n is TaskExecutionPlanNode || n is TaskFailurePlanNode))
                {
                    throw new ArgumentException("Trying to add a report execution or failure node to a node representing conditions on task");
                }
            }

            // If the successor is already present, a repeated call leaves both Successors and the
            // successor's Predecessors unchanged.
            if (Successors.Contains(successor))
            {
                return;
            }

            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        /// <summary>
        /// Overwrites any earlier expectation for the same id. Every source condition that receives
        /// a result needs an entry here before the last response arrives, because ApplyResponse
        /// indexes this map directly.
        /// </summary>
        public void AddExpectedResultForCondition(Guid conditionId, bool expectedResult)
        {
            _conditionToExpectedResult[conditionId] = expectedResult;
        }

        public void RemoveExpectedResultFoCondition(Guid conditionId)
        {
            if (_conditionToExpectedResult != null && _conditionToExpectedResult.ContainsKey(conditionId))
            {
                _conditionToExpectedResult.Remove(conditionId);
            }
        }

        /// <summary>
        /// Returns null instead of throwing when no expectation is registered, so ContentEquals can
        /// compare nodes whose expectation sets differ.
        /// </summary>
        public bool? GetExpectedResultFoCondition(Guid conditionId)
        {
            return (_conditionToExpectedResult != null && _conditionToExpectedResult.ContainsKey(conditionId))
                ? (bool?)_conditionToExpectedResult[conditionId]
                : null;
        }

        /// <summary>
        /// Rebuilds the aggregation from ConditionPlanNodeRequests on each call; a second call
        /// replaces AggregatedConditionPlanNodeRequests but keeps the entries already in the
        /// processed map, including their flags.
        /// </summary>
        public override List<IContentNodeRequest> GenerateRequests()
        {
            var aggregatedPlanNodeRequests = new List<IContentNodeRequest>();
            // First pass maps each connection id to the ids of the requests that use it, in order
            // of appearance. For example, requests R1 and R3 on connection A and R2 on connection
            // B give A→[R1,R3] and B→[R2].
            var connectionIdRequestIdMap = new Dictionary<Guid, List<Guid>>();

            foreach (var conditionReq in ConditionPlanNodeRequests)
            {
                if (connectionIdRequestIdMap.ContainsKey(conditionReq.ConnectionId))
                {
                    if (connectionIdRequestIdMap[conditionReq.ConnectionId] == null)
                    {
                        connectionIdRequestIdMap[conditionReq.ConnectionId] = new List<Guid> { conditionReq.RequestId };
                    }
                    else
                    {
                        connectionIdRequestIdMap[conditionReq.ConnectionId].Add(conditionReq.RequestId);
                    }
                }
                else
                {
                    connectionIdRequestIdMap.Add(conditionReq.ConnectionId, new List<Guid> { conditionReq.RequestId });
                }
            }

            // Second pass merges every condition request for a connection into a single
            // ConditionPlanNodeRequest, so exactly one request is sent per connection.
            foreach (var connectionIdRequestIdPair in connectionIdRequestIdMap.Keys)
            {
                ConditionPlanNodeRequest connectionAggregatedConditionalPlanNodeRequest = null;

                foreach (var requestIdForCurrentConnectionId in connectionIdRequestIdMap[connectionIdRequestIdPair])
                {
                    foreach (var conditionReq in ConditionPlanNodeRequests.Where(x => x.RequestId.Equals(requestIdForCurrentConnectionId)))
                    {
                        if (conditionReq.ConditionRequests != null)
                        {
                            foreach (var conditionRequest in conditionReq.ConditionRequests)
                            {
                                // The first condition request seeds the aggregated request with
                                // the connection id, its connection string and PlanId, and later
                                // ones are appended to it. ConnectionStrings must contain every
                                // connection id in use, or the lookup throws.
                                if (connectionAggregatedConditionalPlanNodeRequest == null)
                                {
                                    connectionAggregatedConditionalPlanNodeRequest = new ConditionPlanNodeRequest(
                                        connectionIdRequestIdPair,
                                        conditionRequest,
                                        ConnectionStrings[connectionIdRequestIdPair],
                                        PlanId);
                                }
                                else
                                {
                                    connectionAggregatedConditionalPlanNodeRequest.AddConditionRequest(conditionRequest);
                                }

                                if (_conditionRequestProcessedMap == null)
                                {
                                    _conditionRequestProcessedMap = new Dictionary<Guid, bool>();
                                }

                                // Each condition request id is registered once as unprocessed,
                                // even if it appears in several requests.
                                if (!_conditionRequestProcessedMap.ContainsKey(conditionRequest.Id))
                                {
                                    _conditionRequestProcessedMap.Add(conditionRequest.Id, false);
                                }
                            }
                        }
                    }
                }

                aggregatedPlanNodeRequests.Add(connectionAggregatedConditionalPlanNodeRequest);
            }

            // Every aggregated request carries the same node-level Filters.
            foreach (var aggregatedConditionalPlanNodeRequest in aggregatedPlanNodeRequests)
            {
                ((BaseContentRequest)aggregatedConditionalPlanNodeRequest).Filter = Filters;
            }

            // Stored so that ApplyResponse can map result ids back to their source conditions and
            // Accepts can match response request ids.
            AggregatedConditionPlanNodeRequests = aggregatedPlanNodeRequests;

            return aggregatedPlanNodeRequests;
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            if (_conditionToFinalResult == null) _conditionToFinalResult = new Dictionary<Guid, bool>();

            if (response is ConditionPlanNodeResponse)
            {
                var specificResponse = response as ConditionPlanNodeResponse;

                // ValueMap keys are condition request ids and its values are their evaluated
                // results; a null map is treated as empty, so that response only triggers the
                // completion check.
                foreach (var result in specificResponse.ValueMap ?? new Dictionary<Guid, bool>())
                {
                    _conditionRequestProcessedMap[result.Key] = true;
                    // Looks up the source condition that this request id came from; First throws
                    // if no aggregated request contains the id.
                    var sourceConditionId = AggregatedConditionPlanNodeRequests
                                                .Select(r => r as ConditionPlanNodeRequest)
                                                .SelectMany(r => r.ConditionRequests)
                                                .First(cr => cr.Id == result.Key)
                                                .SourceConditionId;

                    if (_conditionToFinalResult.ContainsKey(sourceConditionId))
                    {
                        // Results for one source condition combine with AND, so once a result is
                        // false it stays false: true then false gives false, and false then true
                        // also stays false.
                        _conditionToFinalResult[sourceConditionId] = _conditionToFinalResult[sourceConditionId] == false ? false : result.Value;
                    }
                    else
                    {
                        _conditionToFinalResult[sourceConditionId] = result.Value;
                    }
                }

                // Nothing is scheduled until every registered condition request has a result.
                if (!IsLastConditionToProcess())
                {
                    return new WaitForCompletion { };
                }

                // Every source condition's combined result must equal its expected value; a single
                // mismatch sends the plan down the false branch.
                var allExpectedAndObtained = _conditionToFinalResult.Keys.All(conditionId =>
                {
                    return _conditionToFinalResult[conditionId] == _conditionToExpectedResult[conditionId];
                });

                // The true branch runs the task execution or report generation successors, and the
                // false branch runs the end or condition-false successors; the failure successors
                // are never chosen here.
                return allExpectedAndObtained
                    ? new ExecuteNextStep { NodesToExecute = Successors.Where(n => n is TaskExecutionPlanNode || n is ReportGenerationPlanNode).ToList() }
                    : new ExecuteNextStep { NodesToExecute = Successors.Where(n => n is EndPlanNode || n is ConditionFalsePlanNode).ToList() };
            }

            // An evaluation error skips the comparison entirely and passes the exception to every
            // task failure and report failure successor.
            if (response is FailureContentNodeResponse)
            {
                var specificResp = response as FailureContentNodeResponse;
                var nodes = new List<PlanNode>();
                foreach (var taskNode in Successors.OfType<TaskFailurePlanNode>())
                {
                    taskNode.Exception = specificResp.Exception;
                    nodes.Add(taskNode);
                }
                foreach (var reportNode in Successors.OfType<ReportFailurePlanNode>())
                {
                    reportNode.GenerationException = specificResp.Exception;
                    nodes.Add(reportNode);
                }

                return new ExecuteNextStep { NodesToExecute = nodes };
            }

            // An empty response means filter application failed, so an exception is built whose
            // message names the applied filters, and it is routed like a failure.
            if (response is EmptyContentNodeResponse)
            {
                var errorMsg = string.Format("Failure processing condition: filter application returned a filter application error. Applied filter is {0}", (response as EmptyContentNodeResponse).AppliedFilters);
                var exception = new Exception(errorMsg);
                var nodes = new List<PlanNode>();
                foreach (var taskNode in Successors.OfType<TaskFailurePlanNode>())
                {
                    taskNode.Exception = exception;
                    nodes.Add(taskNode);
                }

                foreach (var reportNode in Successors.OfType<ReportFailurePlanNode>())
                {
                    reportNode.GenerationException = exception;
                    nodes.Add(reportNode);
                }

                return new ExecuteNextStep { NodesToExecute = nodes };
            }
            throw new ArgumentException("Invalid response type for ConditionNode", "response");
        }

        /// <summary>
        /// Accepts response ids that match either the aggregated requests or the original requests.
        /// AggregatedConditionPlanNodeRequests is read here, so GenerateRequests must have run
        /// first.
        /// </summary>
        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is ConditionPlanNodeResponse || response is FailureContentNodeResponse || response is EmptyContentNodeResponse)
            && (AggregatedConditionPlanNodeRequests.Any(x => x.RequestId == response.RequestId)
            || ConditionPlanNodeRequests.Any(x => x.RequestId == response.RequestId));
        }

        /// <summary>
        /// Structural comparison of two condition nodes: same filters, same set of handled source
        /// conditions, same expected result for each, and the same set of connection string values,
        /// with keys and duplicates ignored.
        /// </summary>
        public bool ContentEquals(ConditionPlanNode node)
        {
            return Filters.Equals(node.Filters) &&
                   HandledConditionsGuids.SetEquals(node.HandledConditionsGuids) &&
                   HandledConditionsGuids.All(cid => GetExpectedResultFoCondition(cid) == node.GetExpectedResultFoCondition(cid)) &&
                   ConnectionStrings.Values.ToImmutableHashSet().SetEquals(node.ConnectionStrings.Values.ToImmutableHashSet());
        }

        /// <summary>
        /// True only when every registered condition request has been covered by a response; an
        /// empty map counts as complete.
        /// </summary>
        private bool IsLastConditionToProcess()
        {
            bool anyConditionIsNotProcessed = _conditionRequestProcessedMap.Any(x => x.Value == false);

            return !anyConditionIsNotProcessed;
        }
    }
}
