using System.Collections.Generic;

namespace Syvitix.Caches
{
    /// <summary>
    /// A generic thread-safe LRU dictionary-based cache exposing a dictionary interface.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <remarks>
    /// Intended for quick processing and not longer inputs/executions given the use of a lock.
    /// </remarks>
    public class ConcurrentLruCache<TKey, TValue> : ConcurrentCache<TKey, TValue>
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of <see cref="ConcurrentLruCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="maxSize">Maximum size of the cache.</param>
        /// <param name="keyComparer">The equality comparer to use with the cache items - used to determine if items are referring to the same key.</param>
        /// <param name="initialCapacity">The initial capacity of the underlying dictionary (when 0, the smaller of maxSize and 100 is used).</param>
        public ConcurrentLruCache(int maxSize, IEqualityComparer<TKey> keyComparer = null, int initialCapacity = 0)
            : base(new LruCache<TKey, TValue>(maxSize, keyComparer, initialCapacity))
        {
        }

        #endregion
    }
}
