using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garvovex.Collections;
using Garvovex.Printing.Filters;

namespace Engine.Navigator.SolriRex.Cache
{
    public class GarvovexBookmarkCache<T> : IGarvovexBookmarkCache<T> where T : class, IGarvovexCacheableBookmark
    {
        /// <summary>
        /// One shared monotonic clock for every instance. Its ticks are only compared with each
        /// other, never with wall-clock time.
        /// </summary>
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

        /// <summary>
        /// A map of every FilterSequence and its associated CacheableBookmark with timestamp.
        /// FilterSequence is mutable. Any change to underlying implementation must preserve
        /// hash equality for a given instance.
        /// </summary>
        private readonly Dictionary<FilterSequence, CacheableBookmarkWithTimestamp> _filterSeqBookmarkMap;

        /// <summary>
        /// Bookmarks on this map will never be removed, at least not until the cache is cleared.
        /// It should be used with extreme caution, as it will cause the cache to grow indefinitely.
        /// </summary>
        private readonly Dictionary<FilterSequence, List<T>> _filterSeqPermanentBookmarkMap;

        /// <summary>
        /// The smallest allowed size of the map.
        /// </summary>
        private readonly int _minimumCapacity;

        /// <summary>
        /// The current capacity. Will be at least the minimum allowed size.
        /// </summary>
        private int _capacity;

        /// <summary>
        /// Constructs a new bookmark cache object with the given capacity.
        /// </summary>
        /// <param name="minimumCapacity">Minimum size of the cache. Must be greater than zero.</param>
        /// <param name="capacity">Maximum number of cacheable entries. If not requested, defaults to the given minimum</param>
        public GarvovexBookmarkCache(int minimumCapacity, int capacity = 0)
        {
            if (minimumCapacity <= 0) throw new ArgumentOutOfRangeException(nameof(minimumCapacity), @"Cache minimumCapacity must be greater than zero.");
            _minimumCapacity = minimumCapacity;
            // The capacity defaults to 0, which resolves to the minimum through Max.
            _capacity = Math.Max(minimumCapacity, capacity);

            // Preallocated to the minimum capacity.
            _filterSeqBookmarkMap = new Dictionary<FilterSequence, CacheableBookmarkWithTimestamp>(minimumCapacity);
            _filterSeqPermanentBookmarkMap = new Dictionary<FilterSequence, List<T>>();
        }

        /// <summary>
        /// The maximum number of bookmarks. This will never be smaller than
        /// the minimum size requested in the constructor.
        /// </summary>
        public int Capacity
        {
            get { return _capacity; }
            // Values below the minimum are raised to it, so setting 0 yields the minimum.
            set { _capacity = Math.Max(_minimumCapacity, value); }
        }

        /// <inheritdoc/>
        public int MinimumCapacity
        {
            get { return _minimumCapacity; }
        }

        /// <inheritdoc/>
        public int Count
        {
            // Counts permanent keys, not permanent bookmarks, so a key holding three permanent
            // bookmarks adds one.
            get { return _filterSeqBookmarkMap.Count + _filterSeqPermanentBookmarkMap.Count; }
        }

        /// <inheritdoc/>
        public T GetOrAdd(FilterSequence filterSequence, Func<T> createBookmarkFn)
        {
            return GetOrAdd(filterSequence, false, createBookmarkFn);
        }

        /// <inheritdoc/>
        public T GetOrAdd(FilterSequence filterSequence, bool permanent, Func<T> createBookmarkFn)
        {
            if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));
            if (createBookmarkFn == null) throw new ArgumentNullException(nameof(createBookmarkFn));

            // Filters with evaluations bypass the cache entirely: the caller gets a fresh bookmark
            // that is neither stored nor tracked here, so deleting it is up to the caller.
            if (filterSequence.Filters.Any(f => f.HasEvaluates))
            {
                return createBookmarkFn();
            }

            T bookmark;
            bool isPermament;
            if (InternalTryGet(filterSequence, out isPermament, out bookmark))
            {
                if (!permanent) return bookmark;
                // A permanent bookmark is requested, so the bookmark is re-created
                bookmark = createBookmarkFn();
                // The cached copy is deleted, not just dropped, because the freshly created
                // bookmark replaces it. An existing permanent entry stays put and the new bookmark
                // is appended to its list.
                if (!isPermament) InternalTryRemoveFromKey(filterSequence); // The bookmark was not in the permanent bookmark map, but we want it to be permanent, so it needs to be moved.
            }
            else bookmark = createBookmarkFn();

            if (permanent)
            { // Ignore "least-recently-used" cache eviction algorithm, which is not necessary, as the bookmark is permanent
                List<T> permanentBookmarkList;
                // One filter sequence can hold several permanent bookmarks. Each permanent request
                // for the same key appends another, so the list only grows until invalidated or
                // cleared.
                if (!_filterSeqPermanentBookmarkMap.TryGetValue(filterSequence, out permanentBookmarkList)) _filterSeqPermanentBookmarkMap.Add(filterSequence, permanentBookmarkList = new List<T>());
                permanentBookmarkList.Add(bookmark);
                return bookmark;
            }

            // Eviction runs before the add, so after the add the evictable map holds at most this
            // many entries. Permanent entries never take part in eviction.
            if (_filterSeqBookmarkMap.Count >= _capacity)
            { // Evict least-recently-used cache entry
                KeyValuePair<FilterSequence, CacheableBookmarkWithTimestamp> lruCacheEntry;
                TryFindLastRecentlyUsedCacheEntry(out lruCacheEntry);
                // The evicted bookmark is removed from the map before Delete is called, so a
                // throwing Delete still leaves the entry gone and the exception reaches the caller
                // of GetOrAdd.
                _filterSeqBookmarkMap.Remove(lruCacheEntry.Key);
                var evictedBookmark = lruCacheEntry.Value.CacheableBookmark;
                evictedBookmark.Delete();
            }

            _filterSeqBookmarkMap.Add(filterSequence, new CacheableBookmarkWithTimestamp(bookmark));
            return bookmark;
        }

        /// <inheritdoc/>
        public bool TryGet(FilterSequence filterSequence, out T bookmark)
        {
            if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));

            if (!filterSequence.Filters.Any(f => f.HasEvaluates))
            {
                bool isPermament;
                return InternalTryGet(filterSequence, out isPermament, out bookmark);
            }

            bookmark = null;
            return false;
        }

        private bool InternalTryGet(FilterSequence filterSequence, out bool isPermament, out T bookmark)
        {
            bookmark = null;
            CacheableBookmarkWithTimestamp bookmarkCacheEntry;
            // A miss in the evictable map is treated as a possible permanent hit. A key is looked
            // up in the evictable map first, so that entry wins if a key sits in both maps.
            isPermament = !_filterSeqBookmarkMap.TryGetValue(filterSequence, out bookmarkCacheEntry);
            if (isPermament)
            {
                List<T> bookmarkList;
                if (!_filterSeqPermanentBookmarkMap.TryGetValue(filterSequence, out bookmarkList) || bookmarkList == null)
                {
                    bookmark = null;
                    return false;
                }
                // Only the first permanent bookmark for the key is returned. An empty list counts
                // as a miss.
                bookmark = bookmarkList.FirstOrDefault();
                return bookmark != null;
            }

            // Only evictable hits refresh recency and the use count. Permanent hits leave no trace
            // because they are never evicted.
            bookmarkCacheEntry.LastAccess = Stopwatch.ElapsedTicks;
            bookmarkCacheEntry.NumberOfUses++;
            bookmark = bookmarkCacheEntry.CacheableBookmark;
            return true;
        }

        /// <inheritdoc/>
        public bool Contains(FilterSequence filterSequence)
        {
            if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));
            if (filterSequence.Filters.Any(f => f.HasEvaluates))
                return false;

            return _filterSeqBookmarkMap.ContainsKey(filterSequence) || _filterSeqPermanentBookmarkMap.ContainsKey(filterSequence);
        }

        /// <inheritdoc/>
        public bool ContainsPermanent(FilterSequence filterSequence, string bookmarkId)
        {
            if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));
            if (string.IsNullOrEmpty(bookmarkId)) throw new ArgumentException(@"Value cannot be null or empty.", nameof(bookmarkId));

            if (filterSequence.Filters.Any(f => f.HasEvaluates))
                return false;
            List<T> permanentBookmarkList;
            if (!_filterSeqPermanentBookmarkMap.TryGetValue(filterSequence, out permanentBookmarkList) || permanentBookmarkList == null) return false;
            // Ids are compared ordinally, so case differences count as different ids.
            return permanentBookmarkList.Any(bk => string.Equals(bk.Id, bookmarkId, StringComparison.Ordinal));
        }

        /// <inheritdoc/>
        public void Remove(FilterSequence filterSequence)
        {
            if (filterSequence == null) throw new ArgumentNullException(nameof(filterSequence));
            InternalTryRemoveFromKey(filterSequence);
        }

        /// <summary>
        /// Attempts to remove the bookmark corresponding to a given filter sequence
        /// </summary>
        /// <param name="filterSequence"></param>
        /// <returns>True, if the found bookmark could be removed, false otherwise</returns>
        private bool InternalTryRemoveFromKey(FilterSequence filterSequence)
        {
            CacheableBookmarkWithTimestamp bookmarkCacheEntry;
            if (!_filterSeqBookmarkMap.TryGetValue(filterSequence, out bookmarkCacheEntry))
                return false;

            _filterSeqBookmarkMap.Remove(filterSequence);
            var bookmark = bookmarkCacheEntry.CacheableBookmark;
            bookmark.Delete();
            return true;
        }

        /// <inheritdoc />
        public void InvalidateBookmark(string bookmarkId)
        {
            if (bookmarkId == null) throw new ArgumentNullException(nameof(bookmarkId));
            // Whitespace-only ids are rejected so that they cannot match entries by accident.
            if (string.IsNullOrWhiteSpace(bookmarkId)) throw new ArgumentException(@"BookmarkId could not be empty or white space.", nameof(bookmarkId));

            // Matches entries either by the id they were built from or by the id of the cached
            // bookmark itself. The set is materialised before any removal, so the map is not
            // modified while it is being enumerated.
            var entriesToDelete = _filterSeqBookmarkMap
                .Where(cacheEntry => cacheEntry.Key.InitialBookmarkId == bookmarkId
                || cacheEntry.Value.BookmarkId == bookmarkId
                ).Select(cacheEntry => cacheEntry.Key).ToHashSet();

            // Used in the second foreach to first remove permanently cached entries the hard way.
            // If the entire list of bookmarks under a filtersequence is invalidated, then the entire entry can be removed.
            // If only some bookmarks are invalidated, then the entire entry should be iterated upon to remove the invalidated bookmarks, and then all the invalidated bookmarks individually.
            var permanentBookmarksList = _filterSeqPermanentBookmarkMap.Select(kv => new
            {
                Key = kv.Key,
                Value = kv.Value,
                allInvalid = entriesToDelete.Contains(kv.Key)
                    || kv.Key.InitialBookmarkId == bookmarkId
            }).Select(kva => new
            {
                Key = kva.Key,
                Value = kva.Value,
                allInvalid = kva.allInvalid,
                // Get the bookmarks that should be invalidated for each FilterSequence
                bookmarks = kva.allInvalid ? kva.Value.ToHashSet(ReferenceEqualityComparer<T>.Default) : kva.Value.Where(bk => bk.Id == bookmarkId).ToHashSet(ReferenceEqualityComparer<T>.Default)
            }).ToList();
            AggregateException deleteExceptions = new AggregateException();
            foreach (var filterSequence in entriesToDelete)
            {
                try
                {
                    InternalTryRemoveFromKey(filterSequence);
                }
                catch (Exception ex)
                {
                    // Each failure wraps the previous aggregate, nesting the exceptions. Removal
                    // continues for the remaining keys instead of stopping at the first failing
                    // Delete.
                    deleteExceptions = new AggregateException(deleteExceptions, ex);
                }
            }

            foreach (var permanentInfo in permanentBookmarksList)
            {
                // Remove all records of bookmarks with the filter sequence.
                if (permanentInfo.allInvalid || permanentInfo.Value.Count == permanentInfo.bookmarks.Count)
                {
                    _filterSeqPermanentBookmarkMap.Remove(permanentInfo.Key);
                }
                else // Remove only some.
                {
                    // Contains uses the reference comparer of the set, so only the exact instances
                    // selected above are removed.
                    permanentInfo.Value.RemoveAll(cb => permanentInfo.bookmarks.Contains(cb));
                }

                // We always want to delete the bookmarks.
                foreach (var bk in permanentInfo.bookmarks)
                {
                    try
                    {
                        bk.Delete();
                    }
                    catch (Exception ex)
                    {
                        deleteExceptions = new AggregateException(deleteExceptions, ex);
                    }
                }
            }

            // Rethrowing happens only after every removal and deletion has been attempted, so the
            // maps are already consistent when the exception escapes.
            switch (deleteExceptions.Flatten().InnerExceptions.Count)
            {
                case 0: break;
                // A single failure is rethrown as the original exception instead of an aggregate.
                case 1: throw deleteExceptions.RethrowInnerException(false, true, true);
                default: throw deleteExceptions.Rethrow();
            }
        }

        /// <inheritdoc/>
        public void ClearAll()
        {
            // Collected before the maps are cleared. The union with reference equality deletes a
            // bookmark only once, even when the same instance is reachable from both maps.
            var toBeDeleted = _filterSeqBookmarkMap.Values.Select(ce => ce.CacheableBookmark).Union(_filterSeqPermanentBookmarkMap.Values.SelectMany(v => v), ReferenceEqualityComparer<T>.Default).ToList();

            // The maps are cleared before any Delete runs, so the cache is empty even if some
            // deletions throw.
            _filterSeqBookmarkMap.Clear();
            _filterSeqPermanentBookmarkMap.Clear();

            AggregateException deleteExceptions = new AggregateException();
            foreach (var bookmark in toBeDeleted)
            {
                try
                {
                    bookmark.Delete();
                }
                catch (Exception ex)
                {
                   deleteExceptions = new AggregateException(deleteExceptions, ex);
                }
            }

            switch (deleteExceptions.Flatten().InnerExceptions.Count) {
                case 0: break;
                case 1: throw deleteExceptions.RethrowInnerException(false, true, true);
                default: throw deleteExceptions.Rethrow();
            }
        }

        private bool TryFindLastRecentlyUsedCacheEntry(out KeyValuePair<FilterSequence, CacheableBookmarkWithTimestamp> lruCacheEntry)
        {
            // Starts from an arbitrary entry that the loop may replace. If the map is empty this
            // is the default pair, and false is returned.
            lruCacheEntry = _filterSeqBookmarkMap.FirstOrDefault();
            if (_filterSeqBookmarkMap.Count == 0) return false; // the entire cache is full of permanent bookmarks. Nothing to evict
            foreach (var kv in _filterSeqBookmarkMap)
            {
                // The oldest LastAccess loses. On equal ticks the entry with fewer uses loses, so
                // with entries at ticks 5, 5 and 9 and uses 3, 1 and 1, the second one is evicted.
                if (kv.Value.LastAccess < lruCacheEntry.Value.LastAccess
                || (kv.Value.LastAccess == lruCacheEntry.Value.LastAccess
                && kv.Value.NumberOfUses < lruCacheEntry.Value.NumberOfUses))
                    lruCacheEntry = kv;
            }

            return true;
        }

        private class CacheableBookmarkWithTimestamp
        {
            public long LastAccess;
            private readonly T _cacheableBookmark;
            private readonly string _bookmarkId;
            public ulong NumberOfUses;

            public T CacheableBookmark
            {
                get { return _cacheableBookmark; }
            }

            public string BookmarkId
            {
                get { return _bookmarkId; }
            }

            public CacheableBookmarkWithTimestamp(T cacheableBookmark)
            {
                LastAccess = Stopwatch.ElapsedTicks;
                // A new entry starts at one use because its creation counts as the first access.
                NumberOfUses = 1;
                _cacheableBookmark = cacheableBookmark;
                // The id is captured at creation, so invalidation matches the id the bookmark had
                // when it was cached.
                _bookmarkId = cacheableBookmark.Id;
            }
        }
    }
}
