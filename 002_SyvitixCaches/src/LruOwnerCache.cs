using System;
using System.Collections.Generic;

namespace Syvitix.Caches
{
    /// <summary>
    /// An LRU cache that takes ownership of its values. This means it will dispose any values it removes, and all values when the instance is disposed.
    /// </summary>
    /// <typeparam name="TKey">The type of keys the cache contain.</typeparam>
    /// <typeparam name="TValue">The type of values the cache contain.</typeparam>
    /// <remarks>
    /// Direct access to this <see cref="LruOwnerCache{TKey,TValue}"/> instance is not thread-safe!
    /// </remarks>
    public class LruOwnerCache<TKey, TValue> : LruCache<TKey, TValue>, IDisposable
        where TValue : IDisposable
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LruOwnerCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="maxSize">Maximum size of the cache.</param>
        /// <param name="keyComparer">The equality comparer to use with the cache items - used to determine if items are referring to the same key.</param>
        /// <exception cref="ArgumentOutOfRangeException">When maxSize is less than one.</exception>
        public LruOwnerCache(int maxSize, IEqualityComparer<TKey> keyComparer = null)
            : base(maxSize, keyComparer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LruOwnerCache{TKey,TValue}"/> class.
        /// </summary>
        /// <param name="maxSize">Maximum size of the cache.</param>
        /// <param name="keyComparer">The equality comparer to use with the cache items - used to determine if items are referring to the same key.</param>
        /// <param name="initialCapacity">The initial capacity of the underlying dictionary (when 0, the smaller of maxSize and 100 is used).</param>
        /// <exception cref="ArgumentOutOfRangeException">When maxSize is less than one.</exception>
        public LruOwnerCache(int maxSize, IEqualityComparer<TKey> keyComparer, int initialCapacity)
            : base(maxSize, keyComparer, initialCapacity)
        {
        }

        #endregion

        #region Base class override

        /// <summary>
        /// Disposes the value that is being removed from the cache.
        /// </summary>
        protected override void ClearItemOnDeletion(TValue value)
        {
            // This runs on eviction, Remove, replacement through the indexer and Clear. A value
            // handed out earlier may be disposed while a caller still holds it.
            value.Dispose();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases any resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            // Afterwards the cache is empty but still usable. A second call clears an empty cache
            // and disposes nothing.
            DisposeManagedResources();
        }

        #endregion

        #region Protected

        /// <summary>
        /// Disposes the managed resources associated with this instance.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            // Clear disposes each value through ClearItemOnDeletion and then empties the cache, so
            // each value is disposed once.
            Clear();
        }

        #endregion
    }
}
