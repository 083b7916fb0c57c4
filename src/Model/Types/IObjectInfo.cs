using Common.Nexus;

namespace Model.Types
{
	/// <summary>
	/// A cached record about a game object, found by its id.
	/// </summary>
	public interface IObjectInfo
	{
		ObjectId Id { get; }
	}
}
