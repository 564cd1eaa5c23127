/*
 * Holds a single value: the Guid identifying one scheduler execution.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class SchedulerExecutionResult
    {
        public Guid ExecutionId { get; set; }
    }
}
