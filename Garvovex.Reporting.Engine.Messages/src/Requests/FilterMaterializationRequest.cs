/*
 * Request to materialize a filter sequence against a connection. Unlike the object requests, every
 * instance gets the same fixed correlation id, and the sequence can be replaced after
 * construction.
 */
using System;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class FilterMaterializationRequest : BaseContentNodeRequest {
        public const string StatsCorrelationIdVal = "FilterMaterializationExecution";

        public FilterSequence FilterSequenceToMaterialize { get; set; }

        public FilterMaterializationRequest(Guid connectionId, string connectionString, FilterSequence filterSequencetoMaterialize, Guid executionId) : base(connectionId, connectionString, executionId) {
            ConnectionId = connectionId;
            FilterSequenceToMaterialize = filterSequencetoMaterialize;
            StatsCorrelationId = StatsCorrelationIdVal;
        }
    }
}
