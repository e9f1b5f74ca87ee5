/*
 * Wraps TstDictionary's in-order key walk as an enumerator. It keeps the sequence so that Reset
 * can ask it for a fresh walk from the first key.
 */
using System.Collections;
using System.Collections.Generic;

namespace Brevity
{
    /// <summary>
    /// Walks a ternary search tree's keys in order; Reset starts the walk again.
    /// </summary>
    public class TstDictionaryEnumerator : IEnumerator<TstDictionaryEntry>
    {
        private readonly IEnumerable<TstDictionaryEntry> _entries;
        private IEnumerator<TstDictionaryEntry> _walk;

        internal TstDictionaryEnumerator(IEnumerable<TstDictionaryEntry> entries)
        {
            _entries = entries;
            // Calling Reset here gives Current and MoveNext a walk before their first use.
            Reset();
        }

        public TstDictionaryEntry Current => _walk.Current;

        object IEnumerator.Current => Current;

        public bool MoveNext() => _walk.MoveNext();

        public void Reset() => _walk = _entries.GetEnumerator();

        public void Dispose() => _walk.Dispose();
    }
}
