using System;

namespace Garvovex.Printing
{
    /// <summary>
    /// The answer to an IContentRequest; RequestId names the request it answers.
    /// </summary>
    public partial interface IContentResponse
    {
        Guid RequestId { get; }

        Guid EngineId { get; set; }

        Guid ConnectionId { get; set; }

        Guid ExecutionId { get; set; }

        string ConnectionString { get; set; }

        int Priority { get; set; }

        RequestPerformance Performance { get; set; }

        ContentReqestMetadata ResponseMetadata { get; set; }
    }
}
