using Common.Nexus;

namespace Client.Net
{
	public interface IKindCache
	{
		bool Has(ObjectId id, bool fetch);

		bool Missing(ObjectId id);

		void Load();

		/// <summary>
		/// Stores the info the server sent; null data marks the id as missing.
		/// </summary>
		void Upsert(ObjectId id, byte[] data);
	}
}
