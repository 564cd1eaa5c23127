using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Only members marked DataMember take part in data contract serialization. IncrementFiresCount
    /// and TriggerId carry no DataMember, so they are left out.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutionConfig
    {
        /// <summary>
        /// Execution identifier.
        /// </summary>
        [DataMember(Name = "executionId")]
        public Guid ExecutionId { get; set; }

        /// <summary>
        /// Task type.
        /// </summary>
        [DataMember(Name = "taskType")]
        public string TaskType { get; set; }

        /// <summary>
        /// Task configuration.
        /// </summary>
        [DataMember(Name = "taskConfig")]
        public string TaskConfig { get; set; }

        /// <summary>
        /// Task scheduling options.
        /// </summary>
        [DataMember(Name = "schedulingOptions")]
        public SchedulingOptions SchedulingOptions { get; set; }

        /// <summary>
        /// Increment trigger fires count when applicable.
        /// </summary>
        public bool IncrementFiresCount { get; set; }

        /// <summary>
        /// Scheduling trigger id.
        /// </summary>
        public Guid? TriggerId { get; set; }
    }
}
