using System.Collections.Generic;

namespace LocalStorage
{
	/// <summary>
	/// The client's local store: named entries, and numbered lists of items keyed by id.
	/// </summary>
	public interface IStorage
	{
		void Store(string entry, byte[] data, int offset, int count);

		/// <summary>
		/// Null when the entry was never stored.
		/// </summary>
		byte[] Load(string entry);

		/// <summary>
		/// Adds the item, or replaces the one with the same id.
		/// </summary>
		void ListAdd(int list, long id, byte[] data, int offset, int count);

		void ListDelete(int list, long id);

		IEnumerable<ListItem> ListLoad(int list);
	}
}
