/*
 * Small collection and value helpers: lazy list creation, lookup with a default, swapping,
 * scaling, shuffling and bit counting.
 */
using System.Collections.Generic;

namespace Common.Nexus
{
    public static class Utils
    {
        /// <summary>
        /// Creates the list on first use, otherwise empties it for reuse.
        /// </summary>
        public static void InitList<T>(ref List<T> list)
        {
            if (list == null)
                list = new List<T>();
            else
                list.Clear();
        }

        public static TValue FindOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            // A missing key gives default(TValue), which looks the same as a stored default.
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        public static void Swap<T>(ref T a, ref T b)
        {
            var t = a;
            a = b;
            b = t;
        }

        /// <summary>
        /// value * mul, where a float value keeps its fraction up to the rounding of the product.
        /// </summary>
        public static int GetIntMul(object value, int mul)
        {
            if (value is float || value is double)
                return (int)System.Math.Round(System.Convert.ToDouble(value) * mul);
            // Other values, numeric strings included, go through Convert.ToInt32, which throws on
            // text that is not a number.
            return System.Convert.ToInt32(value) * mul;
        }

        public static void Shuffle<T>(this IList<T> list)
        {
            // Walks from the end and swaps each position with the one Random.Next(i + 1) returns;
            // lists of 0 or 1 items are left untouched.
            for (var i = list.Count - 1; i > 0; --i)
            {
                var j = Random.Next(i + 1);
                var t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }

        public static void CreateAndAdd<TList, T>(ref TList list, T item)
            where TList : ICollection<T>, new()
        {
            if (list == null)
                list = new TList();
            list.Add(item);
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        public static void ReverseList<T>(this List<T> list)
        {
            list.Reverse();
        }

        public static int NumberOfSetBits(this int value)
        {
            // Counts the bits of the two's-complement form, so -1 gives 32.
            return System.Numerics.BitOperations.PopCount(unchecked((uint)value));
        }
    }
}
