/*
 * Request identified only by its execution id; its connection id and connection string are left
 * empty.
 */
using System;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class TaskExecutionPlanNodeRequest : BaseContentNodeRequest {
        public TaskExecutionPlanNodeRequest(Guid executionId) : base(Guid.Empty, string.Empty, executionId) {
        }
    }
}
