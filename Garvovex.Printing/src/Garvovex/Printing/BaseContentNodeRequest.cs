/*
 * Passes connection and execution data unchanged to BaseContentRequest, which also gives each
 * request a new RequestId.
 */
using System;

namespace Garvovex.Printing
{
    public abstract partial class BaseContentNodeRequest : BaseContentRequest, IContentNodeRequest
    {
        protected BaseContentNodeRequest(Guid connectionId, string connectionString, Guid executionId)
            : base(connectionId, connectionString, executionId)
        {
        }
    }
}
