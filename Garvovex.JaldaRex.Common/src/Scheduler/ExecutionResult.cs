using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// The serialized result is typed object, so its concrete shape depends on the task type that
    /// produced it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutionResult
    {
        /// <summary>
        /// Execution identifier.
        /// </summary>
        [DataMember(Name = "executionId")]
        public Guid ExecutionId { get; set; }

        /// <summary>
        /// Indicates whether execution is successful.
        /// </summary>
        [DataMember(Name = "success")]
        public bool Success { get; set; }

        /// <summary>
        /// Execution result.
        /// </summary>
        [DataMember(Name = "result")]
        public object Result { get; set; }
    }
}
