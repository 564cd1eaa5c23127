/*
 * Tests caching properties built from read and write delegates. The first read calls the source
 * and later reads come from the cache; writes go through to the source and also update the cache;
 * ResetCache forces a fresh read. Variants convert between a stored form and a shown form, write
 * through a freshly made context, report failing reads, and index values by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Garvovex.System.Tests
{
    public class PropertyTests
    {
        [Fact]
        public void CachingPropertyReadsTheSourceOnceAndWritesThrough()
        {
            var source = 5;
            var reads = 0;
            var writes = new List<int>();
            IReadWriteProperty<int> property = CachingProperty.New(() => { reads++; return source; }, v => { writes.Add(v); source = v; });

            // Nothing is read from the source until Value is first accessed.
            Assert.False(property.IsCached);
            Assert.Equal(5, property.Value);
            Assert.Equal(5, property.Value);
            Assert.Equal(1, reads);

            property.Value = 5;            // equal to the cached value: no write
            property.Value = 8;
            Assert.Equal(new[] { 8 }, writes);
            // Writing 8 also stores it in the cache, so this read makes no new source call and
            // reads stays at 1.
            Assert.Equal(8, property.Value);
            Assert.Equal(1, reads);

            source = 9;
            // After ResetCache the next read goes back to the source and picks up 9.
            property.ResetCache();
            Assert.Equal(9, property.Value);
            // RestoreInitialValue writes back 5, the value from the very first read, even though
            // the cache now holds 9.
            property.RestoreInitialValue();
            Assert.Equal(new[] { 8, 5 }, writes);
        }

        [Fact]
        public void ConvertPropertyCachesTheStoredFormAndMapsBothWays()
        {
            var stored = "1,2";
            // The four delegates read the stored string, parse it into numbers, format numbers
            // back into a string, and write that string; for example "1,2" reads as [1, 2].
            IReadWriteProperty<string, int[]> property = CachingProperty.New<string, int[]>(
                () => stored, s => s.Split(',').Select(int.Parse).ToArray(), a => string.Join(",", a), s => stored = s);

            Assert.Equal(new[] { 1, 2 }, property.Value);
            property.Value = new[] { 3, 4, 5 };
            Assert.Equal("3,4,5", stored);
            // Both forms are cached: the stored string through this interface, and the converted
            // array through the read-only view.
            Assert.Equal("3,4,5", property.PropertyCache.GetCache());
            Assert.Equal(new[] { 3, 4, 5 }, ((IReadProperty<int[]>)property).PropertyCache.Cache);
        }

        [Fact]
        public void ContextPropertyWritesInAFreshContextAndSavesIt()
        {
            var values = new Dictionary<string, int> { ["a"] = 1 };
            var saved = new List<Dictionary<string, int>>();
            // Each read or write works on a copy of values made by the context factory; a write
            // sets the key in a fresh copy and then hands that copy to the save delegate, which
            // here replaces values.
            var property = CachingProperty.New<Dictionary<string, int>, int>(
                () => new Dictionary<string, int>(values), context => context["a"], (context, v) => context["a"] = v, context => { saved.Add(context); values = context; });

            Assert.Equal(1, property.Value);
            property.Value = 2;
            // One write saves exactly one context.
            Assert.Single(saved);
            Assert.Equal(2, values["a"]);
            property.ResetCache();
            // The reread after ResetCache sees 2 because the saved copy replaced values.
            Assert.Equal(2, property.Value);
        }

        [Fact]
        public void AFailingReadLeavesNothingCachedAndIsRetried()
        {
            var fail = true;
            var property = CachingProperty.New(() => fail ? throw new InvalidOperationException("down") : 7);
            // The getter's exception reaches the caller wrapped in an AggregateException.
            var error = Assert.Throws<AggregateException>(() => property.Value);
            Assert.IsType<InvalidOperationException>(error.InnerException);
            // The failed read caches nothing, so the next read calls the getter again.
            Assert.False(property.IsCached);
            fail = false;
            Assert.Equal(7, property.Value);
            // A null getter is rejected as soon as the property is created.
            Assert.Throws<ArgumentNullException>(() => CachingProperty.New<int>(null));
        }

        [Fact]
        public void IndexerPropertiesHandOnToTheirDelegates()
        {
            var store = new Dictionary<string, int>();
            var indexer = new IndexerProperty<string, int>(k => store[k], (k, v) => store[k] = v);
            indexer["x"] = 4;
            Assert.Equal(4, indexer["x"]);
            // This type has one read-only indexer per key type, so an int key and a string key
            // each go to their own delegate.
            var twoKeys = new IndexerReadOnlyProperty<int, string, string>(i => "i" + i, s => "s" + s);
            Assert.Equal("i1", twoKeys[1]);
            Assert.Equal("sa", twoKeys["a"]);
            Assert.Throws<ArgumentNullException>(() => new IndexerProperty<int, int>(null, (k, v) => { }));
        }
    }
}
