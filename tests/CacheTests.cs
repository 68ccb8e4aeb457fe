/*
 * xUnit tests for four caches: LruCache, LruOwnerCache, ConcurrentCache and ConcurrentLruCache.
 * The LRU tests check which entry is evicted at capacity, that reading an entry makes it most
 * recent, and that a failed Add leaves values and order unchanged. The owner-cache test uses
 * Resource, which only records Dispose, and the Disposed helper to see which values are released
 * on eviction, Remove, replacement, Clear and Dispose. The concurrent tests race real threads to
 * show that GetOrAdd hands every caller one stored value and AddOrUpdate loses no increment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Syvitix.Caches;
using Xunit;

namespace Syvitix.Tests
{
    public class CacheTests
    {
        private sealed class Resource : IDisposable
        {
            public bool IsDisposed { get; private set; }

            public void Dispose()
            {
                IsDisposed = true;
            }
        }

        [Fact]
        public void LruCache_FullCacheEvictsLeastRecentlyUsedOnAdd()
        {
            // The collection initializer calls Add in order, so "b" is most recent and "a" is the
            // one evicted when "c" arrives at capacity 2.
            var cache = new LruCache<string, int>(2) { { "a", 1 }, { "b", 2 } };
            cache.Add("c", 3);
            Assert.Equal(2, cache.Count);
            Assert.False(cache.ContainsKey("a"));
            // Values are expected most recent first, so c (3) comes before b (2).
            Assert.Equal(new[] { 3, 2 }, cache.Values);
        }

        [Fact]
        public void LruCache_AddingPresentKeyThrowsAndLeavesCacheAsItWas()
        {
            var cache = new LruCache<string, int>(2) { { "a", 1 }, { "b", 2 } };
            Assert.Throws<ArgumentException>(() => cache.Add("b", 3));
            // The order 2, 1 is the same as before the call, so the failed Add neither replaces
            // b's value nor moves it.
            Assert.Equal(new[] { 2, 1 }, cache.Values);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LruCache_GetMakesEntryMostRecent(bool throughIndexer)
        {
            var cache = new LruCache<string, int>(2) { { "a", 1 }, { "b", 2 } };
            int value;
            // Either read path must refresh "a", so the next Add at capacity evicts "b" instead.
            Assert.Equal(1, throughIndexer ? cache["a"] : cache.TryGetValue("a", out value) ? value : 0);
            cache.Add("c", 3);
            Assert.True(cache.ContainsKey("a"));
            Assert.False(cache.ContainsKey("b"));
        }

        [Fact]
        public void LruOwnerCache_DisposesEveryValueItDrops()
        {
            var resources = Enumerable.Range(0, 6).Select(i => new Resource()).ToArray();
            // Three values at capacity 2: adding key 2 evicts key 0, so resources[0] is disposed
            // at once.
            var cache = new LruOwnerCache<int, Resource>(2) { { 0, resources[0] }, { 1, resources[1] }, { 2, resources[2] } };
            Assert.Equal(new[] { 0 }, Disposed(resources));
            cache.Remove(1);
            Assert.Equal(new[] { 0, 1 }, Disposed(resources));
            // Replacing key 2 disposes the old value resources[2] but not the new resources[3].
            cache[2] = resources[3];
            Assert.Equal(new[] { 0, 1, 2 }, Disposed(resources));
            cache.Add(4, resources[4]);
            // The cache now holds resources 3 and 4, and Clear disposes both.
            cache.Clear();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Disposed(resources));
            cache.Add(5, resources[5]);
            cache.Dispose();
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Disposed(resources));
        }

        [Fact]
        public void ConcurrentCache_KeepsPresentValuesAndHandsBackRemovedOnes()
        {
            var cache = new ConcurrentCache<string, int>(new Dictionary<string, int>());
            Assert.True(cache.TryAdd("a", 1));
            Assert.False(cache.TryAdd("a", 2));
            // The factory throws, so this also proves GetOrAdd does not call it when the key is
            // present.
            Assert.Equal(1, cache.GetOrAdd("a", key => throw new InvalidOperationException()));
            // "b" is absent, so 3 is added; the next call applies the update to 3 and gives 4.
            Assert.Equal(3, cache.AddOrUpdate("b", 3, (key, value) => value + 1));
            Assert.Equal(4, cache.AddOrUpdate("b", 3, (key, value) => value + 1));
            int removed;
            Assert.True(cache.TryRemove("b", out removed));
            Assert.Equal(4, removed);
            Assert.Equal(new[] { "a" }, cache.Keys);
        }

        [Fact]
        public void ConcurrentCache_GetOrAddHandsRacingCallersTheSameValue()
        {
            var cache = new ConcurrentCache<int, object>(new Dictionary<int, object>());
            var barrier = new Barrier(2);
            // The barrier opens only when both factory calls are running at the same moment. If
            // they ran one after the other, the first would time out after 5000 ms and return
            // null, and NotNull would fail; the test therefore needs both factories to run at once
            // and both callers to receive the single value that was kept.
            Func<object> getOrAdd = () => cache.GetOrAdd(0, key => barrier.SignalAndWait(5000) ? new object() : null);
            // LongRunning gives each call its own thread, so both calls can block in the barrier
            // without waiting for a pool thread.
            Func<Task<object>> start = () => Task.Factory.StartNew(getOrAdd, TaskCreationOptions.LongRunning);
            var results = Task.WhenAll(start(), start()).Result;
            Assert.NotNull(results[0]);
            Assert.Same(results[0], results[1]);
            Assert.Same(results[0], cache[0]);
        }

        [Fact]
        public void ConcurrentCache_AddOrUpdateLosesNoRacingUpdate()
        {
            var cache = new ConcurrentCache<int, int>(new Dictionary<int, int>());
            // Four threads apply 4000 increments, and Thread.Yield widens the gap between reading
            // and writing, so an end value of 4000 shows that no update was lost.
            Parallel.For(0, 4000, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i => cache.AddOrUpdate(0, 1, (key, value) =>
            {
                Thread.Yield();
                return value + 1;
            }));
            Assert.Equal(4000, cache[0]);
        }

        [Fact]
        public void ConcurrentLruCache_StaysBounded()
        {
            var cache = new ConcurrentLruCache<int, int>(2);
            for (var key = 0; key < 3; key++)
            {
                // The factory returns key * 10; the third key pushes out key 0 at capacity 2.
                Assert.Equal(key * 10, cache.GetOrAdd(key, k => k * 10));
            }

            Assert.Equal(2, cache.Count);
            Assert.False(cache.ContainsKey(0));
        }

        private static int[] Disposed(Resource[] resources)
        {
            // Returns the indices of the disposed resources in ascending order, the same form the
            // assertions use.
            return Enumerable.Range(0, resources.Length).Where(i => resources[i].IsDisposed).ToArray();
        }
    }
}
