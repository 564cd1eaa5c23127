/*
 * Content request bound to one object id, which is set once in the constructor; it also records
 * the connection id.
 */
using System;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class ObjectContentRequest : BaseContentRequest, IObjectNodeRequest {
        public string ObjectId { get; private set; }

        public ObjectContentRequest(Guid connectionId, string objectId, string connectionString, Guid executionId) : base(connectionId, connectionString, executionId) {
            ObjectId = objectId;
            ConnectionId = connectionId;
        }
    }
}
