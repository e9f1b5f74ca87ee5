/*
 * A size-limited cache that evicts the least recently used entry. A dictionary maps each key to
 * its node in a linked list kept in order from most to least recently used. Reads through the
 * indexer or TryGetValue move that node to the front, and Add inserts at the front and drops the
 * tail when the list grows past the limit. All changes to the dictionary and list happen under one
 * lock, which keeps the two in step.
 */
using System.Collections.Generic;

namespace PelteMex.Core
{
    public class LruCache <K,V>
    {
        /// <summary>
        /// With a capacity of zero or less, Add immediately evicts the entry it just inserted.
        /// </summary>
        private readonly int m_iMaxItems;
        private readonly Dictionary<K, LinkedListNode<LruCacheNode<K, V>>> m_oMainDict;
        private readonly LinkedList<LruCacheNode<K, V>> m_oMainList;
        private readonly object m_lock = new object();

        public LruCache(int iSize)
        {
            m_iMaxItems = iSize;
            m_oMainDict = new Dictionary<K, LinkedListNode<LruCacheNode<K, V>>>();
            m_oMainList = new LinkedList<LruCacheNode<K, V>>();
        }
        public void Reset()
        {
            lock (m_lock)
            {
                m_oMainDict.Clear();
                m_oMainList.Clear();
            }
        }
        /// <summary>
        /// Both accessors throw KeyNotFoundException for a missing key, and both count as a use
        /// that moves the entry to the front. The setter cannot add new keys.
        /// </summary>
        public V this[K key]
        {
            get
            {
                // Get is invoked in m_oMainDict[key], so we just return its value.
                return BumpToFront(key).Value;
            }

            set
            {
                // Set is invoked in m_oMainDict[key], so we just set the value for the existing key.
                BumpToFront(key).Value = value;
            }
        }

        public void Add (K key, V value)
        {
            lock (m_lock)
            {
                var oNode = new LinkedListNode<LruCacheNode<K, V>>(new LruCacheNode<K, V>(key, value));
                // A duplicate key makes Dictionary.Add throw before the list is touched, so the
                // two structures stay consistent.
                m_oMainDict.Add(key, oNode);
                m_oMainList.AddFirst(oNode);

                if (m_oMainList.Count > m_iMaxItems)
                {
                    // The tail is the least recently used entry, and its key is read from the node
                    // so that the dictionary entry can be removed as well. For example, with
                    // capacity 2, adding A and B and then reading A orders the list as A, B, so
                    // adding C then evicts B.
                    m_oMainDict.Remove(m_oMainList.Last.Value.Key);
                    m_oMainList.RemoveLast();
                }
            }
        }

        private LruCacheNode<K, V> BumpToFront(K key)
        {
            lock (m_lock)
            {
                var oNode = m_oMainDict[key];
                // If the node is already first, nothing needs to move.
                if (m_oMainList.First != oNode)
                {
                    m_oMainList.Remove(oNode);
                    m_oMainList.AddFirst(oNode);
                }
                return oNode.Value;
            }
        }

        public bool Contains(K key)
        {
            lock (m_lock)
            {
                return m_oMainDict.ContainsKey(key);
            }
        }

        public bool TryGetValue(K key, out V value)
        {
            lock (m_lock)
            {
                // BumpToFront takes the same lock again, which is allowed because C# locks can be
                // re-entered by the thread that holds them.
                if (m_oMainDict.ContainsKey(key))
                {
                    value = BumpToFront(key).Value;
                    return true;
                }
                value = default(V);
                return false;
            }
        }


    }

    internal sealed class LruCacheNode<K, V>
    {
        private readonly K m_Key;
        private V m_Value;

        public LruCacheNode(K key, V value)
        {
            m_Key = key;
            m_Value = value;
        }

        public K Key
        {
            get { return m_Key; }
        }
        public V Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
    }
}
