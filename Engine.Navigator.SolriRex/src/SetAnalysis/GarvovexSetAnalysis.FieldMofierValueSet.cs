using System;
using System.Linq.Expressions;
using Engine.Navigator.SolriRex.Expressions;

namespace Engine.Navigator.SolriRex.SetAnalysis
{
    public abstract partial class GarvovexSetAnalysis<TGarvovexExpressionContext, TGarvovexSetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>
    {
        public partial class FieldMofierValueSet
        {
            /// <summary>
            /// Writes the element list "{...}": values as literals (text quoted, numbers through a
            /// dollar expansion), search strings in double quotes, and an advanced search as the
            /// quoted "=formula" written for the field the set is assigned to. Null values are left
            /// out, since no field value can be null.
            /// </summary>
            protected override LimitedExpressionWriter AppendTo(LimitedExpressionWriter writer)
            {
                writer = writer.Append("{");
                var first = true;
                foreach (var value in _values)
                {
                    if (value == null)
                        continue;
                    writer = writer.Append(!first, ",");
                    first = false;
                    switch (_kind)
                    {
                        case Kind.Search:
                            writer = writer.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Quote('"'));
                            break;
                        case Kind.AdvancedSearch:
                            var field = GetIxroRaFieldFrom(this);
                            if (field == null)
                                throw new InvalidOperationException("An advanced search is written only once assigned to a field");
                            var formula = field.Document.Expressions.WriteFormula(
                                (Expression<GarvovexExpressions<TGarvovexExpressionContext, SetAnalysis, TGarvovexDocument, TGarvovexField, TGarvovexVariable, TGarvovexHelper>.IxroRaFormula>)value);
                            writer = writer.Append(("=" + formula).Quote('"'));
                            break;
                        default:
                            writer = writer.Append(value is double number
                                ? GarvovexHelper.DoubleToIxroRa(number, true)
                                : GarvovexHelper.ToIxroRaSetAnalysisValueString((string)value));
                            break;
                    }
                }
                return writer.Append("}");
            }
        }
    }
}
