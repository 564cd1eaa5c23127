/*
 * Plan step that splits the task's filters by data connection and sends one materialization
 * request per connection. It waits until every connection has answered before passing the combined
 * filters on. GenerateRequests groups filter parts into one FilterSequence per connection id,
 * records each request id, and marks each connection as pending. ApplyResponse appends each
 * successful reply to a running sequence and returns WaitForCompletion while any connection is
 * pending. It then writes the merged filters into Filters and into the IFilteredPlanNode nodes
 * that PlanNodeExtensions finds from this node. Failure and empty replies go to the
 * TaskFailurePlanNode successors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class TaskFilterMaterializationPlanNode : PlanNode, IFilteredPlanNode
    {
        /// <summary>
        /// Materialized filters collected so far, in reply arrival order rather than original
        /// filter order.
        /// </summary>
        private FilterSequence _tempFilterSequence;
        public List<Guid> RequestsIds = new List<Guid>();
        private Dictionary<Guid, string> _connectionStrings;
        /// <summary>
        /// One entry per connection id, false until its reply arrives.
        /// </summary>
        private Dictionary<Guid, bool> _connectionMaterialized = new Dictionary<Guid, bool>();

        public FilterSequence Filters { get; set; }

        public TaskFilterMaterializationPlanNode(Guid planId, Guid? executionId, Dictionary<Guid, string> connectionStrings)
            : base(planId, executionId)
        {
            _connectionStrings = connectionStrings;
        }

        public void AddSuccessor(PlanNode successor)
        {
            if (!(successor is TaskExecutionPlanNode) && !(successor is TaskFailurePlanNode) && !(successor is ConditionPlanNode))
            {
                throw new ArgumentException("Unsupported successor type for FilterMaterializationPlanNode");
            }

            Successors.Add(successor);
            successor.Predecessors.Add(this);
        }


        public override List<IContentNodeRequest> GenerateRequests()
        {
            var result = new List<IContentNodeRequest>();

            var reorderedFilterSequences = new Dictionary<Guid, FilterSequence>();
            foreach (var filter in Filters.Filters)
            {
                var filters = filter.GroupedByConnId();

                foreach (var singleConnectionFilter in filters)
                {
                    // Each part is keyed by its first field's connection id, so every part needs
                    // at least one field.
                    var connId = singleConnectionFilter.Fields.FirstOrDefault().QvDataConnectionId;


                    // Parts for a connection seen before are appended in order. For example, F1 on
                    // connection A and F2 on A and B give A:[F1a, F2a] and B:[F2b], which means
                    // two requests.
                    if (reorderedFilterSequences.ContainsKey(connId))
                    {
                        List<Filter> b =
                            reorderedFilterSequences[connId].Filters.ToList();
                        b.AddRange(new List<Filter> { singleConnectionFilter });

                        var concatFilterSequence = new FilterSequence(b, Filters.InitialBookmarkId);

                        reorderedFilterSequences[connId] = concatFilterSequence;
                    }
                    else
                    {
                        var newSequence = new FilterSequence(new List<Filter> { singleConnectionFilter },
                                                             Filters.InitialBookmarkId);
                        reorderedFilterSequences.Add(connId, newSequence);
                        // Added only the first time a connection appears, so each connection is
                        // counted once.
                        _connectionMaterialized.Add(connId, false);
                    }
                }
            }


            foreach (var sequence in reorderedFilterSequences)
            {
                // The connection id must be a key in the dictionary given to the constructor, or
                // the indexer throws KeyNotFoundException.
                var request = new FilterMaterializationRequest(sequence.Key, _connectionStrings[sequence.Key], sequence.Value, PlanId);

                RequestsIds.Add(request.RequestId);
                result.Add(request);
            }

            return result;
        }




        #region Response

        public override NextPlanStep ApplyResponse(IContentNodeResponse response)
        {
            if (response is FilterMaterializationResponse successResponse)
            {
                // The reply's connection is read from its first materialized field, so a reply
                // without filters or fields cannot be matched and goes to the failure successors.
                var firstFilter = successResponse.FilterSequenceMaterialized.Filters.FirstOrDefault();
                if (firstFilter == null)
                {
                    return new ExecuteNextStep()
                    {
                        NodesToExecute = Successors.Where(s => s is TaskFailurePlanNode).ToList()
                    };
                }

                var firstField = firstFilter.Fields.FirstOrDefault();
                if (firstField == null)
                {
                    return new ExecuteNextStep()
                    {
                        NodesToExecute = Successors.Where(s => s is TaskFailurePlanNode).ToList()
                    };
                }

                var connectionId = firstField.QvDataConnectionId;

                _connectionMaterialized[connectionId] = true;

                if (_tempFilterSequence == null)
                {
                    _tempFilterSequence = new FilterSequence(successResponse.FilterSequenceMaterialized.Filters, successResponse.FilterSequenceMaterialized.InitialBookmarkId);
                }
                else
                {
                    // Later replies are appended with Concat, so the merged filters end up grouped
                    // by connection in arrival order.
                    _tempFilterSequence =
                        _tempFilterSequence.Concat(successResponse.FilterSequenceMaterialized);
                }


                // Any connection still false keeps this node waiting for more replies.
                if (!IsLastSequenceToProcess())
                {
                    return new WaitForCompletion();
                }

                Filters = _tempFilterSequence;

                // Nodes that already have filters receive Filters.Concat(own filters); nodes
                // without any receive the merged sequence itself.
                var children = PlanNodeExtensions.RetrieveAllNodesOfType<IFilteredPlanNode>(this);

                foreach (IFilteredPlanNode child in children)
                {
                    if (child.Filters != null)
                    {
                        child.Filters = Filters.Concat(child.Filters);
                    }
                    else
                    {
                        child.Filters = Filters;
                    }
                }

                // On success only condition and execution successors run; failure successors are
                // left out.
                var preceeders = Successors.Where(s => s is ConditionPlanNode || s is TaskExecutionPlanNode).ToList();
                return new ExecuteNextStep
                {
                    NodesToExecute = preceeders
                };
            }

            if (response is FailureContentNodeResponse failureResponse)
            {
                // We should send possible message from remote side
                if (failureResponse != null)
                {
                    List<TaskFailurePlanNode> tempSuccessors = new List<TaskFailurePlanNode>();
                    foreach (TaskFailurePlanNode node in Successors.OfType<TaskFailurePlanNode>())
                    {
                        node.Exception = failureResponse.Exception;
                        tempSuccessors.Add(node);
                    }

                    // Successors is replaced by the failure nodes alone, so other successors are
                    // dropped from this node's links.
                    Successors = tempSuccessors.ConvertAll(x => (PlanNode)x);

                }

                return new ExecuteNextStep()
                {
                    NodesToExecute = Successors
                };
            }

            if (response is EmptyContentNodeResponse)
            {
                List<TaskFailurePlanNode> tempSuccessors = new List<TaskFailurePlanNode>();
                foreach (TaskFailurePlanNode node in Successors.OfType<TaskFailurePlanNode>())
                {
                    // An empty reply is reported as a failure with a fixed message instead of a
                    // remote exception.
                    node.Exception = new Exception("Filter application returned a filter application error");
                    tempSuccessors.Add(node);
                }

                Successors = tempSuccessors.ConvertAll(x => (PlanNode)x);
                return new ExecuteNextStep()
                {
                    NodesToExecute = Successors
                };
            }

            throw new ArgumentException("Cannot process response in FilterMaterializationNode", nameof(response));
        }

        /// <summary>
        /// De kind of matches and accepts response after sending the request. The message can be an answer to the filter materialization request, an empty response, made to handle non responding members or a failure
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public override bool Accepts(IContentNodeResponse response)
        {
            return (response is FilterMaterializationResponse || response is FailureContentNodeResponse || response is EmptyContentNodeResponse)
                   && RequestsIds.Contains(response.RequestId);
        }


        /// <summary>
        ///  Determine whether it's time to go further down on the execution plan or look for responses from other services that we ask 
        /// </summary>
        /// <returns></returns>
        private bool IsLastSequenceToProcess()
        {
            // Also true when no connection was recorded, since Any over an empty dictionary is
            // false.
            var containsUnprocessedSequences =
                _connectionMaterialized.Any(x => x.Value == false);

            return !containsUnprocessedSequences;
        }

        #endregion
    }
}
