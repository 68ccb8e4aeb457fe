using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Syvitix.Caches
{
    /// <summary>
    /// A plain LRU cache.
    /// </summary>
    /// <typeparam name="TKey">The type of keys the cache contain.</typeparam>
    /// <typeparam name="TValue">The type of values the cache contain.</typeparam>
    /// <remarks>
    /// Direct access to this <see cref="LruCache{TKey,TValue}"/> instance is not thread-safe!
    /// </remarks>
    public class LruCache<TKey, TValue> : IDictionary<TKey, TValue>
    {
        #region Private fields

        /// <summary>
        /// The map from keys to the elements in the LinkedList.
        /// </summary>
        protected readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _mapToListElem;

        /// <summary>
        /// The cached entries, most recently used first.
        /// </summary>
        protected readonly LinkedList<KeyValuePair<TKey, TValue>> _values;

        /// <summary>
        /// The maximum size of the cache before deletions must occur when new elements are added.
        /// </summary>
        protected readonly int _maxSize;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new <see cref="LruCache{TKey,TValue}"/> instance.
        /// The cache is initially empty, but has capacity for <code>maxSize</code> elements.
        /// </summary>
        /// <param name="maxSize">The maximum size of the cache before deletions must occur.</param>
        /// <param name="keyComparer">The equality comparer to use with the cache items - used to determine if items are referring to the same key.</param>
        /// <exception cref="ArgumentOutOfRangeException">When maxSize is less than one.</exception>
        public LruCache(int maxSize, IEqualityComparer<TKey> keyComparer = null)
            : this(maxSize, keyComparer, 0)
        {
        }

        /// <summary>
        /// Creates a new <see cref="LruCache{TKey,TValue}"/> instance.
        /// The cache is initially empty, but has capacity for <code>maxSize</code> elements.
        /// </summary>
        /// <param name="maxSize">The maximum size of the cache before deletions must occur.</param>
        /// <param name="keyComparer">The equality comparer to use with the cache items - used to determine if items are referring to the same key.</param>
        /// <param name="initialCapacity">The initial capacity of the underlying dictionary (when 0, the smaller of maxSize and 100 is used).</param>
        /// <exception cref="ArgumentOutOfRangeException">When maxSize is less than one.</exception>
        public LruCache(int maxSize, IEqualityComparer<TKey> keyComparer, int initialCapacity)
        {
            // maxSize must be at least one, so that when the cache is full Add always has a last
            // entry to evict.
            if (maxSize <= 0)
                throw new ArgumentOutOfRangeException("maxSize");

            if (keyComparer == null)
                keyComparer = EqualityComparer<TKey>.Default;

            // The value is only a starting size and the dictionary grows past it. For example,
            // maxSize 10 gives 10 and maxSize 5000 gives 100.
            if (initialCapacity == 0)
                initialCapacity = Math.Min(maxSize, 100);

            // The key comparer applies only to this map, because the list holds no key index.
            // Rule: every list node has exactly one map entry pointing at it.
            _mapToListElem = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(initialCapacity, keyComparer);
            _values = new LinkedList<KeyValuePair<TKey, TValue>>();
            _maxSize = maxSize;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // This enumerates the live list from most to least recently used and does not reorder
            // it. Changing the cache during enumeration throws InvalidOperationException.
            return _values.GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="ICollection" />.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all items from the <see cref="ICollection" />.
        /// </summary>
        public void Clear()
        {
            // The hook runs for every value before both structures are emptied. If it throws,
            // nothing is cleared.
            foreach (KeyValuePair<TKey, TValue> currValue in _values)
                ClearItemOnDeletion(currValue.Value);
            _mapToListElem.Clear();
            _values.Clear();
        }

        /// <summary>
        /// Determines whether the cache contains a specific key and value pair.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            // The entry is not moved to the front, so checking a pair does not refresh its
            // recency. Values are compared with the default equality comparer.
            return _mapToListElem.TryGetValue(item.Key, out node)
                && EqualityComparer<TValue>.Default.Equals(node.Value.Value, item.Value);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Entries are written most recent first. The array needs Count free slots from
            // arrayIndex, or an IndexOutOfRangeException is thrown after some entries are already
            // written.
            foreach (KeyValuePair<TKey, TValue> entry in _values)
                array[arrayIndex++] = new KeyValuePair<TKey, TValue>(entry.Key, entry.Value);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="ICollection" />.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // The pair is removed only when both the key and the value match.
            if (!Contains(item))
                return false;
            return Remove(item.Key);
        }

        #endregion

        #region ICollection Implementation

        /// <summary>
        /// Gets the number of elements contained in the <see cref="ICollection" />.
        /// </summary>
        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ICollection" /> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region IDictionary<TKey,TValue> Implementation

        /// <summary>
        /// Determines whether the <see cref="IDictionary{TKey,TValue}" /> contains an element with the specified key.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            return _mapToListElem.ContainsKey(key);
        }

        /// <summary>
        /// Adds an element with the provided key and value to the <see cref="IDictionary{TKey,TValue}" />.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            // A key already present throws before anything is evicted or linked.
            if (_mapToListElem.ContainsKey(key))
                throw new ArgumentException("An item with the same key has already been added.", "key");

            // Make sure there's enough space for this new value - delete old values if needed
            if (_values.Count >= _maxSize)
            {
                // Remove the last entry from the linkedlist because it is least recently used
                LinkedListNode<KeyValuePair<TKey, TValue>> lastListNode = _values.Last;
                // The tail is the least recently used entry. For example, with maxSize 2, adding
                // A, B, then C evicts A. The hook runs before the node is unlinked.
                ClearItemOnDeletion(lastListNode.Value.Value);
                _values.RemoveLast();

                // Remove the last entry from the dictionary that keeps track of the linkedlist items
                _mapToListElem.Remove(lastListNode.Value.Key);
            }

            // New entries go to the head as the most recent.
            LinkedListNode<KeyValuePair<TKey, TValue>> elem = _values.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
            _mapToListElem.Add(key, elem);
        }

        /// <summary>
        /// Removes the element with the specified key from the <see cref="IDictionary{TKey,TValue}" />.
        /// </summary>
        public bool Remove(TKey key)
        {
            if (!ContainsKey(key))
                return false;

            // Both the map entry and the list node are removed, so the two structures stay in
            // step. The hook sees the value only after it is unlinked.
            LinkedListNode<KeyValuePair<TKey, TValue>> entryToRemove = _mapToListElem[key];
            _mapToListElem.Remove(key);
            _values.Remove(entryToRemove);
            ClearItemOnDeletion(entryToRemove.Value.Value);
            return true;
        }


        /// <summary>
        /// Retrieves the element if it's found.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (!_mapToListElem.TryGetValue(key, out node))
            {
                value = default(TValue);
                return false;
            }

            // A successful lookup counts as a use and moves the entry to the head.
            SetAsMostRecent(node);
            value = node.Value.Value;
            return true;
        }

        /// <summary>
        /// Gets or sets the item associated with this key if present.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the dictionary. A hit moves the
                // entry to the head.
                LinkedListNode<KeyValuePair<TKey, TValue>> val = _mapToListElem[key];
                SetAsMostRecent(val);
                return val.Value.Value;
            }
            set
            {
                // Removing first frees a slot, so replacing never evicts another entry. The old
                // value still goes through the deletion hook, even when the same instance is set
                // again.
                Remove(key);
                Add(key, value);
            }
        }

        /// <summary>
        /// Gets an <see cref="ICollection{T}" /> containing the keys of the <see cref="IDictionary{TKey,TValue}" />.
        /// </summary>
        public ICollection<TKey> Keys
        {
            // This returns the dictionary's live key collection, not a copy, in dictionary order
            // rather than recency order.
            get { return _mapToListElem.Keys; }
        }

        /// <summary>
        /// Gets an <see cref="ICollection" /> containing the values in the <see cref="IDictionary{TKey,TValue}" />.
        /// </summary>
        public ICollection<TValue> Values
        {
            // Values are copied in recency order, most recent first.
            get { return _values.Select(entry => entry.Value).ToList(); }
        }

        #endregion

        #region Private methods

        private void SetAsMostRecent(LinkedListNode<KeyValuePair<TKey, TValue>> entry)
        {
            // The same node object is moved, so the map entry pointing at it stays valid. This is
            // O(1) and requires a node already in _values.
            _values.Remove(entry);
            _values.AddFirst(entry);
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Virtual Methods (extension points)

        /// <summary>
        /// Provides a way to extend what happens when items should be cleared. Override this method to, for example, dispose an item after it has been cleared. By default nothing happens.
        /// </summary>
        /// <param name="value">The <typeparamref name="TValue" /> value to clear.</param>
        protected virtual void ClearItemOnDeletion(TValue value)
        {
        }
        
        #endregion
    }
}
