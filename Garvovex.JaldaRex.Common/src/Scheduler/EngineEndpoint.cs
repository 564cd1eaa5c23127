using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    /// <summary>
    /// Both members are serialized under their property names because DataMember sets no Name.
    /// </summary>
    [Serializable]
    [DataContract]
    public class EngineEndpoint
    {
        /// <summary>
        /// QV communication point port.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        /// <summary>
        /// QV communication point hostname.
        /// </summary>
        [DataMember]
        public string Hostname { get; set; }
    }
}
