/*
 * Fixed-capacity cache that drops the least recently used entry when full. A dictionary maps each
 * key to a node in a linked list, ordered from most recent at the front to least recent at the
 * back. Both structures change together under one lock, so their contents stay in step.
 */
namespace MelveVia.Migrate.Common
{
    using System;
    using System.Collections.Generic;

    public sealed class BoundedLru<TKey, TValue>
    {
        private readonly int capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> cache;
        private readonly LinkedList<KeyValuePair<TKey, TValue>> evictionList = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly object syncRoot = new object();

        public BoundedLru(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException("capacity");
            }

            this.capacity = capacity;
            this.cache = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(capacity);
        }

        public int Count
        {
            get
            {
                lock (this.syncRoot)
                {
                    return this.cache.Count;
                }
            }
        }

        /// <summary>
        /// A hit moves the node to the front, so reading counts as use and protects the entry from
        /// the next eviction.
        /// </summary>
        public bool TryGet(TKey key, out TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock (this.syncRoot)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                if (this.cache.TryGetValue(key, out node))
                {
                    this.evictionList.Remove(node);
                    this.evictionList.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }

                value = default(TValue);
                return false;
            }
        }

        /// <summary>
        /// An existing key is removed and re-added at the front with the new value, so setting it
        /// never evicts anything. Example with capacity 2: Set A, Set B, TryGet A, then Set C
        /// evicts B, which sits at the back of the list.
        /// </summary>
        public void Set(TKey key, TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            lock (this.syncRoot)
            {
                LinkedListNode<KeyValuePair<TKey, TValue>> node;
                if (this.cache.TryGetValue(key, out node))
                {
                    this.evictionList.Remove(node);
                    this.cache.Remove(key);
                }
                else if (this.cache.Count >= this.capacity)
                {
                    // When the cache is full, the back node is removed from both the list and the
                    // dictionary before the new entry goes in, keeping the count at or under
                    // capacity.
                    var evicted = this.evictionList.Last;
                    if (evicted != null)
                    {
                        this.evictionList.RemoveLast();
                        this.cache.Remove(evicted.Value.Key);
                    }
                }

                var newNode = new LinkedListNode<KeyValuePair<TKey, TValue>>(new KeyValuePair<TKey, TValue>(key, value));
                this.evictionList.AddFirst(newNode);
                this.cache.Add(key, newNode);
            }
        }
    }
}
