/*
 * Binds the generic Garvovex expression builder to SelneTro's set analysis, app, field, variable
 * and helper types, and passes the app to the base.
 */
using Engine.Navigator.SolriRex.Expressions;
using Engine.Navigator.SelneTro.Common;

namespace Engine.Navigator.SelneTro.SDK.Expressions
{
    public class SelneTroExpressions : GarvovexExpressions<SelneTroExpressions, SelneTroSetAnalysis.SetAnalysis, SenseApp, SelneTroField, SelneTroVariable, SelneTroCommonHelper>
    {
        public SelneTroExpressions(SenseApp doc) : base(doc)
        {

        }
    }
}
