/*
 * Request that reports a task failure along with its exception and progress values; the base gets
 * an empty Guid, an empty string and the given id.
 */
using System;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class TaskFailureNodeRequest : BaseContentNodeRequest
    {
        public Exception Exception { get; set; }

        public float NodeProgress { get; set; }

        public float ProgressTolerance { get; set; }

        public TaskFailureNodeRequest(Guid executionId) : base(Guid.Empty, string.Empty, executionId)
        {
        }
    }
}
