using System;
using System.Globalization;
using System.Linq;

namespace Engine.Navigator.SelneTro.SDK
{

internal static class SelneTroHelper
{
    /// <summary>
    /// Set once at type initialization; ampersands are held aside under it so the &amp; signs added
    /// around chr(39) are not themselves turned into chr(38).
    /// </summary>
    static readonly string AmpersendGuid = Guid.NewGuid().ToString();

    public static string ToSelneTroString(this string @this)
    {
        var r = @this
            .Replace("&", AmpersendGuid)
            .Replace("'", "'&chr(39)&'")
            .Replace(AmpersendGuid, "'&chr(38)&'");

        var s = "'" + r + "'";

        int originalLength;

        // Each removal can expose another pattern, so passes repeat until the length stops
        // changing. Example: "'" becomes ''&chr(39)&'' and then chr(39); empty input stays ''.
        do
        {
            originalLength = s.Length;
            s = s.Replace("&''&", "&").Replace("'&'", "");
            s = s.StartsWith("''&") ? s.Substring(3) : s;
            s = s.EndsWith("&''") ? s.Remove(s.Length - 3, 3) : s;
        }
        while (originalLength != s.Length);

        return s;
    }

    public static string ToSelneTroSetAnalysisValueString(this string @this)
    {
        return @this.StartsWith("'")
                   ? @this.Quote('"', '"', '"', true, null, true)
                   : @this.Quote('\'', '\'', '\'', true, null, true);
    }

    public static double ToDoubleFromSelneTroDoubleBase2Format(this string @this)
    {
        if (@this == null) throw new ArgumentNullException("this");

        @this = @this.Trim();
        var index = @this.IndexOf("*2^(", StringComparison.Ordinal);

        // Throws ArgumentException when the marker is absent or either part fails to parse.
        if (index < 0) throw new ArgumentException("this");

        var mantissaText = @this.Substring(0, index);
        // Example: "1.5*2^(3)" splits into "1.5" and "3)", trimmed to 3, giving 1.5 * 8 = 12.
        var exponentText = @this.Substring(index + 4).Trim('(', ')');

        double mantissa;
        int exponent;

        if (!double.TryParse(mantissaText, NumberStyles.Any, CultureInfo.InvariantCulture, out mantissa) ||
            !int.TryParse(exponentText, NumberStyles.Any, CultureInfo.InvariantCulture, out exponent))
            throw new ArgumentException("this");

        return mantissa * Math.Pow(2, exponent);
    }

    public static string QuoteExpression(string expression, bool disableDollarPrecalculation)
    {
        var selneTroExpression = expression.ToSelneTroString();

        // Inserting '&' ends and restarts the literal between $ and (, so the quoted text never
        // holds a contiguous $(.
        var disableDollarPrecalculationGarvovexExpression = disableDollarPrecalculation
                                                            ? selneTroExpression.Replace("$(", "$'&'(")
                                                            : selneTroExpression;

        return disableDollarPrecalculationGarvovexExpression;
    }

    public static string QuoteFieldAndVariableName(string fieldName)
    {
        // Closing brackets are doubled: a]b becomes [a]]b].
        return string.Format("[{0}]", fieldName.Replace("]", "]]"));
    }

    public static string NormalizeExpression(string expression)
    {
        // "==x" and "x" both give "=x"; null stays null.
        return expression == null ? null : "=" + expression.TrimStart('=');
    }

    public static bool IsExpression(string text)
    {
        return text.StartsWith("=");
    }


    public static string Replace( string s, string fromstring, string tostring )
    {
        return string.Format( "Replace({0},{1},{2})", s, fromstring, tostring);
    }

    public static string GetSpecialJsonEscapeExpression( string expression )
    {
        var mainEscapableCharacters = new[]
        {
            new {@char = '\\', from = "\\".ToSelneTroString(), to = "\\\\"},
            new {@char = '"', from = "\"".ToSelneTroString(), to = "\\\""},
            new {@char = '/', from = "/".ToSelneTroString(), to = "\\/"},
            new {@char = '\b', from = string.Format("chr({0})", (int)'\b'), to = "\\b"},
            new {@char = '\f', from = string.Format("chr({0})", (int)'\f'), to = "\\f"},
            new {@char = '\n', from = string.Format("chr({0})", (int)'\n'), to = "\\n"},
            new {@char = '\r', from = string.Format("chr({0})", (int)'\r'), to = "\\r"},
            new {@char = '\t', from = string.Format("chr({0})", (int)'\t'), to = "\\t"}
        };

        var otherEscapableCharacters = Enumerable.Range(0, char.MaxValue + 1)
            .Where(i => char.IsControl((char)i))
            .Except(mainEscapableCharacters.Select(cc => (int)cc.@char))
            .Select(c => new {@char = (char)c, from = String.Format("chr({0})", c), to = string.Format("\\u{0:x4}", c)});

        var allEscapableCharacters = mainEscapableCharacters.Concat(otherEscapableCharacters).ToArray();

        var escapedText = allEscapableCharacters
            .Aggregate(expression,
                       (expr, cc) =>
                       SelneTroHelper.Replace(expr, cc.from, cc.to.ToSelneTroString()));

        return escapedText;
    }

    public static string GetJsonStringFromSpecialJsonEscapedExpressionResult(string expressionResult)
    {
        // "\~n" is handled before the general "\~" so it is not reduced to "~n".
        return expressionResult
            .Replace("\\~n", "\\n")
            .Replace("\\~", "~");
    }

    public static string DenormalizeExpression(string expression)
    {
        return expression.TrimStart('=');
    }

    public static string DollarEval(string expression, bool asString, bool disableSubDollarPrecalculation)
    {
        if (asString)
        {
            var garvovexExpression = expression.ToSelneTroString();
            // Forcing quotes at both ends lets the outer quote characters be cut and replaced by
            // chr(39). Example: "ab" gives '$(=chr(39)&ab&chr(39))'; asString false returns null.
            garvovexExpression = garvovexExpression.StartsWith("'") ? garvovexExpression : "''&" + garvovexExpression;
            garvovexExpression = garvovexExpression.EndsWith("'") ? garvovexExpression : garvovexExpression + "&''";
            garvovexExpression = "chr(39)&" + garvovexExpression.Substring(1, garvovexExpression.Length - 2) + "&chr(39)";
            garvovexExpression = SelneTroHelper.NormalizeExpression(garvovexExpression);
            return string.Format("'$({0})'", garvovexExpression);
        }
        return null;
    }

    public static string GetNumberAsSpecialText(string expressionOrQuotedFieldName)
    {
        // floor(log2|x|) minus 30 becomes the written exponent, scaling the mantissa's magnitude
        // into [2^30, 2^31). Example: 8 gives mantissa 2^30 and exponent -27, parsed back as 8.
        var mantissaExponent = string.Format("floor(log10(fabs({0}))/log10(2))", expressionOrQuotedFieldName);
        var mantissa = string.Format("{0} / pow(2,{1}-{2})", expressionOrQuotedFieldName, mantissaExponent, 30);
        var base2Format = string.Format("purgechar(num({0},'0,,,000,.,000000000000;-0,,,000,.,000000000000;0',',.,',',,,')&'*2^('&num({1}-{2},'#,,,##0;-#,,,##0;0',',.,',',,,')&')',',')", mantissa, mantissaExponent, 30); 

        return base2Format;
    }

    public static bool HasDollarEvaluation(string expression)
    {
        return expression.Contains("$(");
    }

    public static string Concat(params string[] texts)
    {
        // ("a","b","c") gives a&b&c; an empty array makes Aggregate throw
        // InvalidOperationException.
        return texts.Aggregate((a, b) => a + "&" + b);
    }
}

}
