using System;
using Garvovex.Printing.Filters;

namespace Garvovex.Printing
{
    /// <summary>
    /// A request for content that an engine resolves against the connection named by
    /// ConnectionString.
    /// </summary>
    public partial interface IContentRequest
    {
        Guid RequestId { get; }

        Guid ConnectionId { get; }

        string ConnectionString { get; }

        Guid ExecutionId { get; }

        int Priority { get; set; }

        string StatsCorrelationId { get; }

        bool CanTriggerMoreRequests { get; }

        FilterSequence Filter { get; }

        ContentReqestMetadata ResponseMetadata { get; }
    }
}
