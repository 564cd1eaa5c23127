namespace Engine.Navigator.IxroRa.QV11 {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Engine.Navigator.SolriRex.Expressions;
    using Engine.Navigator.SolriRex.SetAnalysis;
    using Engine.Navigator.IxroRa.QV11.Expressions;

    internal abstract partial class IxroRaColumn {
        private const string ValuePartSeparator = "\u0001";
        private const string ValueSeparator = "\u0002";

        /// <summary>
        /// The distinct values of the field within the set: each with its text, its number (when
        /// it has one) and its text as the column shows it (in customFormat when one is given).
        /// The document evaluates one formula that joins them, the parts of a value by \u0001
        /// and the values by \u0002.
        /// </summary>
        protected IEnumerable<IxroRaColumnValue> SearchFieldValues(
            IxroRaField field,
            GarvovexSetAnalysis<IxroRaExpressions, IxroRaSetAnalysis, IxroRaDocument, IxroRaField, IxroRaVariable, IxroRaCommonHelper>.SetAnalysis setAnalysis,
            string customFormat) {
            if (field == null) throw new ArgumentNullException(nameof(field));
            var joined = customFormat == null
                ? Document.Evaluate(ctx => ctx.Concat(setAnalysis, ConcatModifier.Distinct,
                    ctx.Text(field) + ValuePartSeparator + ctx.Num(field, "0.###############", ".", "") + ValuePartSeparator + ctx.Text(field),
                    ValueSeparator))
                : Document.Evaluate(ctx => ctx.Concat(setAnalysis, ConcatModifier.Distinct,
                    ctx.Text(field) + ValuePartSeparator + ctx.Num(field, "0.###############", ".", "") + ValuePartSeparator + ctx.Num(field, customFormat, ".", ""),
                    ValueSeparator));
            var text = joined == null ? null : joined.DisplayValue;
            if (string.IsNullOrEmpty(text)) return new IxroRaColumnValue[0];

            return text.Split(new[] { ValueSeparator }, StringSplitOptions.None).Select(value => {
                var parts = value.Split(new[] { ValuePartSeparator }, StringSplitOptions.None);
                double number;
                double? numberValue = parts.Length > 1 && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? number : (double?)null;
                return new IxroRaColumnValue(parts[0], numberValue, parts.Length > 2 ? parts[2] : parts[0]);
            }).ToArray();
        }
    }
}
