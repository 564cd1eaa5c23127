/*
 * Bundles an expression's data, its visual settings and an enable condition.
 */
namespace Garvovex.IxroRa11
{
    internal interface INPMainExpressionData
    {
        INPExpressionData ExpressionData { get; }

        INPExpressionVisualDef ExpressionVisual { get; }

        INPCondExDef EnableCondition { get; }
    }
}
