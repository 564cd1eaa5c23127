/*
 * Tests TestHelper's text routines. These cover quoting names, strings and set analysis values,
 * writing doubles exactly, reading the base-2 number form, recognising expressions, dollar
 * expansion and splitting an expression into its parts. All tests use the shared
 * TestHelper.Default.
 */
using System;
using Xunit;

namespace Engine.Navigator.SolriRex.Tests
{
    public class HelperTests
    {
        private static readonly TestHelper Helper = TestHelper.Default;

        [Fact]
        public void QuotesAndUnquotesNamesAndTexts()
        {
            // A ] in a name is doubled inside brackets. A name that starts with ] is put in double
            // quotes, with its " doubled.
            Assert.Equal("[a]]b]", Helper.QuoteFieldAndVariableName("a]b"));
            Assert.Equal("\"]x\"\"y\"", Helper.QuoteFieldAndVariableName("]x\"y"));
            Assert.Equal("a]b", Helper.UnquoteFieldAndVariableName("[a]]b]"));
            Assert.Equal("]x\"y", Helper.UnquoteFieldAndVariableName("\"]x\"\"y\""));
            // An unescaped ] inside the brackets leaves the text unchanged.
            Assert.Equal("[a]b]", Helper.UnquoteFieldAndVariableName("[a]b]"));
            // With true, a missing closing bracket is accepted.
            Assert.Equal("ab", Helper.UnquoteFieldAndVariableName("[ab", true));
            Assert.Equal("'a'&chr(39)&'b'&chr(38)&'c'", Helper.QuoteString("a'b&c"));
            // A lone apostrophe gives chr(39) alone, with no empty '' around it.
            Assert.Equal("chr(39)", Helper.QuoteString("'"));
            Assert.Equal("'b''c'", Helper.ToIxroRaSetAnalysisValueString("b'c"));
            // An apostrophe inside a value is doubled. A value that starts with one is put in
            // double quotes instead.
            Assert.Equal("\"'x\"", Helper.ToIxroRaSetAnalysisValueString("'x"));
        }

        [Fact]
        public void WritesNumbersExactlyAndReadsTheBase2Format()
        {
            Assert.Equal("0", Helper.DoubleToIxroRa(0, true));
            Assert.Equal("(-5)", Helper.DoubleToIxroRa(-5));
            Assert.Equal("$(=-log(0))", Helper.DoubleToIxroRa(double.PositiveInfinity, true));
            // The hex mantissa 0x1800000000 is 24*2^32, which is 1.5*2^36. Multiplying by 2^-36
            // gives back exactly 1.5.
            Assert.Equal("(num#('1800000000.0000','(HEX)','.',',')*pow(2,-36))", Helper.DoubleToIxroRa(1.5));
            // Surrounding spaces are ignored, and 1.5*2^3 = 12.
            Assert.Equal(12.0, Helper.ToDoubleFromIxroRaDoubleBase2Format(" 1.5*2^(3) "));
            Assert.Equal(-0.25, Helper.ToDoubleFromIxroRaDoubleBase2Format("-1*2^(-2)"));
            // Both the mantissa and the exponent part are required.
            Assert.Throws<ArgumentException>(() => Helper.ToDoubleFromIxroRaDoubleBase2Format("1.5"));
            Assert.Throws<ArgumentException>(() => Helper.ToDoubleFromIxroRaDoubleBase2Format("x*2^(3)"));
        }

        [Fact]
        public void RecognisesAndNormalisesExpressions()
        {
            Assert.True(Helper.IsExpression("=Sum(x)", true, out var supported) && supported);
            Assert.False(Helper.IsExpression("Sum(x)", true, out supported));
            // With false, a leading space before "=" still counts as an expression, but supported
            // comes back false.
            Assert.True(Helper.IsExpression(" =x", false, out supported));
            Assert.False(supported);
            Assert.Equal("Sum(x)", Helper.DenormalizeExpression("= Sum(x)", false));
            // The leading space stops the "=" from being removed.
            Assert.Equal(" =x", Helper.DenormalizeExpression(" =x", false));
            Assert.Equal("=Sum(x)", Helper.NormalizeExpression("Sum(x)"));
            Assert.True(Helper.HasUnbalancedParenthesis("f((x)"));
            // Inside the dollar expansion, the parentheses become chr(40) and chr(41).
            Assert.Equal("$(='Sum'&chr(40)&'x'&chr(41))", Helper.DollarExpansion("=Sum(x)"));
            Assert.EndsWith(",null(),'x'))\n/**/)", Helper.DollarExpansion("=x", true));
        }

        [Fact]
        public void SplitsAnExpressionIntoItsEvaluatedParts()
        {
            // The nested $(=Max(y)) is listed as a second evaluated part, after the whole cleaned
            // expression.
            var parts = Helper.ExpressionToRelevantEvaluations("Sum(x) // note\r\n+ $(=Max(y)) + 'open", false, false);
            // The line comment goes with its line break, the open quote is closed.
            Assert.Equal(new[] { "Sum(x) + $(=Max(y)) + 'open'", "=Max(y)" }, parts);
        }
    }
}
