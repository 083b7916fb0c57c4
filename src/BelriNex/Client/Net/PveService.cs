/*
 * Client side of the sea-map commands. Each public method asks the local model (the map, its path,
 * the ship or the quests) whether the action is allowed. When doIt is true and the answer is
 * Success, the model applies the change and the method forwards it to the server through _pve with
 * a fresh serial from City.PushCommand. Done is the single gate for that, so a dry run or a
 * refused request neither takes a serial nor sends anything. Server events for the sea map arrive
 * through the handler registered in the constructor and come back to this object as IPveEvents.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Client.Net
{
	/// <summary>
	/// The sea map's commands. As in CityService, doIt false only checks; doIt true applies the
	/// change locally and sends it with the next city command serial, so the server acknowledges
	/// it with CityEvents.Processed in order.
	/// </summary>
	public class PveService : BaseService, IPveEvents
	{
		private readonly ILogger _log;
		private readonly IPve _pve;

		internal PveService(Mediator mediator) : base(mediator)
		{
			_log = LogMaker.GetClassLogger(LogFactory, typeof(PveService));
			// Every outgoing command goes both to the command log and to the proxy, which is bound
			// to ObjectId.None.
			_pve = new PveTee(new PveLogger(CommandsLog), new PveProxy(Session, ObjectId.None));
			// Incoming sea-map events are decoded by PveEventsHandler and passed both to the event
			// logger and to this service.
			Session.ListenHandler((int) S2CCode.Pve, new PveEventsHandler(new PveEventsTee(new PveEventsLogger(CommandsLog), this), _log));
		}

		/// <summary>
		/// This is read through User on every call, so the service always acts on the map that
		/// User.Pve holds at that moment.
		/// </summary>
		private PveMap Map { get { return User.Pve.Map; } }

		public PveReply SetPath(IList<Vector> path, bool doIt)
		{
			// The state before the change is taken only when the change will be applied, because
			// it is sent along with the state after. A dry run leaves it at the default.
			var before = doIt ? Map.Path.State() : default(PveState);
			var reply = Map.Path.SetPath(path, User.Now, doIt);
			if (Done(reply, doIt, "set path"))
			{
				// PushCommand is called only after the check has passed, so refused or dry
				// requests never use up a serial.
				_pve.SetPath(path, City.PushCommand(), before, Map.Path.State());
				// Play gets a callback that schedules one notification for each path event, at
				// that event's time.
				Map.Path.Play((evt, time) => Notification.Schedule(new PveNotification(evt, time)));
			}
			return reply;
		}

		public PveReply ResetPath(bool doIt)
		{
			var reply = Map.Path.ResetPath(doIt);
			if (Done(reply, doIt, "reset path"))
				_pve.ResetPath(City.PushCommand());
			return reply;
		}

		public PveReply Reveal(Vector point, bool doIt)
		{
			var before = doIt ? Map.Path.State() : default(PveState);
			var reply = Map.Reveal(point, doIt);
			if (Done(reply, doIt, "reveal"))
				_pve.Reveal(point, City.PushCommand(), before, Map.Path.State());
			return reply;
		}

		public PveReply Collect(Vector point, bool doIt)
		{
			var reply = Map.Collect(point, doIt);
			if (Done(reply, doIt, "collect"))
				_pve.Collect(point, City.PushCommand());
			return reply;
		}

		public PveReply Work(Vector point, bool doIt)
		{
			var reply = Map.Work(point, doIt);
			if (Done(reply, doIt, "work"))
				_pve.Work(point, City.PushCommand());
			return reply;
		}

		public PveReply LoadUnits(Weapon[] units, Weapon[] clanUnits, bool paid, bool doIt)
		{
			var reply = Map.Ship.LoadUnits(units, clanUnits, paid, doIt);
			if (Done(reply, doIt, "load units"))
				_pve.LoadUnits(clanUnits, units, paid, City.PushCommand());
			return reply;
		}

		public PveReply SinkUnits(UnitDescription unit, int level, int count, bool clan, bool doIt)
		{
			var reply = Map.Ship.SinkUnits(unit, level, count, clan, doIt);
			if (Done(reply, doIt, "sink units"))
				_pve.SinkUnits(unit.Id, level, count, clan, City.PushCommand());
			return reply;
		}

		public PveReply UnloadHold(bool doIt)
		{
			var reply = Map.Ship.UnloadHold(doIt);
			if (Done(reply, doIt, "unload hold"))
				_pve.UnloadHold(City.PushCommand());
			return reply;
		}

		public PveReply ImmediateSail(bool withExploring, bool doIt)
		{
			var reply = Map.Path.ImmediateComplete(withExploring, doIt);
			if (Done(reply, doIt, "immediate sail"))
				_pve.ImmediateSail(withExploring, City.PushCommand());
			return reply;
		}

		public PveReply ClearEvents(bool doIt)
		{
			var reply = Map.Path.ClearEvents(doIt);
			if (Done(reply, doIt, "clear events"))
				_pve.ClearEvents(City.PushCommand());
			return reply;
		}

		public PveReply TapClose(int quest, bool doIt = true)
		{
			var reply = User.Pve.Quests.TapClose(quest, doIt);
			if (Done(reply, doIt, "tap close"))
				_pve.TapClose(quest, City.PushCommand());
			return reply;
		}

		public PveReply CollectReward(Quest quest, bool doIt = true)
		{
			var reply = User.Pve.Quests.CollectReward(quest, doIt);
			if (Done(reply, doIt, "collect reward"))
				_pve.CollectReward(City.PushCommand(), quest.Id);
			return reply;
		}

		public void SetSeenPath(SeenPath value)
		{
			Map.Path.SetSeen(value);
			// Unlike the other commands, this one has no check, no doIt and no command serial. The
			// local map and the server are updated unconditionally.
			_pve.SetSeenPath(value);
		}

		void IPveEvents.Disconnect()
		{
			_log.Warn("Disconnect requested by server");
			Session.Disconnect();
		}

		/// <summary>
		/// True when the change was applied and must be sent.
		/// </summary>
		private bool Done(PveReply reply, bool doIt, string action)
		{
			// A dry run always gives false, whatever the reply, so nothing is logged for it.
			if (!doIt)
				return false;
			// A refused request that was meant to apply is logged as an error and is not sent.
			if (reply != PveReply.Success)
			{
				_log.Error("Invalid {0} request: {1}", action, reply);
				return false;
			}
			return true;
		}
	}
}
