/*
 * Defines the request and response messages for the Or and And join nodes of a content plan.
 * Requests built from an execution id alone carry Guid.Empty and an empty connection string. The
 * constructors marked for Newtonsoft let the messages be rebuilt from JSON.
 */
using System;
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class OrPlanNodeRequest : BaseContentNodeRequest
    {
        public OrPlanNodeRequest(Guid executionId): base(Guid.Empty, string.Empty, executionId)
        {
        }

        [JsonConstructor]
        public OrPlanNodeRequest(Guid connectionId, string statsCorrelationId, string connectionString, Guid executionId): base(connectionId, connectionString, executionId)
        {
            ConnectionId = connectionId;
            // A null correlation id leaves StatsCorrelationId as the base constructor set it
            // instead of overwriting it.
            if (statsCorrelationId != null)
                StatsCorrelationId = statsCorrelationId;
        }
    }

    public class OrPlanNodeResponse : BaseContentNodeResponse
    {
        /// <summary>
        /// Newtonsoft uses this constructor when deserializing; other code builds responses through
        /// the constructor that takes the request.
        /// </summary>
        [JsonConstructor]
        protected OrPlanNodeResponse()
        {
        }

        public OrPlanNodeResponse(IContentNodeRequest request): base(request)
        {
        }
    }

    public class AndPlanNodeRequest : BaseContentNodeRequest
    {
        public AndPlanNodeRequest(Guid executionId)
            : base(Guid.Empty, string.Empty, executionId)
        {
        }
    }

    public class AndPlanNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected AndPlanNodeResponse()
        {
        }

        public AndPlanNodeResponse(IContentNodeRequest request)
            : base(request)
        {
        }
    }
}
