using System.Collections;
using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// A node of a ternary search tree. A node whose IsKey is set ends a stored key and holds its
    /// value.
    /// </summary>
    public class TstDictionaryEntry
    {
        public char SplitChar { get; set; }
        public TstDictionaryEntry LowChild { get; set; }
        public TstDictionaryEntry EqualChild { get; set; }
        public TstDictionaryEntry HighChild { get; set; }
        public bool IsKey { get; set; }
        public string Key { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// The value as the lemma index stores it: the partemes filed under this key.
        /// </summary>
        public List<Parteme> PartemeList { get { return (List<Parteme>)Value; } }

        public TstDictionaryEntry(char splitChar)
        {
            SplitChar = splitChar;
        }
    }

    /// <summary>
    /// Ternary search tree dictionary: exact look-up, prefix match and near-neighbour search over
    /// string keys.
    /// </summary>
    public class TstDictionary : IEnumerable<TstDictionaryEntry>
    {
        private TstDictionaryEntry _root;

        public bool IsCaseSensitive { get; private set; }

        public TstDictionary(bool isCaseSensitive)
        {
            IsCaseSensitive = isCaseSensitive;
        }

        private string NormalizeKey(string key)
        {
            return IsCaseSensitive ? key : key.ToLowerInvariant();
        }

        /// <summary>
        /// The node that ends the key, or null when the key was never added. The node's IsKey is
        /// false when the key was removed or is only a prefix of stored keys.
        /// </summary>
        public TstDictionaryEntry Find(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            key = NormalizeKey(key);
            TstDictionaryEntry node = _root;
            int index = 0;
            while (node != null)
            {
                char c = key[index];
                if (c < node.SplitChar)
                    node = node.LowChild;
                else if (c > node.SplitChar)
                    node = node.HighChild;
                else
                {
                    if (++index == key.Length)
                        return node;
                    node = node.EqualChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the key's entry, adding it with the given value when it is not a key yet. An
        /// existing value is replaced only when replaceValue is set.
        /// </summary>
        public TstDictionaryEntry FindOrAdd(string key, object value, bool replaceValue)
        {
            key = NormalizeKey(key);
            TstDictionaryEntry parent = null;
            int direction = 0;
            TstDictionaryEntry node = _root;
            int index = 0;
            while (true)
            {
                char c = key[index];
                if (node == null)
                {
                    node = new TstDictionaryEntry(c);
                    if (parent == null)
                        _root = node;
                    else if (direction < 0)
                        parent.LowChild = node;
                    else if (direction > 0)
                        parent.HighChild = node;
                    else
                        parent.EqualChild = node;
                }
                parent = node;
                direction = c.CompareTo(node.SplitChar);
                if (direction < 0)
                    node = node.LowChild;
                else if (direction > 0)
                    node = node.HighChild;
                else
                {
                    if (++index == key.Length)
                        break;
                    node = node.EqualChild;
                }
            }
            if (!node.IsKey)
            {
                node.IsKey = true;
                node.Key = key;
                node.Value = value;
            }
            else if (replaceValue)
                node.Value = value;
            return node;
        }

        public void Remove(string key)
        {
            TstDictionaryEntry node = Find(key);
            if (node == null)
                return;
            node.IsKey = false;
            node.Value = null;
        }

        /// <summary>
        /// Every stored key that starts with the prefix, the prefix itself included.
        /// </summary>
        public List<DictionaryEntry> PrefixMatch(string prefix)
        {
            var result = new List<DictionaryEntry>();
            if (string.IsNullOrEmpty(prefix))
            {
                Collect(_root, result);
                return result;
            }
            TstDictionaryEntry node = Find(prefix);
            if (node == null)
                return result;
            if (node.IsKey)
                result.Add(new DictionaryEntry(node.Key, node.Value));
            Collect(node.EqualChild, result);
            return result;
        }

        /// <summary>
        /// Every stored key within the given distance of the word, counting each differing
        /// character and each character one has beyond the other's end.
        /// </summary>
        public List<DictionaryEntry> NearNeighbors(string word, int distance)
        {
            var result = new List<DictionaryEntry>();
            NearSearch(_root, NormalizeKey(word ?? ""), 0, distance, result);
            return result;
        }

        private void NearSearch(TstDictionaryEntry node, string word, int index, int distance, List<DictionaryEntry> result)
        {
            if (node == null || distance < 0)
                return;
            char c = index < word.Length ? word[index] : '\0';
            if (distance > 0 || c < node.SplitChar)
                NearSearch(node.LowChild, word, index, distance, result);
            int nextDistance = (c == node.SplitChar) ? distance : distance - 1;
            int nextIndex = index < word.Length ? index + 1 : index;
            if (node.IsKey && nextDistance >= 0 && word.Length - nextIndex <= nextDistance)
                result.Add(new DictionaryEntry(node.Key, node.Value));
            NearSearch(node.EqualChild, word, nextIndex, nextDistance, result);
            if (distance > 0 || c > node.SplitChar)
                NearSearch(node.HighChild, word, index, distance, result);
        }

        private static void Collect(TstDictionaryEntry node, List<DictionaryEntry> result)
        {
            foreach (TstDictionaryEntry entry in Walk(node))
                result.Add(new DictionaryEntry(entry.Key, entry.Value));
        }

        /// <summary>
        /// The stored keys' entries in key order.
        /// </summary>
        private static IEnumerable<TstDictionaryEntry> Walk(TstDictionaryEntry node)
        {
            var stack = new Stack<TstDictionaryEntry>();
            while (node != null || stack.Count > 0)
            {
                while (node != null)
                {
                    stack.Push(node);
                    node = node.LowChild;
                }
                node = stack.Pop();
                if (node.IsKey)
                    yield return node;
                foreach (TstDictionaryEntry entry in Walk(node.EqualChild))
                    yield return entry;
                node = node.HighChild;
            }
        }

        public bool ContainsKey(string key)
        {
            TstDictionaryEntry node = Find(key);
            return node != null && node.IsKey;
        }

        public void Add(string key, object value)
        {
            FindOrAdd(key, value, false);
        }

        public void Clear()
        {
            _root = null;
        }

        public TstDictionaryEnumerator GetEnumerator()
        {
            return new TstDictionaryEnumerator(Walk(_root));
        }

        IEnumerator<TstDictionaryEntry> IEnumerable<TstDictionaryEntry>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
