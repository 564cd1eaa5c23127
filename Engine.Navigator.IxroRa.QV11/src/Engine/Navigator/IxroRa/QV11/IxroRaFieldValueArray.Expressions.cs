namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using System.Globalization;
    using System.Linq;
    using Engine.Navigator.SolriRex;
    using Engine.Navigator.SolriRex.Expressions;
    using Engine.Navigator.IxroRa.QV11.Expressions;
    using SetAnalysisOf = Engine.Navigator.SolriRex.SetAnalysis.GarvovexSetAnalysis<Engine.Navigator.IxroRa.QV11.Expressions.IxroRaExpressions, Engine.Navigator.IxroRa.QV11.Expressions.IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>;
    using ExpressionsOf = Engine.Navigator.SolriRex.Expressions.GarvovexExpressions<Engine.Navigator.IxroRa.QV11.Expressions.IxroRaExpressions, Engine.Navigator.SolriRex.SetAnalysis.GarvovexSetAnalysis<Engine.Navigator.IxroRa.QV11.Expressions.IxroRaExpressions, Engine.Navigator.IxroRa.QV11.Expressions.IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>;

    internal partial class IxroRaFieldValueArray {
        private const string ValuePartSeparator = "\u0001";
        private const string ValueSeparator = "\u0002";

        static IxroRaFieldValueArray() {
            // The number of distinct values of the field in the set.
            GetCount = (ctx, field, setAnalysis) => ctx.Count(setAnalysis, CountModifier.Distinct, field);
            // Every distinct value of the field in the set, as its text and its number joined by
            // \u0001, the values joined by \u0002 in the order of the first sort criterion.
            GetSortExpressions = (ctx, field, setAnalysis, sortBy, formats) => ctx.Concat(
                setAnalysis,
                ConcatModifier.Distinct,
                ctx.Text(field) + ValuePartSeparator + ctx.Num(field, "0.###############", ".", ""),
                ValueSeparator,
                GetSortWeight(ctx, field, sortBy[0]));
        }

        /// <summary>
        /// The weight the host orders values by: the number, or the load position, negated when
        /// descending. Text sorts take no weight: the host then orders the values by their text.
        /// </summary>
        private static ExpressionsOf.Dual GetSortWeight(ExpressionsOf.IContext ctx, IxroRaField field, IxroRaFieldSortBy sortBy) {
            ExpressionsOf.Dual weight;
            if (sortBy.HasFlag(IxroRaFieldSortBy.Numeric)) {
                weight = ctx.Num(field);
            } else if (sortBy.HasFlag(IxroRaFieldSortBy.LoadOrder)) {
                weight = ctx.FieldIndex(field, field);
            } else {
                return null;
            }
            return sortBy.HasFlag(IxroRaFieldSortBy.Descending) ? weight * -1 : weight;
        }

        /// <summary>
        /// The values of page index: the document lists the sorted values once per page read, and
        /// the page takes its slice of them.
        /// </summary>
        private IxroRaFieldValue[] ReadPage(int index, double halfPage, ExpressionsOf.Dual sortExpression) {
            var joined = _doc.Evaluate(ctx => sortExpression);
            var text = joined == null ? null : joined.DisplayValue;
            if (string.IsNullOrEmpty(text)) return new IxroRaFieldValue[0];

            return text.Split(new[] { ValueSeparator }, StringSplitOptions.None)
                .Skip(index * _chunkSize)
                .Take(_chunkSize)
                .Select(value => {
                    var parts = value.Split(new[] { ValuePartSeparator }, StringSplitOptions.None);
                    double number;
                    var numberValue = parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
                    return new IxroRaFieldValue(parts[0], numberValue);
                })
                .ToArray();
        }
    }
}
