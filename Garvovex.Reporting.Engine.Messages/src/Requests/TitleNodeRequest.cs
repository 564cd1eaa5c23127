/*
 * Request for a title object; it adds nothing to the base and only forwards its four arguments.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class TitleNodeRequest : ReportingObjectNodeRequest
    {
        public TitleNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId) : base(objectId, connectionId, connectionString, executionId)
        {
        }
    }
}
