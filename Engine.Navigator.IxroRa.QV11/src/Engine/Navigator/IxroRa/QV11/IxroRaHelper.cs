/*
 * Builds and transforms text for IxroRa expressions. The helpers quote string literals, field
 * names and expressions, build Replace and concatenation calls, wrap text for dollar evaluation,
 * and parse the base-2 number format. Most helpers return expression text rather than evaluating
 * anything, and several are built on ToIxroRaString.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Engine.Navigator.SolriRex;

namespace Engine.Navigator.IxroRa.QV11
{
    internal static class IxroRaHelper
    {
        /// <summary>
        /// A random marker, new in each process, holds the place of every '&amp;' while quotes are
        /// escaped.
        /// </summary>
        private static readonly string AmpersendGuid = Guid.NewGuid().ToString();

        /// <summary>
        ///     Converts a String to the correct representation for a IxroRa expression.
        /// </summary>
        /// <param name="this">
        ///     The String to escape.
        /// </param>
        /// <returns>
        ///     A quoted String ready for IxroRa.
        /// </returns>
        public static string ToIxroRaString(this string @this)
        {
            // Ampersands are marked first so that the '&' signs added by the quote escape are not
            // turned into chr(38). For example, a'b&c becomes a'&chr(39)&'b'&chr(38)&'c.
            var preprocess = @this.Replace("&", AmpersendGuid).Replace("'", "'&chr(39)&'").Replace(AmpersendGuid, "'&chr(38)&'");

            var normalized = "'" + preprocess + "'";

            int preMinimizationLength;

            do
            {                
                preMinimizationLength = normalized.Length;
                // Each pass removes empty literals joined by '&' and merges neighbouring literals.
                // For example, a single ' becomes ''&chr(39)&'', and trimming both ends gives
                // chr(39).
                normalized = normalized.Replace("&''&", "&").Replace("'&'", "");
                normalized = normalized.StartsWith("''&") ? normalized.Substring(3) : normalized;
                normalized = normalized.EndsWith("&''") ? normalized.Remove(normalized.Length - 3, 3) : normalized;
            }
            while (preMinimizationLength != normalized.Length);

            // Splits each backslash-n pair into two joined literals, so the backslash and the n
            // never stand next to each other in one literal.
            return normalized.Replace(@"\n", @"\'&'n");
        }

        public static string ToIxroRaSetAnalysisValueString(this string @this)
        {
            // A value that already starts with a single quote is wrapped in double quotes instead.
            if (@this.StartsWith("'"))
            {
                return @this.Quote('"');
            }

            return @this.Quote('\'');
        }

        /// <summary>
        ///     Converts a string in the representation that IxroRa uses i.e. the Base2 with exponent format to a double.
        /// </summary>
        /// <param name="this">
        ///     String in the IxroRa Base2 with exponent format to convert.
        /// </param>
        /// <returns>
        ///     The double value.
        /// </returns>
        public static double ToDoubleFromIxroRaDoubleBase2Format(this string @this)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            @this = @this.Trim();

            // Example: "1.5*2^(3)" gives the base "1.5" and the exponent text "3)", which trims to
            // "3", so the result is 1.5 × 8 = 12.
            var baseSeparatorIndex = @this.IndexOf("*2^(", StringComparison.Ordinal);

            if (baseSeparatorIndex < 0)
            {
                throw new ArgumentException(nameof(@this));
            }

            var baseString = @this.Substring(0, baseSeparatorIndex);
            var exponentString = @this.Substring(baseSeparatorIndex + 4).Trim('(', ')');

            double baseValue;
            int exponentValue;
            // NumberStyles.Any with the invariant culture accepts signs, decimal points and
            // exponents, whatever the current culture is.
            if (!double.TryParse(baseString, NumberStyles.Any, CultureInfo.InvariantCulture, out baseValue) || !int.TryParse(exponentString, NumberStyles.Any, CultureInfo.InvariantCulture, out exponentValue))
            {
                throw new ArgumentException(nameof(@this));
            }

            return baseValue * Math.Pow(2, exponentValue);
        }

        public static string QuoteExpression(string expression, bool disableDollarPrecalculation)
        {
            var quoted = ToIxroRaString(expression);
            // Splits "$(" across two joined literals, so "$(x)" becomes '$'&'(x)' and no longer
            // contains "$(" as written.
            var disabled = disableDollarPrecalculation ? quoted.Replace("$(", "$'&'(") : quoted;

            return disabled;
        }

        public static string QuoteFieldAndVariableName(string fieldName)
        {
            // Closing brackets are doubled, so a]b becomes [a]]b].
            return $"[{fieldName.Replace("]", "]]")}]";
        }

        public static string NormalizeExpression(string expression)
        {
            return GarvovexHelper<IxroRaCommonHelper>.Default.NormalizeExpression(expression);
        }


        public static bool IsExpression(string text)
        {
            return text.StartsWith("=");
        }


        public static string Replace(string s, string fromstring, string tostring)
        {
            // The arguments go in exactly as given, so callers must pass already-quoted literals.
            return $"Replace({s},{fromstring},{tostring})";
        }

        [Obsolete]
        public static string GetSpecialJsonEscapeExpression(string expression)
        {
            // Pairs each JSON-special character with the expression text that produces it and the
            // JSON escape that replaces it.
            var knownEscapes = new[]
                                          {
                                              new {@char = '\\', from = ToIxroRaString("\\"), to = "\\\\"},
                                              new {@char = '\"', from = ToIxroRaString("\""), to = "\\\""},
                                              new {@char = '/', from = ToIxroRaString("/"), to = "\\/"},
                                              new {@char = '\b', @from = $"chr({8})", to = "\\b"},
                                              new {@char = '\f', @from = $"chr({12})", to = "\\f"},
                                              new {@char = '\n', @from = $"chr({10})", to = "\\n"},
                                              new {@char = '\r', @from = $"chr({13})", to = "\\r"},
                                              new {@char = '\t', @from = $"chr({9})", to = "\\t"}
                                          };

            var notEscapes = from c in Enumerable.Range(0, 65536)
                                           where char.IsControl((char)c)
                                           select c into i
                                           where !knownEscapes.Select(cc => cc.@char).Contains((char)i)
                                           select new { @char = (char)i, @from = $"chr({i})", to = $"\\u{i:x4}" };

            var replacements = knownEscapes.Concat(notEscapes).ToArray();
            
            // Nests one Replace call per entry. The backslash entry ends up innermost and runs
            // first, so backslashes added by later escapes are not doubled.
            return replacements.Aggregate(expression, (expr, cc) => Replace(expr, cc.from, ToIxroRaString(cc.to)));
    }

        public static string GetJsonStringFromSpecialJsonEscapedExpressionResult(string expressionResult)
        {
            // "\~n" is handled before "\~". Otherwise it would become "~n".
            return expressionResult.Replace("\\~n", "\\n").Replace("\\~", "~");
        }

        public static string DenormalizeExpression(string expression)
        {
            // Strips every leading '=', not just one.
            return expression.TrimStart('=');
        }

        public static string DollarEval(string expression, bool asString, bool disableSubDollarPrecalculation)
        {
            if (asString)
            {
                var ast = ToIxroRaString(expression);
                // These two steps make the quoted text begin and end with a quote, so the
                // Substring below drops only those quote characters and never part of a chr call.
                ast = ast.StartsWith("'") ? ast : "''&" + ast;
                ast = ast.EndsWith("'") ? ast : ast + "&''";
                // The outer quotes are swapped for chr(39) calls. For example, 'x' becomes
                // chr(39)&x&chr(39).
                ast = "chr(39)&" + ast.Substring(1, ast.Length - 2) + "&chr(39)";
                ast = NormalizeExpression(ast);

                return $"'$({ast})'";
            }

            // Only the string form is built, and any other request gives null.
            return null;
        }


        public static bool HasDollarEvaluation(string expression)
        {
            return expression.Contains("$(");
        }

        public static string Concat(params string[] texts)
        {
            // Example: "a", "b", "c" becomes a&b&c. Aggregate without a seed throws
            // InvalidOperationException on an empty array.
            return texts.Aggregate((a, b) => a + "&" + b);
        }


    }
}
