using System.Globalization;

namespace Engine.Navigator.IxroRa.QV11
{
    internal partial class IxroRaField
    {
        /// <summary>
        /// True when the field has both number and text values (in all its values).
        /// </summary>
        public bool HasMixedValues()
        {
            var f = IxroRaExpressionId;
            return IsTrue($"=Count({{1}} DISTINCT If(IsNum({f}), {f})) > 0 and Count({{1}} DISTINCT If(IsText({f}), {f})) > 0");
        }

        /// <summary>
        /// True when the field has an empty text value: in the values the current selections
        /// leave possible, or in all its values.
        /// </summary>
        public bool ContainsEmptyStrings(bool useCurrentSelections)
        {
            var f = IxroRaExpressionId;
            var set = useCurrentSelections ? "$" : "1";
            return IsTrue($"=Count({{{set}}} DISTINCT If(IsText({f}) and Len({f}) = 0, 1)) > 0");
        }

        /// <summary>
        /// True when no two values share a text: in the field's own format, or with
        /// useCustomFormat in customFormat (numbers formatted, texts as they are).
        /// </summary>
        public bool ValuesHaveDistinctTextRepresentations(bool useCustomFormat, string customFormat)
        {
            var f = IxroRaExpressionId;
            var text = useCustomFormat && customFormat != null ? $"If(IsNum({f}), Num({f}, {Quote(customFormat)}), Text({f}))" : $"Text({f})";
            return IsTrue($"=Count({{1}} DISTINCT {text}) = Count({{1}} DISTINCT {f})");
        }

        /// <summary>
        /// True when no two number values share a text, in the field's own format or in
        /// customFormat.
        /// </summary>
        public bool NumbersHaveDistinctTextRapresentations(string customFormat = null)
        {
            var f = IxroRaExpressionId;
            var text = customFormat != null ? $"Num({f}, {Quote(customFormat)})" : $"Text({f})";
            return IsTrue($"=Count({{1}} DISTINCT If(IsNum({f}), {text})) = Count({{1}} DISTINCT If(IsNum({f}), {f}))");
        }

        private static string Quote(string text)
        {
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// The host gives true as -1 and false as 0.
        /// </summary>
        private bool IsTrue(string formula)
        {
            var value = Document.Evaluate(formula);
            return value != null && value.DoubleValue.HasValue && value.DoubleValue.Value != 0;
        }
    }
}
