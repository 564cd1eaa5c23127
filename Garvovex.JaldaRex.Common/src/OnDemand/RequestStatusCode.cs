/*
 * On-demand request states marked for DataContract serialization; because EnumMember has no Value
 * here, each member keeps its own name on the wire.
 */
using System;
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.OnDemand
{
    [Serializable]
    [DataContract]
    public enum RequestStatusCode
    {
        [EnumMember]
        Processing,

        [EnumMember]
        Done,

        [EnumMember]
        Failed,

        [EnumMember]
        NotExists,

        [EnumMember]
        Aborted
    }
}
