/*
 * Fetches one league listing at a time and keeps the latest one with its type and key. Each
 * request bumps `_requestSerial` and records the requested id. A reply is decoded only when its
 * serial matches the latest request, so answers to superseded requests are ignored. Replies arrive
 * through the handler listened on code 22 and are raised as `LeagueReceived`.
 */
using System;
using Common.Nexus;
using Common.Objects;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model;

namespace BelriNex.Client.Net
{
	public class LeagueService : BaseService, ILeagueEvents
	{
#region Construction
		internal LeagueService(Mediator mediator)
			:base(mediator)
		{
			_serialization = new LeagueSerialization(LogFactory, true, false);
			var log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(LeagueService));
			Session.ListenHandler(22, new LeagueEventsHandler(new LeagueEventsTee(new LeagueEventsLogger(CommandsLog), this), log));
		}
#endregion

#region Properties
		public LeagueType LeagueType { get; private set; }
		public long LeagueId { get; private set; }
		public League League { get; private set; }
#endregion

#region Events
		public event Action<LeagueType, long, League> LeagueReceived;
#endregion

#region Interface
		public void RequestMyLeague()
		{
			// League goes into the upper 32 bits and LeagueIndex into the lower ones. For example,
			// league 3 and index 5 give (3 << 32) ^ 5 = 12884901893.
			Request(new ObjectId((int)LeagueType.Regular, (((long)City.User.League) << 32) ^ City.User.LeagueIndex));
		}

		public void RequestTop(int country = 0)
		{
			Request(new ObjectId((int)LeagueType.Top, country));
		}

		public void RequestClanTop(int country = 0)
		{
			Request(new ObjectId((int)LeagueType.ClanTop, country));
		}

		public void RequestClanWarTop(int country = 0)
		{
			Request(new ObjectId((int)LeagueType.ClanWarTop, country));
		}
#endregion

#region Implementation
		void Request(ObjectId id)
		{
			var serial = ++_requestSerial;
			_requestedId = id;
			// A new tee is built per request, bound to that id, for both logging and sending.
			var tee = new LeagueTee(new LeagueLogger(CommandsLog, id), new LeagueProxy(Session, id));
			tee.Get(serial);
		}

		void ILeagueEvents.League(int serial, ByteView data)
		{
			// Any reply carrying an older serial is dropped.
			if (serial == _requestSerial)
			{
				var league = new League(_serialization, int.MaxValue, false);
				using (var reader = ThisThread.Reader(data))
				{
					BlockSerializationUtils.ReadAll(_serialization, league, reader);
				}
				League = league;
				// Type and key come from `_requestedId`, which was set together with the serial
				// that just matched.
				LeagueType = (BelriNex.Model.LeagueType)_requestedId.Hi;
				LeagueId = _requestedId.Lo;
				if (LeagueReceived != null)
				{
					LeagueReceived(LeagueType, LeagueId, league);
				}
			}
		}
#endregion

#region Fields
		private readonly IBlockSerialization<League> _serialization;
		private int _requestSerial;
		private ObjectId _requestedId;
#endregion
	}
}
