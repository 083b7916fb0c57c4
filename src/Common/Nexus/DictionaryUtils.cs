using System.Collections.Generic;

namespace Common.Nexus
{
    public static class DictionaryUtils
    {
        /// <summary>
        /// The value under the key, or the given default when the key is absent.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Adds delta to the count under the key (absent counts as 0) and returns the new count.
        /// </summary>
        public static int Increase<TKey>(this IDictionary<TKey, int> dictionary, TKey key, int delta = 1)
        {
            int value;
            dictionary.TryGetValue(key, out value);
            value += delta;
            dictionary[key] = value;
            return value;
        }
    }
}
