/*
 * Describes a variable by nothing more than its PartialIxroRaObjectId string.
 */
using JetBrains.Annotations;

namespace Engine.Navigator.SolriRex
{
    public interface IGarvovexVariable
    {
        string PartialIxroRaObjectId { get; }
    }
}
