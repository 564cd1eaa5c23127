/*
 * Paged request tied to one object. Unlike the other object requests, its object id stays publicly
 * settable after construction.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public abstract class CycleObjectNodeRequest : CycleNodeRequest, IObjectNodeRequest {
        protected CycleObjectNodeRequest(Guid connectionId, string connectionString, string objectId, int page, Guid executionId)
            : base(connectionId, connectionString, page, executionId) {
            ObjectId = objectId;
        }

        public string ObjectId { get; set; }
    }
}
