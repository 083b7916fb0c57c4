using System.Collections.Generic;
using Common.Nexus;

namespace Model.Messages
{
	/// <summary>
	/// The typed part of a message, after its header.
	/// </summary>
	public interface IMessageBody
	{
		/// <summary>
		/// The users, clans and battles the message names, whose infos a reader needs.
		/// </summary>
		IEnumerable<FullObjectId> MentionedObjects();
	}
}
