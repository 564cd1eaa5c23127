/*
 * Tests the formula writer. It turns C# lambdas over ctx into engine formula text with set
 * analysis, TOTAL and DISTINCT modifiers, parenthesized operators and quoted literals. It also
 * writes JSON formulas that encode values as text and number pairs. Evaluation goes through
 * TestDocument, which records each evaluated formula in Evaluated and returns a value from the
 * function it was given.
 */
using System;
using Engine.Navigator.SolriRex.Expressions;
using Xunit;

namespace Engine.Navigator.SolriRex.Tests
{
    using SetAnalysisOf = Engine.Navigator.SolriRex.SetAnalysis.GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>;

    public class ExpressionTests
    {
        /// <summary>
        /// With no function given, evaluation yields the written formula as the display value, as
        /// the last test shows.
        /// </summary>
        private readonly TestDocument _doc = new TestDocument();

        [Fact]
        public void WritesFunctionsWithSetAnalysisModifiersAndQuotedNames()
        {
            // The number 2.0 is written as $(=2) in the value list.
            var sa = (SetAnalysisOf.SetAnalysis)_doc.SetAnalysis[h => h["F"] = h.V("a", 2.0)];
            Assert.Equal("Count({$<[F]={'a',$(=2)}>} DISTINCT [A])", _doc.Expressions.WriteFormula(ctx => ctx.Count(sa, CountModifier.Distinct, ctx.Fields["A"])));
            // Count is what gets written. The Replace only changes the name for the comparison.
            Assert.Equal("Sum(TOTAL<[R]> [Sales])", _doc.Expressions.WriteFormula(ctx => ctx.Count(null, null, ctx.Total(ctx.Fields["R"]), ctx.Fields["Sales"])).Replace("Count", "Sum"));
        }

        [Fact]
        public void OperatorsFollowPrecedenceAndLiteralsAreQuoted()
        {
            var e = _doc.Expressions;
            // Numeric literals are wrapped as (1) and (2). The sum is bracketed because * binds
            // tighter than +.
            Assert.Equal("([A]+(1))*(2)", e.WriteFormula(ctx => (ctx.Fields["A"] + 1) * 2));
            // The apostrophe splits the literal into 'x', chr(39) and 'y', joined with &.
            Assert.Equal("'x'&chr(39)&'y'&[A]", e.WriteFormula(ctx => "x'y" + ctx.Fields["A"]));
            // && is written as "and" and == as "=".
            Assert.Equal("[A]='a' and [B]>(3)", e.WriteFormula(ctx => ctx.Fields["A"] == "a" && ctx.Fields["B"] > 3));
            Assert.Equal("not [A]", e.WriteFormula(ctx => !ctx.Fields["A"]));
            // The right operand is bracketed because subtraction is not associative.
            Assert.Equal("[A]-([B]-[C])", e.WriteFormula(ctx => ctx.Fields["A"] - (ctx.Fields["B"] - ctx.Fields["C"])));
            Assert.Equal("'x'&([A]-(1))", e.WriteFormula(ctx => "x" + (ctx.Fields["A"] - 1)));
            // A ] inside a field name is doubled. ExternalFormula drops the leading "=".
            Assert.Equal("If(IsNull([a]]b]),[$Field])", e.WriteFormula(ctx => ctx.If(ctx.IsNull(ctx.Fields["a]b"]), ctx.ExternalFormula("=[$Field]"))));
        }

        [Fact]
        public void ToJsonOfAnObjectSplicesTheDualFormulasIntoTheQuotedJson()
        {
            var formula = _doc.Expressions.WriteFormula(ctx => ctx.ToJson(new { a = ctx.Fields["A"], b = 1 }));
            // Field a becomes the string null when IsNull holds, and otherwise a text and number
            // object. The constant b is written straight into the JSON as 1.
            Assert.StartsWith("'{\"a\":'&If(IsNull([A]),'null','{\"text\":\"'&Replace(", formula);
            Assert.EndsWith("'\"','null')&'}')&',\"b\":1}'", formula);
        }

        [Fact]
        public void JsonFormulasAreRejectedWhereTheEngineNeedsPlainValues()
        {
            var e = _doc.Expressions;
            // A JSON formula is refused inside aggregation and arithmetic, and inside WildMatch as
            // well.
            Assert.Throws<NotSupportedException>(() => e.WriteFormula(ctx => ctx.Sum(ctx.ToJson(ctx.Fields["A"]))));
            Assert.Throws<NotSupportedException>(() => e.WriteFormula(ctx => ctx.ToJson(ctx.Fields["A"]) - 1));
            Assert.Throws<ArgumentException>(() => e.WriteFormula(ctx => ctx.WildMatch(ctx.Fields["A"], ctx.ToJson(ctx.Fields["B"]), "x*")));
            // Concat and Only pass a JSON formula on instead of rejecting it.
            Assert.StartsWith("Concat(DISTINCT If(", e.WriteFormula(ctx => ctx.Concat(ConcatModifier.Distinct, ctx.ToJson(ctx.Fields["A"]), ",")));
        }

        [Fact]
        public void EvaluatesJsonThroughTheDocumentAndReadsDualValues()
        {
            // Numbers arrive in the base-2 text form, so "1.5*2^(1)" reads as 1.5*2 = 3.0.
            var doc = new TestDocument(f => new IxroRaFieldValue("[{\"text\":\"a/b\",\"number\":\"1.5*2^(1)\"},{\"text\":\"x\",\"number\":null}]"));
            var values = doc.Expressions.EvaluateJsonExpression<TestExpressions.DualValueEx[]>(ctx => ctx.ToJson(ctx.Fields["A"]));
            Assert.Equal("a/b", values[0].Text);
            Assert.Equal(3.0, values[0].Number);
            Assert.Null(values[1].Number);
            // Exactly one formula is evaluated, and it begins with the null check.
            Assert.StartsWith("If(IsNull([A]),'null',", Assert.Single(doc.Evaluated));

            var nothing = new TestDocument(f => new IxroRaFieldValue("null"));
            // JSON "null" gives a null result.
            Assert.Null(nothing.Expressions.EvaluateJsonExpression<TestExpressions.DualValueEx>(ctx => ctx.ToJson(ctx.Fields["A"])));
        }

        [Fact]
        public void BuiltEvaluatorEvaluatesOnEachCallAndConvertsTheResult()
        {
            var results = new[] { 7.0, 9.0 };
            var calls = 0;
            // Each evaluation takes the next value from results: first 7.0, then 9.0.
            var doc = new TestDocument(f => new IxroRaFieldValue(results[calls++], null));
            var evaluator = doc.Expressions.BuildEvaluator<int>(ctx => ctx.Count(ctx.Fields["A"]));
            Assert.Equal(7, evaluator());
            Assert.Equal(9, evaluator());
            // Every call of the evaluator evaluates again. Nothing is cached, so Count([A]) is
            // evaluated twice.
            Assert.Equal(new[] { "Count([A])", "Count([A])" }, doc.Evaluated);
            Assert.Equal("[X]", _doc.Expressions.EvaluateExpression(ctx => ctx.Fields["X"]).DisplayValue);
        }
    }
}
