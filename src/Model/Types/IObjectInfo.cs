using Common.Nexus;

namespace Model.Types
{
	/// <summary>
	/// The short, cached description of an object (user, clan, battle, clan war).
	/// </summary>
	public interface IObjectInfo
	{
		ObjectId Id { get; }
	}

	/// <summary>
	/// A full object (profile) as loaded on request.
	/// </summary>
	public interface IObject
	{
	}
}
