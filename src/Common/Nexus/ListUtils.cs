using System;
using System.Collections.Generic;

namespace Common.Nexus
{
    public static class ListUtils
    {
        /// <summary>
        /// The item at index, or the last one when index runs past the end.
        /// </summary>
        public static T GetOrLast<T>(this IList<T> list, int index)
        {
            return list[Math.Min(index, list.Count - 1)];
        }

        /// <summary>
        /// The item at index, or the default when index is outside the list.
        /// </summary>
        public static T GetOrDefault<T>(this IList<T> list, int index)
        {
            return index >= 0 && index < list.Count ? list[index] : default(T);
        }

        /// <summary>
        /// Grows the list with default items until index is valid.
        /// </summary>
        public static void EnsureIndex<T>(this List<T> list, int index)
        {
            while (list.Count <= index)
                list.Add(default(T));
        }

        /// <summary>
        /// Removes in O(1) by moving the last item into the gap; the order is not kept.
        /// </summary>
        public static void RemoveSwap<T>(this IList<T> list, int index)
        {
            var last = list.Count - 1;
            list[index] = list[last];
            list.RemoveAt(last);
        }

        public static int RemoveWhere<T>(this List<T> list, Predicate<T> match)
        {
            return list.RemoveAll(match);
        }

        /// <summary>
        /// Cuts the list down to its first count items.
        /// </summary>
        public static void Trim<T>(this IList<T> list, int count)
        {
            while (list.Count > count)
                list.RemoveAt(list.Count - 1);
        }
    }

    public static class DictionaryExtensions
    {
        public static TValue FindOrAddNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
                dictionary[key] = value = new TValue();
            return value;
        }

        public static TValue FindOrValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            return dictionary.GetOrDefault(key, value);
        }
    }

    public static class ParseUtils
    {
        /// <summary>
        /// Reads an int from a JSON value (MiniJSON gives numbers as long or double).
        /// </summary>
        public static int Parse7BitEncodedInt(this object value)
        {
            return Convert.ToInt32(value);
        }

        public static string ParseString(this object value)
        {
            return value == null ? null : value.ToString();
        }
    }
}
