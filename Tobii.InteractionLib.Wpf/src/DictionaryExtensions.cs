/*
 * Try-style lookups for the non-generic IDictionary, plus a Remove for ConcurrentDictionary that
 * discards the removed value.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tobii.InteractionLib.Wpf
{
    internal static class DictionaryExtensions
    {
        public static bool TryGetValue(this IDictionary self, object key, out object value)
        {
            // Contains is checked before the indexer, so a key stored with a null value returns
            // true with null.
            if (!self.Contains(key))
            {
                value = null;
                return false;
            }

            value = self[key];
            return true;
        }

        public static bool TryGetValue<TValue>(this IDictionary self, object key, out TValue value)
        {
            object objVal;
            // Fails both on a missing key and on a value that is not a TValue, which includes a
            // stored null.
            if (!self.TryGetValue(key, out objVal) || !(objVal is TValue))
            {
                value = default(TValue);
                return false;
            }

            value = (TValue)objVal;
            return true;
        }

        public static bool Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> self, TKey key)
        {
            TValue val;
            // Returns false when the key is absent.
            return self.TryRemove(key, out val);
        }
    }
}
