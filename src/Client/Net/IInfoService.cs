using System;
using Common.Nexus;
using Model.Types;

namespace Client.Net
{
	public interface IInfoService
	{
		event Action<FullObjectId, IObjectInfo> Updated;

		/// <summary>
		/// True when the object's info is cached; otherwise fetch asks the server for it.
		/// </summary>
		bool Has(FullObjectId id, bool fetch);

		/// <summary>
		/// True when the server answered that it has no info for the object.
		/// </summary>
		bool Missing(FullObjectId id);

		FullObjectId MakeUser(ObjectId id);
	}
}
