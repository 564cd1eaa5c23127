using System.Linq.Expressions;

namespace Engine.Navigator.SolriRex.SetAnalysis
{
    public abstract partial class GarvovexSetAnalysis<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        public sealed partial class FieldModifierExpression
        {
            /// <summary>
            /// Joins two operands with a set operator; the result belongs to no field until it is
            /// assigned to one.
            /// </summary>
            public FieldModifierExpression(FieldModifierOperand a, FieldModifierOperand b, ExpressionType @operator)
                : this(default(TGarvovexField), Expression.MakeBinary(@operator, GetExpressionFrom(a), GetExpressionFrom(b)))
            {
            }
        }
    }
}
