/*
 * Closes the generic Garvovex set analysis over the same SelneTro types and adds nothing of its
 * own.
 */
using Engine.Navigator.SolriRex.SetAnalysis;
using Engine.Navigator.SelneTro.Common;

namespace Engine.Navigator.SelneTro.SDK.Expressions
{
    public sealed class SelneTroSetAnalysis : GarvovexSetAnalysis<SelneTroExpressions, SelneTroSetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>
    {

    }
}
