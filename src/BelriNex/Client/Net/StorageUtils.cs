using LocalStorage;

namespace BelriNex.Client.Net
{
	public static class StorageUtils
	{
		/// <summary>
		/// Stores a whole array as the list item with the given id.
		/// </summary>
		public static void ListAdd(IStorage storage, int list, long id, byte[] data)
		{
			storage.ListAdd(list, id, data, 0, data.Length);
		}
	}
}
