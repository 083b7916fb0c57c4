using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Nexus
{
    public static class EnumUtils
    {
        public static T[] Values<T>()
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static IEnumerable<int> Codes<T>()
        {
            return Values<T>().Select(v => Convert.ToInt32(v));
        }

        public static int Length<T>()
        {
            return Values<T>().Length;
        }

        public static T Max<T>()
        {
            return Values<T>().OrderBy(v => Convert.ToInt64(v)).Last();
        }

        /// <summary>
        /// Size of an array indexed by the enum's codes: the largest code plus one.
        /// </summary>
        public static int MapSize<T>()
        {
            return Codes<T>().Max() + 1;
        }

        public static T FromString<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// The value after this one in declaration order, wrapping to the first.
        /// </summary>
        public static T NextLoop<T>(T value)
        {
            var values = Values<T>();
            var i = Array.IndexOf(values, value);
            return values[(i + 1) % values.Length];
        }
    }
}
