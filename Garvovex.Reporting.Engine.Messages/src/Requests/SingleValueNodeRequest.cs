/*
 * Request for a single-value object node; it adds no state and passes all constructor arguments to
 * the base.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class SingleValueNodeRequest: ReportingObjectNodeRequest
    {
        public SingleValueNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId)
            : base(objectId, connectionId, connectionString, executionId)
        { }
    }
}
