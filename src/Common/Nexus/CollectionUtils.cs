using System.Collections.Generic;

namespace Common.Nexus
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Adds every item in order; a null source adds nothing.
        /// </summary>
        public static void AddAll<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
                return;
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
