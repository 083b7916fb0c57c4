using System.Collections.Generic;

namespace LocalStorage
{
    /// <summary>
    /// The device's local store: named entries, and numbered lists of (id, bytes) items.
    /// </summary>
    public interface IStorage
    {
        void Store(string entry, byte[] data, int offset, int count);

        /// <summary>
        /// Null when the entry was never stored.
        /// </summary>
        byte[] Load(string entry);

        /// <summary>
        /// Adds the item, or replaces the list's item with the same id.
        /// </summary>
        void ListAdd(int list, long id, byte[] data, int offset, int count);
        void ListDelete(int list, long id);
        IEnumerable<ListItem> ListLoad(int list);
    }

    public class ListItem
    {
        public long Id;
        public byte[] Data;
    }

    public static class StorageUtils
    {
        public static void ListAdd(IStorage storage, int list, long id, byte[] data)
        {
            storage.ListAdd(list, id, data, 0, data.Length);
        }
    }
}
