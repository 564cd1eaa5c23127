/*
 * A response built from its request carries the same RequestId as that request. Json.NET instead
 * uses the empty constructor and fills the properties, including the private-setter RequestId
 * through JsonProperty. EngineId is not taken from the request and stays Guid.Empty until it is
 * set.
 */
using System;
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    /// <summary>
    /// Common part of every content response: it answers the request it was made from, so it takes
    /// over that request's id, connection, execution, priority and metadata.
    /// </summary>
    public abstract partial class BaseContentResponse : IContentResponse
    {
        private int _priority = 5;

        [JsonConstructor]
        protected BaseContentResponse()
        {
        }

        protected BaseContentResponse(IContentRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            RequestId = request.RequestId;
            ConnectionId = request.ConnectionId;
            ConnectionString = request.ConnectionString;
            ExecutionId = request.ExecutionId;
            // The value goes through the Priority setter, so the clamp to 0..10 applies again.
            Priority = request.Priority;
            ResponseMetadata = request.ResponseMetadata;
            // Performance starts fresh and holds only the request's StatsCorrelationId.
            Performance = new RequestPerformance { StatsCorrelationId = request.StatsCorrelationId };
        }

        [JsonProperty]
        public Guid RequestId { get; private set; }

        public Guid EngineId { get; set; }

        public Guid ConnectionId { get; set; }

        public Guid ExecutionId { get; set; }

        public string ConnectionString { get; set; }

        public int Priority
        {
            get { return _priority; }
            // Example: setting 15 stores 10, and setting -3 stores 0.
            set { _priority = Math.Max(0, Math.Min(value, 10)); }
        }

        public RequestPerformance Performance { get; set; }

        public ContentReqestMetadata ResponseMetadata { get; set; }
    }
}
