/*
 * Concrete helper type that closes the generic helper base over itself, adding no members.
 */
using Engine.Navigator.SolriRex;
using Garvovex.IxroRa11;

namespace Engine.Navigator.IxroRa.QV11
{
    internal class IxroRaCommonHelper : GarvovexHelper<IxroRaCommonHelper>
    {
    }
}
