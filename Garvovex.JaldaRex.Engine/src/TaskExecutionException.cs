/*
 * Exception that carries an execution id both as a property and inside its message.
 */
using System;

namespace Garvovex.JaldaRex.Engine
{
    public class TaskExecutionException : Exception
    {
        public Guid ExecutionId { get; protected set; }
        public TaskExecutionException(Guid executionId) : base("executionId: " + executionId)
        {
            this.ExecutionId = executionId;
        }

        /// <summary>
        /// The message becomes the given text followed by ' - executionId: ' and the id, for
        /// example 'Render failed - executionId: &lt;guid&gt;'.
        /// </summary>
        public TaskExecutionException(Guid executionId, string message):base(message + " - executionId: " + executionId)
        {
            this.ExecutionId = executionId;
        }

        public TaskExecutionException(Guid executionId, string message, Exception innerException)
            : base(message + " - executionId: " + executionId, innerException)
        {
            this.ExecutionId = executionId;
        }
    }
}
