/*
 * Request for a single dataset field node; it adds no state and passes every constructor argument
 * to the base.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class DatasetFieldNodeRequest : ReportingObjectNodeRequest
    {
        public DatasetFieldNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId)
            : base(objectId, connectionId, connectionString, executionId)
        { }
    }
}
