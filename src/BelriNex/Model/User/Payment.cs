/*
 * A single purchase record: credential type, order id, shop item id and time.
 */
using Common.Nexus;
using Common.Net;
using System;

namespace BelriNex.Model.User
{
	public struct Payment
	{
		[Version(1, 0)] public UserCredentialsType Type;
		public string OrderId;
		public string ItemId;
		public DateTime Time;

		public override string ToString()
		{
			return string.Format("Type: {0}, OrderId: {1}, ItemId: {2}, Time: {3}", Type, OrderId, ItemId, Time);
		}
	}
}
