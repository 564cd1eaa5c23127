/*
 * Pins the value behaviour of filter sequences: how two sequences combine, when a sequence is
 * void, how equal sequences work as dictionary keys, and how typed filter values parse. Select
 * builds a one-field Filter selecting the given text values on one shared connection id.
 * AddFilters, AddValues and Concat are used through their return values, and the first test checks
 * that Concat leaves its sources untouched.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing.Filters;
using Xunit;

namespace Garvovex.Printing.Tests
{
    public class FilterSequenceTests
    {
        private static readonly Guid Connection = Guid.NewGuid();

        /// <summary>
        /// With no values the field selects nothing, which is what the void test uses to make a
        /// sequence void.
        /// </summary>
        private static Filter Select(string field, params string[] values)
        {
            var filterField = new FilterField(field, Connection, true);
            foreach (var value in values)
                filterField = filterField.AddValues(new FilterFieldValue(value, FilterFieldValueType.Text));
            return new Filter().AddFields(filterField);
        }

        [Fact]
        public void Sequences_combine_in_order_and_leave_their_sources_unchanged()
        {
            var first = new FilterSequence("bm1").AddFilters(Select("Country", "IT"));
            var second = new FilterSequence().AddFilters(Select("Year", "2020"), Select("Month", "Jan"));

            // The result keeps first's bookmark "bm1" and lists first's filters before second's.
            var combined = first.Concat(second);

            Assert.Equal("bm1", combined.InitialBookmarkId);
            Assert.Equal(new[] { "Country", "Year", "Month" }, new[] { combined.Filters[0].Fields[0].Name, combined.Filters[1].Fields[0].Name, combined.Filters[2].Fields[0].Name });
            Assert.Single(first.Filters);
            Assert.Equal(2, second.Filters.Count);
            // Concatenating null answers the very same instance rather than a copy.
            Assert.Same(first, first.Concat(null));
        }

        [Fact]
        public void A_following_bookmark_replaces_the_selections_before_it()
        {
            var earlier = new FilterSequence().AddFilters(Select("Country", "IT"));
            var bookmarked = new FilterSequence("bm2").AddFilters(Select("Year", "2021"));

            // Because the later sequence carries its own bookmark, the earlier selections are
            // dropped and the later sequence itself is returned.
            Assert.Same(bookmarked, earlier.Concat(bookmarked));
        }

        [Fact]
        public void Void_when_a_filter_selects_nothing()
        {
            Assert.False(new FilterSequence().IsVoid);
            // A filter with no fields does not make a sequence void; only a field with no selected
            // values does, as the third case shows.
            Assert.False(new FilterSequence((string)null).AddFilters(new Filter()).IsVoid);
            Assert.True(new FilterSequence("bm").AddFilters(Select("Year", "2020"), Select("Country")).IsVoid);
        }

        [Fact]
        public void Equal_sequences_find_the_same_cache_entry()
        {
            // Equality covers the bookmark and the order of values: IT,FR finds the entry, FR,IT
            // does not, and the same filter without a bookmark does not either.
            var cache = new Dictionary<FilterSequence, string> { [new FilterSequence("bm").AddFilters(Select("Country", "IT", "FR"))] = "cached" };

            Assert.Equal("cached", cache[new FilterSequence(new[] { Select("Country", "IT", "FR") }, "bm")]);
            Assert.False(cache.ContainsKey(new FilterSequence("bm").AddFilters(Select("Country", "FR", "IT"))));
            Assert.False(cache.ContainsKey(new FilterSequence().AddFilters(Select("Country", "IT", "FR"))));
        }

        [Fact]
        public void Values_keep_their_kind()
        {
            // A Numeric value is parsed to the double 2.5 and reports its type as Number; a
            // Formula value counts as an evaluate value, and one such value makes its field
            // HasEvaluateValues.
            var number = new FilterFieldValue("2.5", FilterFieldValueType.Numeric);
            var formula = new FilterFieldValue("Sum(Sales)>10", FilterFieldValueType.Formula);
            var field = new FilterField("Sales", Connection).AddValues(number, formula);

            Assert.Equal(2.5, number.Value);
            Assert.Equal(FilterFieldValueType.Number, number.Type);
            // The copy constructor and the double constructor must produce equal values.
            Assert.Equal(new FilterFieldValue(2.5), new FilterFieldValue(number));
            Assert.True(formula.IsEvaluateType);
            Assert.True(field.HasEvaluateValues);
            Assert.False(new FilterField("Sales", Connection).AddValues(number).HasEvaluateValues);
            Assert.Throws<FormatException>(() => new FilterFieldValue("abc", FilterFieldValueType.Number));
        }
    }
}
