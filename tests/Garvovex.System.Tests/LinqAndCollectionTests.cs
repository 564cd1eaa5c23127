/*
 * Checks sequence helpers, a keyed collection and a fluent value switch against fixed inputs,
 * using a small Node tree as sample data for the tree walks. Each fact asserts exact outputs,
 * including the order of items and which exceptions are thrown for bad arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Collections;
using Xunit;

namespace Garvovex.System.Tests
{
    public class LinqAndCollectionTests
    {
        private class Node
        {
            public string Name;
            public Node[] Children = new Node[0];
        }

        [Fact]
        public void LinqExtensionsWalkTreesChunkAndFold()
        {
            var tree = new Node { Name = "r", Children = new[] { new Node { Name = "a", Children = new[] { new Node { Name = "a1" } } }, new Node { Name = "b" } } };
            Assert.Equal(new[] { "r", "a", "a1", "b" }, tree.Y(n => n.Children).Select(n => n.Name));
            // LazyY goes level by level.
            Assert.Equal(new[] { "r", "a", "b", "a1" }, tree.LazyY(n => n.Children).Select(n => n.Name));

            // Seven items in chunks of three leave a last chunk holding only 7.
            Assert.Equal(new[] { new[] { 1, 2, 3 }, new[] { 4, 5, 6 }, new[] { 7 } }, Enumerable.Range(1, 7).Chunkenize(3));
            // ToList forces enumeration, so the zero chunk size is rejected whether the check runs
            // eagerly or only once the sequence is read.
            Assert.Throws<ArgumentOutOfRangeException>(() => new[] { 1 }.Chunkenize(0).ToList());

            // Short pieces are joined until the joined piece is long enough.
            Assert.Equal(new[] { "abc", "de", "fgh" }, new[] { "abc", "d", "e", "fgh" }.AggregateSelect((x, y) => x + y, s => s.Length >= 2));
            Assert.Equal(new[] { "x", "y" }, new[] { "x", null, "y" }.NotNull());
            // The fallback is a factory, and it is called here because the source is empty.
            Assert.Equal(new[] { 42 }, new int[0].DefaultIfEmpty(() => 42));
            // The duplicate 2 collapses, leaving a set of two elements.
            Assert.Equal(new HashSet<int> { 1, 2 }, new[] { 1, 2, 2 }.ToHashSet());
        }

        [Fact]
        public void KeyedCollectionExIsReadByKeyThroughItsReadOnlyView()
        {
            // Keys come from each node's Name and compare ignoring case, so "TWO" and "one" below
            // find "Two" and "One".
            var collection = new KeyedCollectionEx<string, Node>(n => n.Name, StringComparer.OrdinalIgnoreCase) { new Node { Name = "One" }, new Node { Name = "Two" } };
            IReadOnlyKeyedCollectionEx<string, Node> view = collection;
            Assert.Same(collection[1], view["TWO"]);
            Assert.True(view.Contains("one"));
            Assert.Equal(1, view.IndexOf(collection[1]));
            // The read-only view is covariant in its item type, so it can also be seen as a
            // collection of objects.
            IReadOnlyKeyedCollection<string, object> covariant = view;
            Assert.Equal(2, covariant.Count);
            // A key that differs only in case counts as a duplicate under the case-insensitive
            // comparer.
            Assert.Throws<ArgumentException>(() => collection.Add(new Node { Name = "two" }));
            Assert.Throws<ArgumentNullException>(() => new KeyedCollectionEx<string, Node>(null));
        }

        [Fact]
        public void SwitchRunsTheMatchingCaseTheDefaultOrAGotoTarget()
        {
            // Case(2) has no action of its own and falls through to the action of Case(3); Default
            // supplies the result when no case value matches.
            string Name(int value) => value.Switch()
                .Case(1, () => "one")
                .Case(2).Case(3, () => "two or three")
                .Default(() => "other")
                .End();
            Assert.Equal("one", Name(1));
            Assert.Equal("two or three", Name(3));
            Assert.Equal("other", Name(9));

            var log = new List<string>();
            // An action-less Default may come first; value 5 runs its case, then Goto(6) moves on
            // to case 6, so both entries are logged.
            5.Switch().Default().Case(5, () => log.Add("five")).Goto(6).Case(6, () => log.Add("six")).End();
            Assert.Equal(new[] { "five", "six" }, log);

            // A repeated case value is rejected while the chain is being built, before End is ever
            // called.
            Assert.Throws<InvalidOperationException>(() => 1.Switch().Case(1, () => "a").Case(1, () => "b"));
            // With no matching case and no default, End returns null.
            Assert.Null(7.Switch().Case(1, () => "a").End());
        }
    }
}
