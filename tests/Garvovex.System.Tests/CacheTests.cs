/*
 * Exercises a time-limited least-recently-used cache, a repeating task runner, a compiler that
 * caches compiled expression delegates, an expression comparer and a struct type check, each
 * through xUnit facts. Each fact builds its own objects, so nothing passes from one fact to
 * another. The cache and task facts rely on real sleeps and timers, so their outcomes depend on
 * the timing gaps chosen here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Garvovex.Collections;
using Garvovex.Threading;
using Xunit;

namespace Garvovex.System.Tests
{
    public class CacheTests
    {
        [Fact]
        public void LruCacheKeepsEntriesWhileUsedAndDropsThemAfterTtl()
        {
            // The argument is the idle lifetime in milliseconds: four 150 ms sleeps add up to 600
            // ms, past 500 for "b", while each read of "a" comes at most 150 ms after the last one
            // and so keeps it alive.
            var cache = new ThreadSafeLRUCache(500);
            cache.Add("a", 1);
            cache["b"] = 2;
            for (var i = 0; i < 4; i++)
            {
                Thread.Sleep(150);
                Assert.True(cache.TryGetValue("a", out int a));
                Assert.Equal(1, a);
            }
            // "b" has been unused for 600 ms, "a" was just read.
            Assert.Equal(new object[] { "a" }, cache.Keys.ToArray());
            // Reading an expired key through the indexer yields null instead of throwing.
            Assert.Null(cache["b"]);
        }

        [Fact]
        public void LruCacheRules()
        {
            var cache = new ThreadSafeLRUCache(60000);
            cache.Add("k", "v");
            // Add refuses a key that already exists, while the indexer setter replaces the value,
            // so overwriting goes through the indexer.
            Assert.Throws<ArgumentException>(() => cache.Add("k", "w"));
            cache["k"] = "w";
            Assert.Equal("w", cache["k"]);
            Assert.Throws<ArgumentNullException>(() => cache.Add(null, 1));
            // The stored value is the string "w", so a lookup typed as int fails rather than
            // converting it.
            Assert.False(cache.TryGetValue("k", out int _));
            Assert.True(cache.Remove("k"));
            // After the first Remove succeeds, the second reports false and the cache enumerates
            // as empty.
            Assert.False(cache.Remove("k"));
            Assert.Empty(cache);
        }

        [Fact]
        public async Task PeriodicTaskRunsEachPeriodUntilCancelled()
        {
            var runs = 0;
            using (var cts = new CancellationTokenSource())
            {
                // The action cancels its own token on the third run, so the awaited task is
                // expected to end without throwing, after exactly three runs.
                var task = PeriodicTask.Run(() => { if (Interlocked.Increment(ref runs) == 3) cts.Cancel(); }, TimeSpan.FromMilliseconds(20), cts.Token);
                await task;
                Assert.Equal(3, runs);

                // With a 30 second period and a token cancelled after 50 ms, the action is
                // expected never to run, so runs stays 3 and the task ends cancelled; the first
                // call therefore waits one period instead of starting at once.
                var cancelled = PeriodicTask.Run(() => runs++, TimeSpan.FromSeconds(30), new CancellationTokenSource(50).Token);
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => cancelled);
                Assert.Equal(3, runs);
            }
        }

        private class Box { public int Value; }

        [Fact]
        public void CachingCompilerReusesOneCompiledLambdaForOtherCapturedValues()
        {
            var repository = new ExpressionCachingCompiler.Repository();
            Func<int, Func<int, int>> build = n =>
            {
                var box = new Box { Value = n };
                // Each build captures a new Box, so the lambdas differ only in a closure constant:
                // 2*10+3 gives 23 and 2*10+7 gives 27, yet the repository holds a single entry, so
                // the captured value is not part of the cache key.
                return new TestCompiler(repository).NormalizeAndCompile<Func<int, int>>(x => x * 10 + box.Value);
            };
            Assert.Equal(23, build(3)(2));
            Assert.Equal(27, build(7)(2));
            Assert.Equal(1, repository.Count);
        }

        private class TestCompiler : ExpressionCachingCompiler
        {
            public TestCompiler(Repository repository) : base(repository) { }
        }

        [Fact]
        public void ExpressionComparerComparesStructureAndMutableConstantsByPolicy()
        {
            Expression<Func<int, bool>> a = x => x > 1 && x < 5;
            Expression<Func<int, bool>> b = y => y > 1 && y < 5;
            Expression<Func<int, bool>> c = x => x > 1 && x < 6;
            Assert.True(ExpressionEqualityComparer.Default.Equals(a, b));
            Assert.Equal(ExpressionEqualityComparer.Default.GetHashCode(a), ExpressionEqualityComparer.Default.GetHashCode(b));
            Assert.False(ExpressionEqualityComparer.Default.Equals(a, c));

            Func<List<int>, Expression<Func<int>>> count = list => () => list.Count;
            var first = count(new List<int>());
            var second = count(new List<int>());
            Assert.False(ExpressionEqualityComparer.Default.Equals(first, second));
            // Each list is a separately captured mutable instance; the default policy treats
            // different instances as unequal, while CompareType matches them because both are
            // List<int>.
            Assert.True(new ExpressionEqualityComparer(MutableExpressionComparison.CompareType).Equals(first, second));
        }

        [Fact]
        public void StructsWithStaticFieldsOfTheirOwnTypeAreFullStructs()
        {
            // Guid has a static readonly field of its own type, Guid.Empty.
            Assert.True(typeof(Guid).IsFullStructType());
        }
    }
}
