/*
 * Reporting request for one object. GetType returns the runtime subclass, so a CellNodeRequest for
 * TX01 gets the correlation id "Garvovex.Reporting.Engine.Messages.Requests.CellNodeRequest.TX01".
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public abstract class ReportingObjectNodeRequest : ReportingNodeRequest, IObjectNodeRequest {
        protected ReportingObjectNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId) : base(connectionId, connectionString, executionId) {
            ObjectId = objectId;
            StatsCorrelationId = GetType().FullName + "." + objectId;
        }

        public string ObjectId { get; private set; }
    }
}
