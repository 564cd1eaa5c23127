/*
 * Serializable data contract carrying an engine's service state and processor count under the JSON
 * names serviceStatus and processors.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Engine
{
    [Serializable]
    [DataContract]
    public class EngineStatus
    {
        [DataMember(Name = "serviceStatus")]
        public EngineServiceStatus ServiceStatus { get; set; }
        [DataMember(Name = "processors")]
        public int Processors { get; set; }
    }
}
