using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Serialized field names are "id", "progress" and "status", which differ from the property
    /// names Id and ComputationStatus.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExecutionStatus
    {
        /// <summary>
        /// Execution's identifier.
        /// </summary>
        [DataMember(Name = "id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Last recorded execution progress.
        /// </summary>
        [DataMember(Name = "progress")]
        public float Progress { get; set; }

        /// <summary>
        /// Execution progress computation status.
        /// </summary>
        [DataMember(Name = "status")]
        public ExecutionComputationStatus ComputationStatus { get; set; }
    }
}
