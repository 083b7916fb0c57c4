/*
 * Orders messages by time and breaks ties by id, so messages with equal times still sort in a
 * fixed order.
 */
namespace Client.Net
{
	using System.Collections.Generic;
	using Model.Messages;

	internal class MessageComparer : IComparer<Message>
	{
		public static readonly MessageComparer Instance = new MessageComparer();

		public int Compare(Message x, Message y)
		{
			var result = x.Time.CompareTo(y.Time);
			return result != 0 ? result : x.Id.CompareTo(y.Id);
		}
	}
}
