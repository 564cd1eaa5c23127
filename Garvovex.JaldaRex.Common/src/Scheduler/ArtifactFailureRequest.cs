/*
 * Carries the exception from a failed artifact generation, plus the resolved file names, to
 * ArtifactGenerationResponse, which keeps the exception's message and the names.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using System;

    public class ArtifactFailureRequest : BaseContentNodeRequest
    {
        /// <summary>
        /// A null execution id becomes Guid.Empty, and HasExecutionId then reports it as absent.
        /// </summary>
        public ArtifactFailureRequest(Guid? executionId)
            : base(Guid.Empty, string.Empty, executionId ?? Guid.Empty)
        {
        }

        public Exception GenerationException { get; set; }

        public string DynamicNamingResolvedFileName { get; set; }

        public string DynamicNamingResolvedZipFileName { get; set; }

        public string DynamicNamingResolvedCycledFileName { get; set; }

        public bool HasExecutionId()
        {
            return ExecutionId != Guid.Empty;
        }
    }
}
