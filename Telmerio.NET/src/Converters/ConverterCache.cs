using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Telmerio.NET.Converters
{
    /// <summary>
    /// A high-performance converter-base cache
    /// </summary>
    /// <typeparam name="K">The input type</typeparam>
    /// <typeparam name="R">The result type</typeparam>
    internal class ConverterCache<K, R>
    {
        // Minimum size of the cache 
        const int MinimumCacheSize = 32;
        // Maximum size of the cache
        const int MaximumCacheSize = 1024;
        // The maximum amount of cache hits to delete when cache increases
        const double MaximumCacheDeletePercentage = 0.2;


        /// <summary>
        /// The minimum size of the cache
        /// </summary>
        private int minCacheSize;
        /// <summary>
        /// The maximum size of the cache
        /// </summary>
        private int maxCacheSize = 0;
        /// <summary>
        /// The percentage of hits to remove when cache size increases
        /// </summary>
        private double cacheGrowDeletePercentage;
        /// <summary>
        /// The percentage of hits to remove when cache size increases, for results with only one hit
        /// </summary>
        private double cacheGrowSingleDeletePercentage;

        /// <summary>
        /// The current cache size in number of results
        /// </summary>
        private int curCacheSize;
        /// <summary>
        /// The total amount of cache hits
        /// </summary>
        private int totalHits = 0;
        /// <summary>
        /// The total amount of hits deleted when increasing cache
        /// </summary>
        private int deletedHits = 0;
        /// <summary>
        /// The total amount of one-hit results deleted when increasing cache
        /// </summary>
        private int deletedSingleHits = 0;

        /// <summary>
        /// The cache storage
        /// </summary>
        private ConcurrentDictionary<K, Result> resultCache = new ConcurrentDictionary<K, Result>();


        /// <summary>
        /// A timer used when registering cache hit time
        /// </summary>
        private Stopwatch stopwatch = Stopwatch.StartNew();



        /// <summary>
        /// Creates a new instance of ConverterCache
        /// </summary>
        /// <param name="minCacheSize">The minimum cache size</param>
        /// <param name="maxCacheSize">The maximum cache size</param>
        /// <param name="cacheGrowDeletePercentage">The percentage of hits to remove when cache size increases (higher percentage <=> slower cache growth)</param>
        public ConverterCache(int minCacheSize, int maxCacheSize, double cacheGrowDeletePercentage)
        {
            // Assigns the configured bounds; curCacheSize below starts from minCacheSize and only
            // grows from there.
            this.maxCacheSize = minCacheSize;
            this.maxCacheSize = maxCacheSize;
            this.cacheGrowDeletePercentage = cacheGrowDeletePercentage;
            // One-hit entries may make up twice the share of deletions before the cache grows,
            // e.g. 0.2 gives 0.4.
            this.cacheGrowSingleDeletePercentage = cacheGrowDeletePercentage * 2;
            this.curCacheSize = minCacheSize;
        }


        /// <summary>
        /// Creates a new instance of ConverterCache
        /// </summary>
        /// <param name="minCacheSize">The minimum cache size</param>
        /// <param name="maxCacheSize">The maximum cache size</param>
        public ConverterCache(int minCacheSize, int maxCacheSize)
            : this(minCacheSize, maxCacheSize, MaximumCacheDeletePercentage)
        { }


        /// <summary>
        /// Creates a new instance of ConverterCache
        /// </summary>
        /// <param name="maxCacheSize">The maximum cache size</param>
        public ConverterCache(int maxCacheSize)
            : this(MinimumCacheSize, maxCacheSize, MaximumCacheDeletePercentage)
        { }


        /// <summary>
        /// Creates a new instance of ConverterCache
        /// </summary>
        public ConverterCache()
            : this(MinimumCacheSize, MaximumCacheSize, MaximumCacheDeletePercentage)
        { }


        /// <summary>
        /// Mutable cache entry. Lookups update HitCount and LastHit in place, so a hit never needs
        /// to replace the dictionary entry.
        /// </summary>
        private class Result
        {

            public int HitCount;

            public long LastHit;

            public R CacheResult;

        }


        /// <summary>
        /// Tries to get a cached convert result
        /// </summary>
        /// <param name="key">The key of the result</param>
        /// <param name="result">The result if one was found</param>
        /// <returns>True, if a result was found; otherwise false</returns>
        public bool TryGetCachedResult(K key, out R result)
        {
            // Counts every lookup, hit or miss. It is the denominator of both deletion ratios that
            // decide whether the cache grows.
            ++totalHits;

            if (resultCache.TryGetValue(key, out Result cacheResult))
            {
                // HitCount is the first eviction key and LastHit breaks ties, so both are
                // refreshed on every hit.
                ++cacheResult.HitCount;
                cacheResult.LastHit = stopwatch.ElapsedTicks;
                result = cacheResult.CacheResult;
                return true;
            }

            // On a miss the caller gets default(R) and must call AddResult after converting.
            result = default(R);
            return false;
        }

        /// <summary>
        /// Add a result to the cache
        /// </summary>
        /// <param name="key">The result key</param>
        /// <param name="result">The result value</param>
        public void AddResult(K key, R result)
        {
            // A new entry starts with one hit, so it ranks with other single-hit entries when an
            // eviction is chosen.
            Result innerResult = new Result
            {
                HitCount = 1,
                LastHit = stopwatch.ElapsedTicks,
                CacheResult = result
            };

            // The indexer overwrites an existing key, which resets its hit count to 1.
            resultCache[key] = innerResult;

            // Start a new task that will remove an old result if the cache size is too large
            Task.Factory.StartNew(() =>
            {
                // (try to) lock the cache to prevent race conditions
                lock (resultCache)
                {
                    // Check if the cache is too large
                    if (resultCache.Count >= curCacheSize)
                    {
                        // Set only when curCacheSize is below maxCacheSize; at the limit the ||
                        // short-circuits and the value stays false. With 100 total lookups, 41
                        // single-hit deletions exceed 0.4 and the cache grows.
                        bool singleHitsExceeded = false;
                        // Check if the cache cannot grow, or if too few hits were deleted to increase the cache size
                        if (curCacheSize >= maxCacheSize || (!(singleHitsExceeded = (float)deletedSingleHits / totalHits > cacheGrowSingleDeletePercentage) && !((float)deletedHits / totalHits > cacheGrowDeletePercentage)))
                        {
                            // Find the least used result, with the results that were added longest ago first
                            var results = resultCache.AsParallel().OrderBy(cr => cr.Value.HitCount).ThenBy(cr => cr.Value.LastHit).Where(kp => kp.Value != innerResult);

                            // The entry just added is excluded, so a fresh entry is never evicted
                            // by its own insertion.
                            if (results.Any())
                            {
                                // Remove the result
                                var leastUsedPair = results.First();

                                // Splits deletions by whether the victim was used more than once;
                                // the two counters feed separate growth thresholds.
                                if (leastUsedPair.Value.HitCount > 1)
                                {
                                    ++deletedHits;
                                }
                                else
                                {
                                    // Evicting entries that were never hit again counts toward the
                                    // doubled single-hit threshold.
                                    ++deletedSingleHits;
                                }

                                // Only one entry is removed per insertion, so the count can stay
                                // at or above curCacheSize until later adds trim it further.
                                resultCache.TryRemove(leastUsedPair.Key, out Result removedResult);
                            }
                        }
                        else
                        {
                            // Increase the cache size
                            curCacheSize += (int)(curCacheSize * cacheGrowDeletePercentage);
                            // Don't count this hit miss
                            if (singleHitsExceeded) --deletedSingleHits; else --deletedHits;
                        }
                    }
                }
            });
        }

    }
}
