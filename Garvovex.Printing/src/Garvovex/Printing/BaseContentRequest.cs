using System;
using Garvovex.Printing.Filters;
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    /// <summary>
    /// Common part of every content request: a new RequestId, the connection it runs against and
    /// the execution it belongs to. Priority runs from 0 to 10 and starts at 5.
    /// </summary>
    public abstract partial class BaseContentRequest : IContentRequest
    {
        private int _priority = 5;

        protected BaseContentRequest(Guid connectionId, string connectionString, Guid executionId)
        {
            RequestId = Guid.NewGuid();
            ConnectionId = connectionId;
            ConnectionString = connectionString;
            ExecutionId = executionId;
        }

        [JsonProperty]
        public Guid RequestId { get; private set; }

        public Guid ConnectionId { get; set; }

        public string ConnectionString { get; set; }

        public Guid ExecutionId { get; set; }

        public int Priority
        {
            get { return _priority; }
            set { _priority = Math.Max(0, Math.Min(value, 10)); }
        }

        public string StatsCorrelationId { get; set; }

        public bool CanTriggerMoreRequests { get; set; }

        public FilterSequence Filter { get; set; } = new FilterSequence();

        public ContentReqestMetadata ResponseMetadata { get; set; }
    }
}
