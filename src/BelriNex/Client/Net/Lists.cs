namespace BelriNex.Client.Net
{
	/// <summary>
	/// Message lists a screen can ask the client for.
	/// </summary>
	public enum MessageList
	{
		Chat = 0,
		Mail = 1,
		Attack = 2,
		ClanChat = 3,
		Defence = 5,
	}

	/// <summary>
	/// Local storage lists, also the read-mark lists the server keeps (under 16). Chat is 0, clan
	/// chat 3, config 4 and news 8.
	/// </summary>
	public enum StorageList
	{
		Mail = 1,
		Attacks = 2,
		Defences = 5,
	}

	/// <summary>
	/// Local storage lists of the user's own data.
	/// </summary>
	public enum UserList
	{
		UserBlocks = 6,
	}
}
