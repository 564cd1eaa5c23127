/*
 * Materializes a report's filters before generation. GenerateRequests splits every filter into
 * per-connection parts, builds one filter sequence per connection, and sends one
 * FilterMaterializationRequest per connection, marking each connection pending in
 * _connectionMaterialized. ApplyResponse merges each materialized sequence into
 * _tempFilterSequence as it arrives and waits until every connection has answered. It then
 * replaces Filters with the merged sequence and starts the condition and report-generation
 * successors. Failure and empty responses go to the report-failure successors instead, with an
 * exception attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class VerifyReportFiltersPlanNode : PlanNode, IFilteredPlanNode
    {
        private FilterSequence _tempFilterSequence = null;
        public FilterSequence Filters { get; set; }
        public Guid ReportId { get; set; }
        public Guid UserId { get; set; }
        /// <summary>
        /// Holds the ids of every request sent by GenerateRequests; Accepts matches responses
        /// against this list.
        /// </summary>
        public List<Guid> RequestsIds = new List<Guid>();
        /// <summary>
        /// Maps each connection id to whether its materialized filters have come back; entries are
        /// added as false in GenerateRequests and set to true in ApplyResponse.
        /// </summary>
        private Dictionary<Guid, bool> _connectionMaterialized = new Dictionary<Guid, bool>();
        /// <summary>
        /// Looked up by connection id when each request is built, so every connection the filters
        /// reference needs an entry or the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<Guid, string> _connectionStrings;

        public VerifyReportFiltersPlanNode(Guid planId, Guid? executionId, Dictionary<Guid, string> connectionStrings) : base(planId, executionId)
        {
            _connectionStrings = connectionStrings;
        }

        public void AddSuccessor(PlanNode successor)
        {
            // Only generation, failure and condition nodes may follow; any other type throws
            // before anything is linked.
            if (!(successor is ReportGenerationPlanNode || successor is ReportFailurePlanNode || successor is ConditionPlanNode))
                throw new ArgumentException("Unsupported successor type for FilterMaterializationPlanNode");

            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }

        public override List<IContentNodeRequest> GenerateRequests()
        {
            // With no filters at all, a single request is sent with an empty connection id, an
            // empty string and the node's execution id, and no connection is marked pending.
            if (!Filters.Filters.Any())
            {
                var request = new FilterMaterializationRequest(Guid.Empty, string.Empty, Filters, ExecutionId ?? Guid.Empty);
                RequestsIds.Add(request.RequestId);
                return new List<IContentNodeRequest>
                {
                    request
                };
            }

            var requests = new List<IContentNodeRequest>();
            var filterSequenceByConnectionId = new Dictionary<Guid, FilterSequence>();
            foreach (var filter in Filters.Filters)
            {
                // Each filter is split by connection. For example, filter A over connections c1
                // and c2 plus filter B over c1 give c1 → [A part, B part] and c2 → [A part], so
                // two requests are sent.
                var filtersGrouped = filter.GroupedByConnId();
                foreach (var fg in filtersGrouped)
                {
                    var connId = fg.Fields.FirstOrDefault().QvDataConnectionId;
                    if (filterSequenceByConnectionId.ContainsKey(connId))
                    {
                        // The sequence is rebuilt rather than changed in place: the new part is
                        // appended and the original initial bookmark id is kept.
                        var filtersnew = filterSequenceByConnectionId[connId].Filters.ToList();
                        filtersnew.AddRange(new List<Filter> { fg });
                        var newFilterSequence = new FilterSequence(filtersnew, Filters.InitialBookmarkId);
                        filterSequenceByConnectionId[connId] = newFilterSequence;
                    }
                    else
                    {
                        var filterSequenceTemp = new FilterSequence(new List<Filter> { fg }, Filters.InitialBookmarkId);

                        filterSequenceByConnectionId.Add(connId, filterSequenceTemp);
                        // The flag is added only the first time a connection is seen, so each
                        // connection gets one pending entry.
                        _connectionMaterialized.Add(connId, false);
                    }
                }
            }

            foreach (var kvp in filterSequenceByConnectionId)
            {
                // A void sequence for any connection ends the step: only a report-failure request
                // is returned, and requests already built for earlier connections are left out of
                // the result.
                if (kvp.Value.IsVoid)
                {
                    var request = new ReportFailureRequest(PlanId)
                    {
                        Filter = Filters,
                        ReportId = ReportId,
                        UserId = UserId,
                        NodeProgress = 0f,
                        GenerationException = new Exception($"Filters applied to user {UserId} and report {ReportId} define an empty set.")

                    };
                    RequestsIds.Add(request.RequestId);
                    return new List<IContentNodeRequest>
                    {
                        request
                    };
                }
                var filterMateralizationRequest = new FilterMaterializationRequest(kvp.Key,
                     _connectionStrings[kvp.Key],
                      kvp.Value,
                      PlanId);
                RequestsIds.Add(filterMateralizationRequest.RequestId);
                requests.Add(filterMateralizationRequest);
            }

            return requests;
        }

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            if (response is FilterMaterializationResponse filterResponse)
            {
                
                // An empty result to the request sent without filters, when no connection is
                // awaited, passes straight to generation and skips the merge. While connections are
                // awaited, it names none and goes to the failure successors below.
                if (filterResponse.FilterSequenceMaterialized.Filters.Count == 0 && _connectionMaterialized.Count == 0)
                {
                    var nextNodesToExec = Successors.Where(s => s is ConditionPlanNode || s is ReportGenerationPlanNode).ToList();
                    return new ExecuteNextStep { NodesToExecute = nextNodesToExec };
                }

                // The connection a response belongs to is read from the first field of its first
                // filter; a response with no filter or no field goes to the failure successors.
                var firstFilter = filterResponse.FilterSequenceMaterialized.Filters.FirstOrDefault();
                if (firstFilter is null)
                    return new ExecuteNextStep { NodesToExecute = Successors.Where(s => s is ReportFailurePlanNode).ToList() };

                var firstFilterField = firstFilter.Fields.FirstOrDefault();
                if (firstFilterField is null)
                    return new ExecuteNextStep { NodesToExecute = Successors.Where(s => s is ReportFailurePlanNode).ToList() };

                var connId = firstFilterField.QvDataConnectionId;
                _connectionMaterialized[connId] = true;
                if(_tempFilterSequence is null)
                {
                    _tempFilterSequence = new FilterSequence(filterResponse.FilterSequenceMaterialized.Filters,
                        filterResponse.FilterSequenceMaterialized.InitialBookmarkId);
                }
                else
                {
                    // Later responses are concatenated onto the sequence built so far, so the
                    // merged order follows the order in which responses arrive.
                    _tempFilterSequence = _tempFilterSequence.Concat(filterResponse.FilterSequenceMaterialized);
                }

                // Continuing the example, c1's response returns WaitForCompletion while c2 is
                // still false; c2's response completes the set and releases the successors.
                if(!IsLastSequenceToProcess())
                    return new WaitForCompletion();

                this.Filters = _tempFilterSequence;

                var nodesToExec = Successors.Where(s => s is ConditionPlanNode || s is ReportGenerationPlanNode).ToList();
                                
                    return new ExecuteNextStep { NodesToExecute = nodesToExec };
            }

            if (response is FailureContentNodeResponse failureContentNodeResponse)
            {
                List<ReportFailurePlanNode> results = new List<ReportFailurePlanNode>();

                // Each report-failure successor receives the failure's exception, and Successors
                // is narrowed to just those nodes, dropping generation and condition nodes from
                // this node's list.
                foreach (var pn in Successors.OfType<ReportFailurePlanNode>())
                {
                    pn.GenerationException = failureContentNodeResponse.Exception;
                    results.Add(pn);
                }

                Successors = results.ConvertAll(x => (PlanNode)x);
                return new ExecuteNextStep { NodesToExecute = Successors };
            }

            // An empty result means the filters select nothing; the failure successors get an
            // empty-set exception and are the only successors kept.
            if (response is EmptyContentNodeResponse)
            {
                List<ReportFailurePlanNode> results = new List<ReportFailurePlanNode>();

                foreach (var pn in Successors.OfType<ReportFailurePlanNode>())
                {
                    pn.GenerationException = new Exception($"Filters applied to user {UserId} and report {ReportId} define an empty set.");
                    results.Add(pn);
                }

                Successors = results.ConvertAll(x => (PlanNode)x);
                return new ExecuteNextStep { NodesToExecute = Successors };
            }

            throw new ArgumentException("Cannot process response in FilterMaterializationNode", nameof(response));
        }

        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is FilterMaterializationResponse || response is FailureContentNodeResponse || response is EmptyContentNodeResponse)
                   && RequestsIds.Contains(response.RequestId);
        }

        private bool IsLastSequenceToProcess()
        {
            // Returns true when no connection is still false, which includes the case of no
            // connections at all.
            var isLast = _connectionMaterialized.Any(x => x.Value == false);
            return !isLast;
        }
    }
}
