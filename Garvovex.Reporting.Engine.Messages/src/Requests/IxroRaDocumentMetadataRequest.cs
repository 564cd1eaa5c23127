/*
 * Request to generate a document metadata response. It is stamped with a fixed correlation id, so
 * every such request shares one stats key.
 */
using Garvovex.Printing;
using System;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    /// <summary>
    /// Generate a QVDocumentMetadata Response
    /// </summary>
    public class IxroRaDocumentMetadataRequest : BaseContentRequest
    {
        public const string StatsCorrelationIdVal = "IxroRaDocumentMetadataGeneration";
        public DateTime ExpectedNavigatorTimestamp { get; set; }

        public IxroRaDocumentMetadataRequest(Guid connectionId, string connectionString, Guid executionId)
            : base(connectionId, connectionString, executionId)
        {
            // Up to 1000 values are prefetched per field by default; callers can change the limit
            // after construction.
            this.MaxPerFieldPrefetchedValues = 1000;
            ConnectionId = connectionId;
            this.StatsCorrelationId = StatsCorrelationIdVal;
        }

        public int MaxPerFieldPrefetchedValues { get; set; }
    }
}
