using JetBrains.Annotations;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

using System;

using NodaTime;

namespace Engine.Navigator.SolriRex.Cache
{
    /// <summary>
    /// An interface for an object that provides cache-ing on bookmarks to improve performance.
    /// </summary>
    /// <typeparam name="T">The <see cref="Type"/> of Bookmark type that is cached.</typeparam>
    public interface IGarvovexBookmarkCache<T> where T : class, IGarvovexCacheableBookmark
    {
        /// <summary>
        /// Retrieves from the cache or inserts a new bookmark.
        /// </summary>
        /// <param name="filterSequence">The filter sequence to look up with.</param>
        /// <param name="createBookmarkFn">A function to create a new bookmark in the case a bookmark is not found inside the cache on the filterSequence.</param>
        /// <returns>Returns the existing or newly created bookmark that's inside the cache.</returns>
        /// <example>
        /// var documentCache = new GarvovexSelectionsCache&lt;GarvovexCacheableBookmark&gt;(256);
        /// var sequence = new FilterSequence();
        /// var newOrExistingBookmark = documentCache.GetOrAdd(sequence, () => new GarvovexCacheableBookmark());
        /// </example>
        T GetOrAdd(FilterSequence filterSequence, Func<T> createBookmarkFn);

        /// <summary>
        /// Retrieves from the cache or inserts a new bookmark.
        /// </summary>
        /// <param name="filterSequence">The filter sequence to look up with.</param>
        /// <param name="permanent">Should this bookmark be permenantly in the cache (won't be removed's if true).</param>
        /// <param name="createBookmarkFn">A function to create a new bookmark in the case a bookmark is not found inside the cache on the filterSequence.</param>
        /// <example>
        /// var documentCache = new GarvovexSelectionsCache&lt;GarvovexCacheableBookmark&gt;(256);
        /// var sequence = new FilterSequence();
        /// var newOrExistingBookmark = documentCache.GetOrAdd(sequence, true, () => new GarvovexCacheableBookmark());
        /// </example>
        T GetOrAdd(FilterSequence filterSequence, bool permanent, Func<T> createBookmarkFn);

        /// <summary>
        /// Tries to get the cahced bookmark for a specified filterSequence.
        /// </summary>
        /// <param name="filterSequence">The filter sequnce to look up for.</param>
        /// <param name="bookmark">The bookmark to return, if the bookmark fails to be found. The value will be null.</param>
        /// <returns><c>true</c> if the bookmark was succesfully found. Otherwise returns <c>false</c>.</returns>
        bool TryGet(FilterSequence filterSequence, [NotNull] out T bookmark);

        /// <summary>
        /// Checks if a given filter sequence is inside the cache.
        /// </summary>
        /// <returns><c>true</c> if the cache contains a given filterSequence. Otherwise returns <c>false</c>.</returns>
        bool Contains(FilterSequence filterSequence);

        /// <summary>
        /// Checks if a permanent bookmark is inside the cache for a given filter sequence and bookmark id.
        /// </summary>
        /// <returns><c>true</c> if the cache contains a given filterSequence. Otherwise returns <c>false</c>.</returns>
        bool ContainsPermanent([NotNull] FilterSequence filterSequence, [NotNull] string bookmarkId);

        /// <summary>
        /// Returns the count of the number of cached bookmarks.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets the capacity of the cache.
        /// </summary>
        /// <remarks>
        /// If the capacity is lowered the cache will reject new adds in accordace to the
        /// <see cref="IGarvovexBookmarkCache{T}.MinimumCapacity"/>.
        /// </remarks>
        /// <value>The cache capacity <see cref="MinimumCapacity"/>.</value>
        int Capacity { get; set; }

        /// <summary>
        /// Gets the minimum capacity for this cache.
        /// </summary>
        int MinimumCapacity { get; }

        /// <summary>
        /// Removes a specific filter sequence from the cache.
        /// </summary>
        /// <param name="filterSequence">The filter sequence to remove.</param>
        void Remove(FilterSequence filterSequence);

        /// <summary>
        /// When <see cref="IGarvovexBookmarkCache{T}.InvalidateBookmark"/> is called all permanent bookmarks that match the `<paramref name="bookmarkId"/>' parameter
        /// are queued to be removed. They are removed in the back-end as the next GetOrAdd or TryGet is called. Any existing
        /// operations against this bookmark will have been completed by the time the next GetOrAdd or TryGet call is completed.
        /// </summary>
        void InvalidateBookmark([NotNull] string bookmarkId);

        /// <summary>
        /// Removes all cached bookmarks.
        /// </summary>
        void ClearAll();
    }

    /// <summary>
    /// Bookmarks must be deletable so the cache can remove them when they are evicted, removed or
    /// invalidated.
    /// </summary>
    public interface IGarvovexCacheableBookmark
    {
        /// <summary>
        /// Id used by ContainsPermanent and InvalidateBookmark to match permanent bookmarks.
        /// </summary>
        string Id { get; }

        void Delete();
    }
}
