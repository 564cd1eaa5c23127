/*
 * Connection kinds whose serialized names come from the EnumMember values rather than the member
 * names, so SelneTro is written as a different string.
 */
using System.Runtime.Serialization;

namespace Garvovex.JaldaRex.Common.Messages
{
    using EnumMemberAttribute = System.Runtime.Serialization.EnumMemberAttribute;

    public enum GarvovexConnectionType
    {
        [EnumMember(Value = "IxroRa")]
        IxroRa,
        [EnumMember(Value = "Garvovex Sense")]
        SelneTro,
    }
}
