/*
 * Tests filter materialization and field value conversion. MaterializeFilter passes each filter of
 * a sequence through a resolver and keeps their order and the initial bookmark id. It fails with
 * an exception naming the field when the resolver returns null for a filter that needs evaluating.
 * The conversion tests cover numbers, texts, formulas and dual values.
 */
using System;
using Engine.Navigator.SolriRex.Resolvers.Contents;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Xunit;

namespace Engine.Navigator.SolriRex.Tests
{
    public class FilterTests
    {
        private static Filter FilterOf(string field, FilterFieldValue value)
            => new Filter(new[] { new FilterField(field, Guid.Empty, false, new[] { value }) });

        [Fact]
        public void MaterializesEachFilterInOrderOrFailsNamingTheFieldsToEvaluate()
        {
            // Field A has a formula value, so HasEvaluates is true for it. Field B holds the plain
            // number 2.
            var sequence = new FilterSequence(new[] { FilterOf("A", new FilterFieldValue("=x", FilterFieldValueType.Formula)), FilterOf("B", new FilterFieldValue(2)) }, "bm");
            var request = new FilterMaterializationRequest(Guid.NewGuid(), "cs", sequence, Guid.NewGuid());
            // The resolver replaces the formula filter with text "x" and passes other filters
            // through unchanged.
            var response = FilterMaterializationHelpers.MaterializeFilter(request, f => f.HasEvaluates ? FilterOf("A", new FilterFieldValue("x", FilterFieldValueType.Text)) : f);
            Assert.Equal("bm", response.FilterSequenceMaterialized.InitialBookmarkId);
            // The int 2 comes back as the double 2.0. Comparing object arrays uses Equals, so an
            // int would not match.
            Assert.Equal(new[] { "x", (object)2.0 }, new[] { response.FilterSequenceMaterialized.Filters[0].Fields[0].Values[0].Value, response.FilterSequenceMaterialized.Filters[1].Fields[0].Values[0].Value });

            // The resolver returns null for the filter that needs evaluating, and the message
            // names field A.
            var failure = Assert.Throws<FailureFilterMaterializationException>(() => FilterMaterializationHelpers.MaterializeFilter(request, f => f.HasEvaluates ? null : f));
            Assert.Contains("A", failure.Message);

            var empty = new FilterMaterializationRequest(Guid.NewGuid(), "cs", new FilterSequence(), Guid.NewGuid());
            // An empty sequence gives a null materialized sequence.
            Assert.Null(FilterMaterializationHelpers.MaterializeFilter(empty, f => f).FilterSequenceMaterialized);
        }

        [Fact]
        public void FieldValuesKeepTheirDisplayTextAndConvert()
        {
            var number = new FilterFieldValue(1.5).ToIxroRaFieldValue();
            Assert.Equal(1.5, (double)number);
            // A numeric value has no text, so the string cast gives null.
            Assert.Null((string)number);
            Assert.Equal("a", (string)new FilterFieldValue("a", FilterFieldValueType.Text).ToIxroRaFieldValue());
            // A formula cannot be converted without evaluation.
            Assert.Throws<NotSupportedException>(() => new FilterFieldValue("=x", FilterFieldValueType.Formula).ToIxroRaFieldValue());
            var dual = new IxroRaFieldValue("1,5", 1.5);
            Assert.Equal("1,5", dual.DisplayValue);
            // The dual keeps "1,5" for display, and its filter value is the number 1.5.
            Assert.Equal(1.5, dual.ToFilterFieldValue().Value);
            // A text-only value casts to 0.0.
            Assert.Equal(0.0, (double)new IxroRaFieldValue("t"));
        }
    }
}
