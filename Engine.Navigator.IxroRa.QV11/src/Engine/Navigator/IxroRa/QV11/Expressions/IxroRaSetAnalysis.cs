/*
 * Binds the generic set-analysis base to this module's expressions, document, field, variable and
 * helper types, adding no behaviour of its own.
 */
using Engine.Navigator.SolriRex.SetAnalysis;

namespace Engine.Navigator.IxroRa.QV11.Expressions
{
    internal sealed class IxroRaSetAnalysis : GarvovexSetAnalysis<
        IxroRaExpressions,
        IxroRaSetAnalysis,
        IxroRaDocument,
        IxroRaField,
        IxroRaVariable,
        IxroRaCommonHelper>
    {
        public IxroRaSetAnalysis()
        {
        }
    }
}
