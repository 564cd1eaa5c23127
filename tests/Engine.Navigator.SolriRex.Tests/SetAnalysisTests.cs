/*
 * Tests the set analysis writer. Indexing SetAnalysis with modifier lambdas builds {$<...>} text
 * for value lists, searches, additive modifiers, P and E functions and field clears. The +, - and
 * * operators combine sets, with parentheses added for nesting. The query methods report
 * selections, modifiers and clears per field.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Engine.Navigator.SolriRex.Tests
{
    using SetAnalysisOf = Engine.Navigator.SolriRex.SetAnalysis.GarvovexSetAnalysis<TestExpressions, TestSetAnalysis, TestDocument, TestField, TestVariable, TestHelper>;

    public class SetAnalysisTests
    {
        private readonly TestDocument _doc = new TestDocument();

        [Fact]
        public void WritesValueListsSearchesAndAdvancedSearches()
        {
            // The apostrophe in b'c is doubled, and the number is written as $(=2). The search
            // goes in double quotes, and the predicate on S is written as "=[S]>(5)".
            Assert.Equal("{$<[F]={'a','b''c',$(=2)},[G]={\"*x*\"},[H]={\"=[S]>(5)\"}>}",
                _doc.SetAnalysis[h => h["F"] = h.V("a", "b'c", 2), h => h["G"] = h.AdvancedSearch("*x*"), h => h["H"] = h[c => c.Fields["S"] > 5]].ToString());
            // With no modifiers, the result is the current selection, {$}.
            Assert.Equal("{$}", _doc.SetAnalysis.ToString());
        }

        [Fact]
        public void CombinesModifiersSetsAndFunctions()
        {
            // Adding to the field itself is written as +=.
            Assert.Equal("{$<[F]+={'a'}>}", _doc.SetAnalysis[h => h["F"] = h["F"] + h.V("a")].ToString());
            Assert.Equal("{$<[F]=P({$} [G])*E({1})>}", _doc.SetAnalysis[h => h["F"] = h.P(sa => sa.Dollar, "G") * h.E(sa => sa.One)].ToString());
            // Clear writes an empty modifier, [G]=. The union inside is bracketed because it is
            // multiplied.
            Assert.Equal("{1<[G]=>*($+$<[F]={'x'}>)}",
                (_doc.SetAnalysis.One[h => h.Clear("G")] * ((SetAnalysisOf.SetAnalysis)_doc.SetAnalysis + _doc.SetAnalysis[h => h["F"] = h.V("x")])).ToString());
            SetAnalysisOf.SetAnalysis all = _doc.SetAnalysis;
            // The nested difference is bracketed because subtraction is not associative.
            Assert.Equal("{1-($-1)}", (_doc.SetAnalysis.One - (all - _doc.SetAnalysis.One)).ToString());
        }

        [Fact]
        public void TracksSelectionsAndClearsWithoutChangingTheIndexedIdentifier()
        {
            var f = _doc.GetField("F");
            var g = _doc.GetField("G");
            var start = _doc.SetAnalysis[h => h["F"] = h.V("a")];
            // Indexing returns a new set, and start keeps its selection on F with no clear on G.
            var next = start[h => h.Clear("G")];
            Assert.True(start.HasSelectionsFor(f));
            Assert.False(start.HasModifierFor(g));
            Assert.True(next.HasClearFor(g));
            Assert.False(next.HasSelectionsFor(g));
            SetAnalysisOf.SetAnalysis combined = start * next;
            // Intersecting keeps next's clear of G.
            Assert.True(combined.HasClearFor(g));
            // An unknown field name throws as soon as the modifier runs.
            Assert.Throws<KeyNotFoundException>(() => _doc.SetAnalysis[h => h["Missing"] = h.V("a")]);
            Assert.Throws<ArgumentNullException>(() => start.HasSelectionsFor(null));
        }
    }
}
