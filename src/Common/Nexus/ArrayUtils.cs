using System;

namespace Common.Nexus
{
    /// <summary>
    /// Helpers for arrays used as small lists: the ref methods replace the array with a resized
    /// copy, and a null array counts as empty.
    /// </summary>
    public static class ArrayUtils
    {
        public static void Fill<T>(this T[] array, T value)
        {
            for (var i = 0; i != array.Length; ++i)
                array[i] = value;
        }

        public static T[] Copy<T>(this T[] array)
        {
            return (T[])array.Clone();
        }

        public static void Add<T>(ref T[] array, T value)
        {
            Insert(ref array, array == null ? 0 : array.Length, value);
        }

        public static void Insert<T>(ref T[] array, int index, T value)
        {
            var length = array == null ? 0 : array.Length;
            var res = new T[length + 1];
            if (index > 0)
                Array.Copy(array, 0, res, 0, index);
            res[index] = value;
            if (index < length)
                Array.Copy(array, index, res, index + 1, length - index);
            array = res;
        }

        /// <summary>
        /// Sets array[index], growing the array first if it is too short.
        /// </summary>
        public static void SetAt<T>(ref T[] array, int index, T value)
        {
            if (array == null)
                array = new T[index + 1];
            else if (array.Length <= index)
                Array.Resize(ref array, index + 1);
            array[index] = value;
        }

        public static void Filter<T>(ref T[] array, Func<T, bool> keep)
        {
            if (array == null)
                return;
            array = Array.FindAll(array, v => keep(v));
        }
    }
}
