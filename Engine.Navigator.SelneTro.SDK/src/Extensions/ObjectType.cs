/*
 * Names the kinds of engine object, with a final Unknown member.
 */
using Garvovex.Engine;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{
    public enum ObjectType
    {
        Field,
        Variable,
        Sheet,
        SheetObject,
        Report,
        Unknown
    }
}
