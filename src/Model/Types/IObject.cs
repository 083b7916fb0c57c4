namespace Model.Types
{
	/// <summary>
	/// A full game object (user, clan, battle, war) handed to profile requests.
	/// </summary>
	public interface IObject
	{
	}
}
