using System.Collections.Generic;

namespace Common.Nexus
{
    public static class DictionaryUtils
    {
        /// <summary>
        /// The value under the key, or the given default when the key is absent.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
