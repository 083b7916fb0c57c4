using System.Collections.Generic;
using LocalStorage;

namespace Client.Net
{
	/// <summary>
	/// Resolves the mediator's Storage on every call, so the storage is only created on first use.
	/// </summary>
	internal class StorageProxy : IStorage
	{
		private readonly MediatorBase _mediator;

		public StorageProxy(MediatorBase mediator)
		{
			_mediator = mediator;
		}

		public void Store(string entry, byte[] data, int offset, int count)
		{
			_mediator.Storage.Store(entry, data, offset, count);
		}

		public byte[] Load(string entry)
		{
			return _mediator.Storage.Load(entry);
		}

		public void ListAdd(int list, long id, byte[] data, int offset, int count)
		{
			_mediator.Storage.ListAdd(list, id, data, offset, count);
		}

		public void ListDelete(int list, long id)
		{
			_mediator.Storage.ListDelete(list, id);
		}

		public IEnumerable<ListItem> ListLoad(int list)
		{
			return _mediator.Storage.ListLoad(list);
		}
	}
}
