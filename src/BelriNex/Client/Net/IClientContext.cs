using Client.Net;

namespace BelriNex.Client.Net
{
	/// <summary>
	/// What the game's client needs from its host beyond the generic context: the platform sent
	/// with Enter, the root key that signs server keys (null or empty takes the built-in one) and
	/// the folder the level editor keeps its files in, and whether the level editor runs.
	/// </summary>
	public interface IClientContext : IClientContextBase
	{
		int Platform { get; }
		string RootKey { get; }
		string DataFolder { get; }
		bool IsEditor { get; }
	}
}
