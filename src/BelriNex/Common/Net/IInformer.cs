/*
 * Declares clan search requests on top of IInformerBase and their replies on top of
 * IInformerEventsBase. RecommendedClans and FindClans take an int serial, and FindResult returns a
 * serial with a sequence of ClanInfo.
 */
using BelriNex.Model.Messages;
using Common.Nexus;
using Common.Net;
using System.Collections.Generic;
using BelriNex.Model.Clan;
using Map = System.Collections.Generic.IDictionary<string, string>;

namespace BelriNex.Common.Net {
	public interface IInformer : IInformerBase
	{
		void RecommendedClans(int serial, int country, int rating, int language, bool leaderMustBeActive);
		/// <summary>
		/// war is a nullable bool, so null is a third value, distinct from true and false.
		/// </summary>
		void FindClans(int serial, IEnumerable<string> tokens, bool? war);
	}
	public interface IInformerEvents : IInformerEventsBase
	{
		void UserProfile(ObjectId id, ByteView data, ClanInfo clanInfo);
		void ClanProfile(ObjectId id, ByteView data);
		void BattleData(ObjectId id, ByteView data);
		void ClanWarData(ObjectId id, ByteView data);
		void FindResult(int serial, IEnumerable<ClanInfo> clans);
	}
}
