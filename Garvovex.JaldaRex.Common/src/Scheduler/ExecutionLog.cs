using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Data contract message for one log entry of an execution. The serialized names are the lower
    /// camel case names in DataMember.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutionLog
    {
        /// <summary>
        /// Log level.
        /// </summary>
        [DataMember(Name = "level")]
        public string Level { get; set; }

        /// <summary>
        /// Log description.
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Task type.
        /// </summary>
        [DataMember(Name = "taskType")]
        public string TaskType { get; set; }

        /// <summary>
        /// Execution identifier.
        /// </summary>
        [DataMember(Name = "executionId")]
        public Guid ExecutionId { get; set; }
    }
}
