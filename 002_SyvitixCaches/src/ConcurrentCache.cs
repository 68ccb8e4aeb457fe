using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvitix.Caches
{
    /// <summary>
    /// A generic thread-safe dictionary-based cache exposing a dictionary interface.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    public class ConcurrentCache<TKey, TValue> : IDictionary<TKey, TValue>
    {
        #region Constructor

        /// <summary>
        /// Every access to this dictionary takes _syncToken. Any other reference to the same
        /// dictionary skips that lock.
        /// </summary>
        private readonly IDictionary<TKey, TValue> _cache;

        // The object we are going to lock for thread safety when manipulating the cache.
        private readonly object _syncToken = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentCache{TKey, TValue}"/> class.
        /// </summary>
        /// <param name="cache">The underlying cache.</param>
        public ConcurrentCache(IDictionary<TKey, TValue> cache)
        {
            _cache = cache;
        }

        #endregion

        #region Write methods.

        /// <summary>
        /// Adds an item to the <see cref="System.Collections.Generic.ICollection{T}" />.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            // The result of TryAdd is dropped, so adding a pair whose key already exists does
            // nothing and does not throw.
            TryAdd(item.Key, item.Value);
        }


        /// <summary>
        /// Removes all items from the <see cref="System.Collections.Generic.ICollection{T}" />.
        /// </summary>
        public void Clear()
        {
            lock (_syncToken)
                _cache.Clear();
        }

        /// <summary>
        /// Determines whether the <see cref="System.Collections.Generic.ICollection{T}" /> contains a specific value.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (_syncToken)
            {
                TValue value;
                // Monitor locks are re-entrant, so calling TryGetValue while already holding
                // _syncToken does not deadlock. Because this goes through TryGetValue, an LRU
                // cache underneath counts the check as a use.
                return TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(item.Value, value);
            }
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (_syncToken)
                _cache.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="System.Collections.Generic.ICollection{T}" />.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            TValue value;
            // Only the key is matched. The value in item is not compared.
            return TryRemove(item.Key, out value);
        }

        /// <summary>
        /// Determines whether the <see cref="System.Collections.Generic.IDictionary{TKey, TValue}" /> contains an element with the specified key.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            lock (_syncToken)
                return _cache.ContainsKey(key);
        }

        /// <summary>
        /// Adds the specified key and value to the cache.
        /// If the key already exists, this method will have no effect on the underlying value.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            TryAdd(key, value);
        }

        /// <summary>
        /// Removes the value with the specified key from the <see cref="System.Collections.Generic.IDictionary{TKey, TValue}" />.
        /// </summary>
        public bool Remove(TKey key)
        {
            TValue value;
            return TryRemove(key, out value);
        }

        /// <summary>
        /// Gets the value associated with the key or adds and returns the new value when the key doesn't exist.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The new value to add when the key doesn't exist.</param>
        /// <returns>The current or newly added value for the key parameter.</returns>
        public TValue GetOrAdd(TKey key, TValue value)
        {
            lock (_syncToken)
            {
                TValue valueResult;
                if (_cache.TryGetValue(key, out valueResult))
                    return valueResult;
                // The lookup and the Add share one lock, so no other caller can insert the key
                // between them.
                _cache.Add(key, value);
                return value;
            }
        }

        /// <summary>
        /// Gets the value associated with the specified key or creates a new value using the specified value factory.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="valueFactory">The value factory.</param>
        /// <returns>The current or the new value for the key parameter.</returns>
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
        {
            lock (_syncToken)
            {
                TValue valueResult;
                if (_cache.TryGetValue(key, out valueResult))
                    return valueResult;
            }

            // The factory runs outside the lock, so a slow factory does not block other callers.
            // Two callers that miss at the same time may both run it, but only the first value
            // stored is kept and both get that one.
            TValue addValue = valueFactory(key);
            return GetOrAdd(key, addValue);
        }

        /// <summary>
        /// Uses the specified functions to add a key/value pair to the dictionary if the key does not already exist, or to update a key/value pair in the dictionary if the key already exists.
        /// </summary>
        public TValue AddOrUpdate(TKey key, TValue addValue, Func<TKey, TValue, TValue> updateValueFactory)
        {
            lock (_syncToken)
            {
                TValue workingValue;
                bool containsKey = _cache.TryGetValue(key, out workingValue);
                // The read, the update factory and the write share one lock, so no other caller
                // can change the value in between.
                TValue newValue = containsKey ? updateValueFactory(key, workingValue) : addValue;
                _cache[key] = newValue;

                return newValue;
            }
        }

        /// <summary>
        /// Uses the specified functions to add a key/value pair to the dictionary if the key does not already exist, or to update a key/value pair in the dictionary if the key already exists.
        /// </summary>
        public TValue AddOrUpdate(TKey key, Func<TKey, TValue> addValueFactory, Func<TKey, TValue, TValue> updateValueFactory)
        {
            lock (_syncToken)
            {
                TValue workingValue;
                bool containsKey = _cache.TryGetValue(key, out workingValue);
                TValue newValue = containsKey ? updateValueFactory(key, workingValue) : addValueFactory(key);
                _cache[key] = newValue;
                return newValue;
            }
        }

        #endregion

        #region IDictionary<TKey,TValue> Implementation

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            // Reads take the lock too, because an LRU lookup reorders its list and is really a
            // write.
            lock (_syncToken)
                return _cache.TryGetValue(key, out value);
        }

        /// <summary>
        /// Gets or sets the <see cref="ConcurrentCache{TKey,TValue}"/> with the specified key.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                // A missing key yields default(TValue) instead of throwing. A stored default value
                // looks the same as an absent key.
                if (TryGetValue(key, out value))
                    return value;
                return default(TValue);
            }
            // Both the add and update paths store the given value, so it replaces any existing
            // entry.
            set { AddOrUpdate(key, value, (k, v) => value); }
        }

        /// <summary>
        /// Gets a collection containing the keys in the <see cref="System.Collections.Generic.IDictionary{TKey, TValue}" />.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                // This copies under the lock, so callers can enumerate the result without holding
                // it and never see later changes.
                lock (_syncToken)
                    return _cache.Keys.ToList();
            }
        }

        /// <summary>
        /// Gets a collection containing the values in the <see cref="System.Collections.Generic.IDictionary{TKey, TValue}" />.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (_syncToken)
                    return _cache.Values.ToList();
            }
        }

        #endregion

        #region Concurrent API

        /// <summary>
        /// Attempts to remove and return the value that has the specified key from the <see cref="ConcurrentCache{TKey,TValue}" />.
        /// </summary>
        public bool TryRemove(TKey key, out TValue value)
        {
            lock (_syncToken)
            {
                // The lookup and the removal share one lock, so the value returned is the one that
                // was removed.
                if (_cache.TryGetValue(key, out value))
                {
                    _cache.Remove(key);
                    return true;
                }
                value = default(TValue);
                return false;
            }
        }

        /// <summary>
        /// Attempts to add the specified key and value to the cache.
        /// </summary>
        public bool TryAdd(TKey key, TValue value)
        {
            lock (_syncToken)
            {
                // Checking under the same lock means a duplicate key returns false and never
                // reaches the underlying Add.
                if (_cache.ContainsKey(key))
                    return false;
                _cache.Add(key, value);
                return true;
            }
        }

        #endregion

        #region ICollection Implementation

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ICollection" />.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_syncToken)
                    return _cache.Count;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection" /> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                lock (_syncToken)
                    return _cache.IsReadOnly;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the <see cref="ConcurrentCache{TKey,TValue}" /> is empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                lock (_syncToken)
                    return _cache.Count == 0;
            }
        }

        #endregion

        #region IEnumerable Implementation

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The snapshot is taken under the lock. Enumeration then runs over the copy, so
            // concurrent writes cannot invalidate it.
            lock (_syncToken)
                return _cache.ToList().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
