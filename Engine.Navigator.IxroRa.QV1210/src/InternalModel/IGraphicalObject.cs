/*
 * Combines the internal object members with the graphical-object interface, adding one read-only
 * string.
 */
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV;

namespace Engine.Navigator.IxroRa.QV1210.InternalModel
{
    internal interface IGraphicalObject : IObject, IIxroRaGraphicalObject
    {
        string HideTicketId { get; }
    }
}
