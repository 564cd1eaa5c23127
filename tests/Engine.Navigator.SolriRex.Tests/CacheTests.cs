/*
 * Tests the bookmark cache and the artifact cache pool. Bookmark counts its Delete calls and can
 * be made to throw. Sequence builds a one-field, one-value FilterSequence, and two calls with
 * equal arguments act as the same cache key. The bookmark tests cover LRU eviction, permanent
 * entries and ClearAll. The artifact tests cover per-sequence views, shared thread-safe artifacts,
 * validity and id equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine.Navigator.SolriRex.Cache;
using Garvovex.Printing.Filters;
using NodaTime;
using Xunit;

namespace Engine.Navigator.SolriRex.Tests
{
    public class CacheTests
    {
        private class Bookmark : IGarvovexCacheableBookmark
        {
            public Bookmark(string id) { Id = id; }
            public string Id { get; }
            public int Deleted;
            public Exception DeleteFailure;
            /// <summary>
            /// The counter goes up before the throw, so a failing Delete is still counted.
            /// </summary>
            public void Delete() { Deleted++; if (DeleteFailure != null) throw DeleteFailure; }
        }

        /// <summary>
        /// Adds nothing to the pool. The test uses it through IGarvovexArtifactsCachePool.
        /// </summary>
        private class Pool : GarvovexArtifactsCachePool
        {
        }

        /// <summary>
        /// Only Id is settable. ObjectId and IxroRaObjectId are always null.
        /// </summary>
        private class DocumentObject : IGarvovexDocumentObject
        {
            public string Id { get; set; }
            public string ObjectId => null;
            public string IxroRaObjectId => null;
        }

        /// <summary>
        /// Builds one filter on field "F" with an empty GUID and one value. The value type defaults
        /// to Text, and a Formula type makes a value that needs evaluating.
        /// </summary>
        private static FilterSequence Sequence(string value, string bookmarkId = null, FilterFieldValueType type = FilterFieldValueType.Text)
            => new FilterSequence(new[] { new Filter(new[] { new FilterField("F", Guid.Empty, false, new[] { new FilterFieldValue(value, type) }) }) }, bookmarkId);

        [Fact]
        public void BookmarkCacheEvictsTheLeastRecentlyUsedAndDeletesIt()
        {
            // With capacity 2, a and b fill the cache. Reading a makes it the most recent, and the
            // throwing factory proves it was a hit. Adding c then evicts b, which is deleted once,
            // and the count stays at 2.
            var cache = new GarvovexBookmarkCache<Bookmark>(2);
            var a = cache.GetOrAdd(Sequence("a"), () => new Bookmark("a"));
            var b = cache.GetOrAdd(Sequence("b"), () => new Bookmark("b"));
            Assert.Same(a, cache.GetOrAdd(Sequence("a"), () => throw new InvalidOperationException()));
            cache.GetOrAdd(Sequence("c"), () => new Bookmark("c"));
            Assert.Equal(1, b.Deleted);
            Assert.False(cache.Contains(Sequence("b")));
            Assert.True(cache.TryGet(Sequence("a"), out var found) && found == a);
            Assert.Equal(2, cache.Count);
        }

        [Fact]
        public void BookmarkCacheRules()
        {
            var cache = new GarvovexBookmarkCache<Bookmark>(1);
            // Filters with values to evaluate bypass the cache.
            var evaluated = Sequence("=x", null, FilterFieldValueType.Formula);
            // A formula value is built by its factory but never stored.
            cache.GetOrAdd(evaluated, () => new Bookmark("e"));
            Assert.False(cache.Contains(evaluated));
            // Permanent bookmarks are kept outside the eviction and found by id.
            var permanent = cache.GetOrAdd(Sequence("p"), true, () => new Bookmark("p"));
            cache.GetOrAdd(Sequence("x"), () => new Bookmark("x"));
            cache.GetOrAdd(Sequence("y"), () => new Bookmark("y"));
            Assert.True(cache.ContainsPermanent(Sequence("p"), "p"));
            // Invalidating by id deletes p and removes it from the cache.
            cache.InvalidateBookmark("p");
            Assert.Equal(1, permanent.Deleted);
            Assert.False(cache.Contains(Sequence("p")));
            // ClearAll empties the cache before a failing Delete is rethrown.
            cache.TryGet(Sequence("y"), out var y);
            y.DeleteFailure = new InvalidOperationException("busy");
            // y's Delete throws "busy". ClearAll still leaves the count at 0, as the next line
            // shows.
            Assert.Equal("busy", Assert.Throws<InvalidOperationException>(() => cache.ClearAll()).Message);
            Assert.Equal(0, cache.Count);
            // A capacity of zero is refused.
            Assert.Throws<ArgumentOutOfRangeException>(() => new GarvovexBookmarkCache<Bookmark>(0));
        }

        [Fact]
        public void ArtifactViewsShareArtifactsPerFilterSequence()
        {
            IGarvovexArtifactsCachePool pool = new Pool();
            // The pool accepts a null key here.
            var cache = pool.GetOrAdd(null);
            var instant = Instant.FromUnixTimeSeconds(1);
            var view1 = cache.GetOrAdd(Sequence("a"), instant);
            var view2 = cache.GetOrAdd(Sequence("b"), instant);
            var id = new GarvovexArtifactId(new Dictionary<string, object> { ["k"] = 1 });
            var created = 0;
            // The factory runs once, so created becomes 1. The second call returns the same object
            // without calling the factory.
            var dependant = view1.GetOrAdd(id, () => ++created);
            Assert.Same(dependant, view1.GetOrAdd(id, () => ++created));
            Assert.Equal(1, dependant.ExecuteOnArtifact(v => v));
            // view2 was made for another sequence and does not see view1's ordinary artifact.
            Assert.Null(view2.Get<int>(id));
            var shared = view1.GetOrAddThreadSafe(id, true, () => "shared");
            // With true, the thread-safe artifact is shared across views. view2 gets view1's
            // "shared", and its own factory is not used.
            Assert.Same(shared, view2.GetOrAddThreadSafe(id, true, () => "other"));
            Assert.Equal("shared", shared.Value);
            // The id already has an artifact in view1 from both calls above. A further GetOrAdd
            // with the ThreadSafe option throws.
            Assert.Throws<InvalidOperationException>(() => view1.GetOrAdd(id, GarvovexArtifactOptions.ThreadSafe, () => 2));
            Assert.True(view1.IsValid(Sequence("a"), instant));
            // A view is valid only for its own sequence and instant. Instant 2 does not match
            // instant 1.
            Assert.False(view1.IsValid(Sequence("a"), Instant.FromUnixTimeSeconds(2)));
            cache.Release(ref view1);
            // Release takes the view by ref and sets the caller's variable to null.
            Assert.Null(view1);
            // Unlike the pool's GetOrAdd, a cache's GetOrAdd refuses a null sequence.
            Assert.Throws<ArgumentNullException>(() => cache.GetOrAdd(null, instant));
        }

        [Fact]
        public void ArtifactIdsCompareByObjectIdMemberAndSortedProperties()
        {
            var member = typeof(DocumentObject).GetProperty(nameof(DocumentObject.Id));
            var a = new GarvovexMemberArtifactId(new DocumentObject { Id = "1" }, member, new Dictionary<string, object> { ["x"] = 1, ["y"] = "s" });
            var b = new GarvovexMemberArtifactId(new DocumentObject { Id = "1" }, member, new Dictionary<string, object> { ["y"] = "s", ["x"] = 1 });
            // The properties are given in opposite orders, yet the ids are equal and have equal
            // hashes.
            Assert.Equal(a, b);
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.NotEqual(new GarvovexObjectArtifactId(new DocumentObject { Id = "1" }), new GarvovexObjectArtifactId(new DocumentObject { Id = "2" }));
            // An object id never equals a member id, even for the same document object Id.
            Assert.NotEqual<GarvovexArtifactId>(new GarvovexObjectArtifactId(new DocumentObject { Id = "1" }), a);
            // A List value in the properties is refused.
            Assert.Throws<ArgumentException>(() => new GarvovexArtifactId(new Dictionary<string, object> { ["x"] = new List<int>() }));
        }
    }
}
