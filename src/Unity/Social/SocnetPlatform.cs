namespace Unity.Social
{
	/// <summary>
	/// The social network the game runs in or is linked to; stored as a byte.
	/// </summary>
	public enum SocnetPlatform : byte
	{
		Undefined,
		Vkontakte,
		Odnoklassniki,
		MailRu,
		Facebook,
		Steam,
		Unknown,
	}
}
