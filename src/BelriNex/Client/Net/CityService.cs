/*
 * Applies city changes to the local user model and mirrors each accepted change to the server as a
 * numbered command. Most public methods follow one shape: an action helper validates the request,
 * and may apply it when doIt is true. On success the matching _city call is sent with a header
 * from PushCommand; on failure the reply is logged. PushCommand issues increasing serials and
 * queues them. The server must acknowledge them strictly in order through ICityEvents.Processed,
 * and any mismatch disconnects the session. Between commands, model events collect city-time ticks
 * that travel in the next header, and weapon-ready notifications are batched with a three-second
 * delay.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Nexus;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Clan;
using BelriNex.Model.User;
using Common.Objects;

namespace BelriNex.Client.Net {
	//-----------------------------------------------------------------------------------
	public class CityService: BaseService, ICityEvents {
		/// <summary>
		/// City times of model events since the last header. Consecutive duplicates are dropped by
		/// AddTick, and the list is emptied by MakeCommand and PrepareEnter.
		/// </summary>
		private readonly List<DateTime> _ticks = new List<DateTime>();
		private readonly ILogger _log;
		/// <summary>
		/// FIFO of serials still awaiting acknowledgement, each paired with the UtcNow at which it
		/// was pushed. Only the front entry is ever compared in Processed.
		/// </summary>
		private readonly Deque<KeyValuePair<int, DateTime>> _pendingCommands = new Deque<KeyValuePair<int, DateTime>>();
		/// <summary>
		/// Latest pending ready notification per weapon type, indexed by the enum value. Sizing it
		/// to the highest value plus one gives every WeaponType a slot.
		/// </summary>
		private readonly WeaponReadyNotification?[] _toSchedule = new WeaponReadyNotification?[(int)EnumUtils.Max<WeaponType>() + 1];
		/// <summary>
		/// True while a DoSchedule call for that weapon type is already queued on the mediator.
		/// </summary>
		private readonly bool[] _scheduled = new bool[(int)EnumUtils.Max<WeaponType>() + 1];
		/// <summary>
		/// Last serial issued. PushCommand pre-increments it, and PrepareEnter reports it as
		/// LastCommand.
		/// </summary>
		private int _commandSerial;
		private readonly ICity _city;
		/// <summary>
		/// Set by ServerCity and invoked when the server answers. It stays null until ServerCity
		/// has been called at least once.
		/// </summary>
		private Action<string> _serverCityCallback;

		//---------------------------------------------------------------------------------
		internal CityService(Mediator mediator): base(mediator) {
			_log = LogMaker.GetClassLogger(LogFactory, typeof(CityService));
			// Because PushCommand increments before use, the first command sent after construction
			// carries serial 11.
			_commandSerial = 10;
			base.Config.Updated += ConfigUpdated;
			// Every outgoing city command goes through this one object, built from a CityLogger on
			// CommandsLog and a CityProxy on Session.
			_city = new CityTee(new CityLogger(CommandsLog), new CityProxy(Session, ObjectId.None));
			// Model event handlers are attached in UserUpdated, each time the mediator raises that
			// event, and not here.
			mediator.UserUpdated += UserUpdated;
			// Incoming city events registered under handler id 16 reach this class's ICityEvents
			// methods, alongside a logger on CommandsLog.
			Session.ListenHandler(16, new CityEventsHandler(new CityEventsTee(new CityEventsLogger(CommandsLog), this), _log));
		}
		//---------------------------------------------------------------------------------
		public DateTime Now { get {return User.City.Now;} }
		/// <summary>
		/// Hides base.Config. This returns the city's own config, while base.Config is the source
		/// whose Updated event is handled in ConfigUpdated.
		/// </summary>
		public BelriNex.Model.Config.Config Config { get { return User.City.Config; } }
		public Building Building(int index) {
			return User.City.Buildings[index];
		}
		//-----------------------------------------------------------------------------------
		public void ClearRecentDefences() {
			// Nothing is sent unless ClearOfflineEvents reports true.
			if (User.ClearOfflineEvents()) {
				_city.ClearRecentDefences(PushCommand());
			}
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply Rename(string name, bool doIt) {
			// With doIt false, nothing is sent or logged and the reply is returned as is, so
			// callers can test a request first. The same shape repeats in the methods below.
			ChangeCityReply reply = CityActions.Rename(User, name, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					// PushCommand runs as the argument is evaluated, so the user is completed to
					// Now and the serial is queued before the proxy call.
					_city.Rename(PushCommand(), name);
				} else {
					_log.Error("Invalid rename request: {0} => {1}", name, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply ChangeCountry(int country, bool doIt) {
			ChangeCityReply reply = CityActions.ChangeCountry(User, country, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.ChangeCountry(PushCommand(), country);
				} else {
					_log.Error("Invalid change country request: {0} => {1}", country, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply Build(BuildingDescription description, FVector p, Rotation rotation, bool doIt = true) {
			WorkerBuilding worker;
			// The worker out value is used only after a successful real build, and only when it is
			// non-null.
			ChangeCityReply reply = BuildingActions.Build(User, description, p, rotation, doIt, out worker);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Build(PushCommand(), description.Id, p, rotation);
					if (worker != null) Notification.Schedule(worker);
				} else {
					_log.Error("Invalid build request: {0}, {1}, {2} => {3}", description, p, rotation, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply ImmediateBuild(int workerIndex, bool doIt = true) {
			IWorker worker;
			ChangeCityReply reply = BuildingActions.ImmediateBuild(User, workerIndex, doIt, out worker);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.ImmediateBuild(PushCommand(), workerIndex);
					// A worker that does not implement INotification makes the cast yield null,
					// and then no notification is cancelled.
					INotification notification = worker as INotification;
					if (notification != null) Notification.Cancel(notification);
				} else {
					_log.Error("Invalid immediate complete: {0}, {1}", workerIndex, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply Move(int index, FVector p, Rotation rotation, bool doIt) {
			ChangeCityReply reply = BuildingActions.Move(User, index, p, rotation, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Move(PushCommand(), index, p, rotation);
				} else {
					_log.Error("Invalid move request: {0}, {1}, {2} => {3}", index, p, rotation, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply Collect(int index, bool doIt = true) {
			ChangeCityReply reply = BuildingActions.Collect(User, index, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Collect(PushCommand(), index);
				} else {
					_log.Error("Invalid collect request: {0} => {1}", index, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply Upgrade(int index, bool doIt = true) {
			WorkerBuilding worker;
			ChangeCityReply reply = BuildingActions.Upgrade(User, index, doIt, out worker);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Upgrade(PushCommand(), index);
					if (worker != null) Notification.Schedule(worker);
				} else {
					_log.Error("Invalid upgrade request: {0} => {1}", index, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply Produce(int index, IWeaponDescription description, int count, bool doIt = false) {
			// The producer state is read before BuildingActions.Produce runs, so the command
			// carries the state as it was before the change. The cast throws if the building is
			// not a ProducerBuilding.
			ProducerState state = ((ProducerBuilding)User.City.Buildings[index]).State;
			int unitCapacityMoved;
			ChangeCityReply reply = BuildingActions.Produce(User, index, description.Id, count, out unitCapacityMoved, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Produce(PushCommand(), index, description.Id, count, state);
					// Refreshes the pending ready notification for the produced weapon's type.
					UpdateWeaponReadyNotification(description.Type);
				} else {
					_log.Error("Invalid produce request: {0}, {1}, {2} => {3}", index, description, count, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply Dequeue(int index, int unitIndex, int count, bool doIt = false) {
			ProducerBuilding building = (ProducerBuilding)User.City.Buildings[index];
			// As in Produce, the state is captured before the dequeue changes it.
			ProducerState state = building.State;
			int unitCapacityMoved, capacityLeft;
			ChangeCityReply reply = BuildingActions.Dequeue(User, index, unitIndex, count, out unitCapacityMoved, out capacityLeft, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Dequeue(PushCommand(), index, unitIndex, count, state);
					// The notification type comes from the building's ProduceType, not from the
					// dequeued unit.
					UpdateWeaponReadyNotification(building.ProduceType);
				} else {
					_log.Error("Invalid dequeue unit request: {0}, {1}, {2} => {3}", index, unitIndex, count, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply DestroyWeapon(Weapon weapon, bool clan = false, bool doIt = true) {
			ChangeCityReply reply = CityActions.DestroyWeapon(User, weapon, clan, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.DestroyWeapon(PushCommand(), weapon, clan);
					UpdateWeaponReadyNotification(weapon.Type);
				} else {
					_log.Error("Invalid destroy weapon request: {0} => {1}", weapon, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply Research(int index, WeaponType type, int id, bool doIt) {
			DateTime finishTime;
			ChangeCityReply reply = BuildingActions.Research(User, index, type, id, doIt, out finishTime);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Research(PushCommand(), index, type, id);
					Notification.Schedule(new ResearchNotification(type, id, finishTime));
				} else {
					_log.Error("Invalid research request: {0}, {1}, {2} => {3}", index, type, id, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply ImmediateComplete(int index, bool doIt = true) {
			// The building is inspected before completion. state stays at its default when the
			// building is not a producer, and laboratory is null when it is not a laboratory.
			Building building = User.City.Buildings[index];
			ProducerBuilding producer = building as ProducerBuilding;
			LaboratoryBuilding laboratory = building as LaboratoryBuilding;
			ProducerState state = producer == null ? default(ProducerState) : producer.State;
			ChangeCityReply reply = BuildingActions.ImmediateComplete(User, index, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					// Built from the same three fields Research uses for its ResearchNotification,
					// so it can cancel that notification. It runs before the command is pushed.
					if (laboratory != null) Notification.Cancel(new ResearchNotification(laboratory.ResearchType, laboratory.ResearchId, laboratory.FinishTime));
					_city.ImmediateComplete(PushCommand(), index, state);
					if (producer != null) UpdateWeaponReadyNotification(producer.ProduceType);
				} else {
					_log.Error("Invalid immediate produce: {0} => {1}", index, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply Boost(int index, bool reuse, bool doIt = true) {
			ChangeCityReply reply = BuildingActions.Boost(User, index, reuse, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Boost(PushCommand(), index, reuse);
				} else {
					_log.Error("Invalid boost: {0} => {1}", index, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply BoostAll(BuildingDescription description, out Cost cost, bool doIt = true) {
			// cost is filled by BoostAll whether or not doIt is set, so a dry run can show the
			// price.
			ChangeCityReply reply = BuildingActions.BoostAll(User, description, out cost, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.BoostAll(PushCommand(), description.Id);
				} else {
					_log.Error("Invalid boost: {0} => {1}", description, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply BuyResource(int count, ResourceId resource, bool featured = false, bool doIt = true) {
			ChangeCityReply reply = CityActions.BuyResource(User, count, resource, featured, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.BuyResource(PushCommand(), resource, count, featured);
				} else {
					_log.Error("Invalid buy resource: {0}, {1}, {2} => {3}", count, resource, featured, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply BuyShield(TimeSpan length, bool doIt) {
			ChangeCityReply reply = CityActions.BuyShield(User, length, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.BuyShield(PushCommand(), length);
					// Scheduled from User.Shield as read after the purchase.
					Notification.Schedule(new SimpleNotification(NotificationType.Shield, User.Shield));
				} else {
					_log.Error("Invalid buy shield: {0} => {1}", length, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply Cancel(int workerIndex, bool doIt = true) {
			// Read before BuildingActions.Cancel runs, so the cancelled notification matches the
			// worker as it was. Workers that are not WorkerBuilding give null, and nothing is
			// cancelled.
			WorkerBuilding worker = User.City.Workers[workerIndex] as WorkerBuilding;
			ChangeCityReply reply = BuildingActions.Cancel(User, workerIndex, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.Cancel(PushCommand(), workerIndex);
					if (worker != null) Notification.Cancel(worker);
				} else {
					_log.Error("Invalid cancel: {0} => {1}", workerIndex, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply ReloadTrap(int index, out Cost cost, bool doIt = true) {
			ChangeCityReply reply = BuildingActions.ReloadTrap(User, index, out cost, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.ReloadTrap(PushCommand(), index);
				} else {
					_log.Error("Invalid reload trap: {0}, {1}", index, reply);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply CollectGraves(bool doIt) {
			// Starts at -1 and is passed by ref. Whatever CollectGraves leaves in it is sent on
			// success, or logged on failure.
			int times = -1;
			ChangeCityReply reply = CityActions.CollectGraves(User, ref times, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.CollectGraves(PushCommand(), times);
				} else {
					_log.Error("Invalid collect graves: {0}, {1}", reply, times);
				}
			}
			return reply;
		}
		//-----------------------------------------------------------------------------------
		public ChangeCityReply RemoveObstacle(int index, bool doIt = true) {
			// Obstacle info is captured before the removal and sent with the command.
			var obstaclesInfo = CityActions.ObstaclesInfo(User);
			ChangeCityReply reply = CityActions.RemoveObstacle(User, index, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.RemoveObstacle(PushCommand(), index, obstaclesInfo);
				} else {
					_log.Error("Failed to remove obstacle {0}: {1}", index, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply CollectAchievement(AchievementId achievement, bool doIt) {
			// Achievements are validated by User.Achievements rather than by the action helpers.
			ChangeCityReply reply = User.Achievements.Collect(achievement, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.CollectAchievement(PushCommand(), achievement);
				} else {
					_log.Error("Failed to collect achievement {0}: {1}", achievement, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply ApplyLayout(int index, bool doIt) {
			ChangeCityReply reply = BuildingActions.ApplyLayout(User, index, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.ApplyLayout(PushCommand(), index);
				} else {
					_log.Error("Failed to apply layout {0}: {1}", index, reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply CollectClanWarReward(bool doIt) {
			ChangeCityReply reply = CityActions.CollectClanWarReward(User, doIt);
			if (doIt) {
				if (reply == ChangeCityReply.Success) {
					_city.CollectClanWarReward(PushCommand());
				} else {
					_log.Error("Failed to collect clan war reward: {0}", reply);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public void BuyGems(int count) {
			// No local validation. The command is pushed first, and the gems are then added with
			// reason BuyGems.
			_city.BuyGems(PushCommand(), count);
			User.City.Resources.Add(ResourceId.Gems, count, ResourceChangeReason.BuyGems);
		}
		//-----------------------------------------------------------------------------------
		public void UpdateLayout(int index, Layout layout) {
			// Pads the list with empty layouts until index exists. With Count 2 and index 4, three
			// layouts are added, giving Count 5, and slot 4 is then overwritten.
			while (index >= User.City.Layouts.Count) {
				User.City.Layouts.Add(new Layout());
			}
			User.City.Layouts[index] = layout;
			_city.UpdateLayout(PushCommand(), index, layout);
		}
		//---------------------------------------------------------------------------------
		public void Achieved(AchievementId achievement, int level) {
			// A failed level set only logs a warning; nothing is sent.
			ChangeCityReply reply = User.Achievements.ClientSetLevel(achievement, level);
			if (reply==ChangeCityReply.Success) {
				_city.Achieved(PushCommand(), achievement, level);
			} else {
				_log.Warn("Achieved failed: {0}, {1} => {2}", achievement, level, reply);
			}
		}
		//-----------------------------------------------------------------------------------
		public void RemoveTroops() {
			// Uses User.Now here, while RemoveSpells uses User.City.Now.
			DateTime now = User.Now;
			User.WatchAdSkipTime(now);
			// The hashed text is the user id, a space, and the tick count of now. It is MD5 hashed
			// over its UTF-8 bytes and sent together with now.
			string salt = $"{User.Id} {now.Ticks}";
			byte[] hash = Hashing.Md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt));
			_city.RemoveTroops(PushCommand(), now, hash);
			// Both unit and spell notifications are refreshed, since troop removal touches both.
			UpdateWeaponReadyNotification(WeaponType.Unit);
			UpdateWeaponReadyNotification(WeaponType.Spell);
		}
		//-----------------------------------------------------------------------------------
		public void RemoveSpells() {
			DateTime now = User.City.Now;
			User.WatchAdGiveGems(now);
			string salt = $"{User.Id} {now.Ticks}";
			byte[] hash = Hashing.Md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(salt));
			_city.RemoveSpells(PushCommand(), now, hash);
		}
		//-----------------------------------------------------------------------------------
		public void ChangeTowerMode(int index, int mode) {
			// An index that is not a tower is ignored silently. The action always runs with doIt
			// true, and a failed reply is neither sent nor logged.
			TowerBuilding tower = User.City.Buildings[index] as TowerBuilding;
			if (tower != null) {
				ChangeCityReply reply = BuildingActions.ChangeTowerMode(User, index, mode, true);
				if (reply == ChangeCityReply.Success) {
					_city.ChangeTowerMode(PushCommand(), index, mode);
				}
			}
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply GiveRobotsReward(int level, bool doIt) {
			// Checks Success before doIt, which gives the same result as the order used in the
			// other methods.
			var reply = User.GiveRobotsReward(level, doIt);
			if (reply == ChangeCityReply.Success) {
				if (doIt) {
					_city.GiveRobotsReward(PushCommand(), level);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply UpgradeWeaponOffer(WeaponType type, int weaponId, bool doIt = true) {
			var reply = User.UpgradeWeaponOffer(type, weaponId, doIt);
			if (reply == ChangeCityReply.Success) {
				if (doIt) {
					_city.UpgradeWeaponOffer(PushCommand(), type, weaponId);
				}
			}
			return reply;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply ResetShield() {
			// The reset is unconditional, and the method always returns Success.
			User.ResetShield();
			// The cancel uses User.Shield as it is after the reset.
			Notification.Cancel(new SimpleNotification(NotificationType.Shield, User.Shield));
			_city.ResetShield(PushCommand());
			return ChangeCityReply.Success;
		}
		//---------------------------------------------------------------------------------
		public ChangeCityReply ChangeHero(int index, int hero, int level) {
			// The cast throws if the building at index is not a HeroPlaceBuilding. The hero is set
			// locally before the server call.
			HeroPlaceBuilding heroBuilding = (HeroPlaceBuilding)City.Building(index);
			heroBuilding.Set(hero, level);
			// No header is passed here, so no serial is consumed, nothing is queued for
			// acknowledgement and collected ticks stay for the next command.
			_city.ChangeHero(index, hero, level);
			return ChangeCityReply.Success;
		}
		//---------------------------------------------------------------------------------
		public void OfferTransfer(string lastOfferId, DateTime offerLastStart) {
			// The local offer state is initialised from the client values before the same values
			// are sent.
			User.Offers.InitFromClient(User.Config.Shop, lastOfferId, offerLastStart);
			_city.OfferTransfer(PushCommand(), lastOfferId, offerLastStart);
		}
		//---------------------------------------------------------------------------------
		public void OfferStart(SpecialOffer offer) {
			User.Offers.SetByClient(offer, User.Now, User.Config.Shop);
			_city.OfferStart(PushCommand(), offer);
		}
		//---------------------------------------------------------------------------------
		public void ResetOffer(bool bought) {
			User.Offers.ResetOffer(User.Now, bought);
			_city.ResetOffer(PushCommand(), bought);
		}
		//---------------------------------------------------------------------------------
		internal void ChangeClan(ObjectId clan, ClanRank rank, DateTime warEnd) {
			// Changes only the local user; no command is sent.
			User.ChangeClan(clan, rank, warEnd);
		}
		//-----------------------------------------------------------------------------------
		internal void PrepareEnter(ref EnterData data) {
			// Tells the server the last serial issued. The ticks and pending queue are then
			// emptied, so acknowledgements after entering start from the next serial.
			data.LastCommand = _commandSerial;
			_ticks.Clear();
			_pendingCommands.Clear();
		}
		//-----------------------------------------------------------------------------------
		internal CommandHeader MakeCommand(int id) {
			// A DateTime.MinValue city clock means no city is loaded. This throws
			// NullReferenceException instead of sending a header.
			if (Now == DateTime.MinValue) {
				throw new NullReferenceException("command before city");
			}
			// Adds the current city time, so every header carries at least one tick. If the events
			// gave [t1, t2] and Now equals t2, the header holds [t1, t2]; a later Now t3 gives
			// [t1, t2, t3].
			AddTick();
			CommandHeader header = new CommandHeader { Command = id, Ticks = _ticks.ToArray() };
			// The array is a copy, so clearing the list starts collection for the next command
			// without touching the header.
			_ticks.Clear();
			return header;
		}
		//-----------------------------------------------------------------------------------
		private void ConfigUpdated(ConfigItemId configItemId) {
			// Looks up the updated item in base.Config and passes it to the user.
			User.UpdateConfigItem(base.Config.Config[configItemId]);
		}
		//-----------------------------------------------------------------------------------
		internal CommandHeader PushCommand() {
			// Completes timed work up to Now before the header is built, so any ticks added while
			// completing end up in this command's header.
			User.Complete(Now);
			int command = ++_commandSerial;
			// The wall-clock send time is kept so that Processed can pass it to
			// Mediator.Ping.External when the acknowledgement arrives.
			_pendingCommands.AddToBack(new KeyValuePair<int, DateTime>(command, DateTime.UtcNow));
			return MakeCommand(command);
		}
		//---------------------------------------------------------------------------------
		void ICityEvents.Processed(int command) {
			// An empty queue yields key 0, and serials issued here start at 11. Any
			// acknowledgement received with nothing pending therefore falls to the error branch.
			KeyValuePair<int, DateTime> expected = _pendingCommands.Count > 0 ?
				_pendingCommands[0] : new KeyValuePair<int, DateTime>(0, DateTime.MinValue);
			if (command == expected.Key) {
				// A match removes only the front entry, which enforces strictly ordered
				// acknowledgement.
				_pendingCommands.RemoveFromFront();
				Mediator.Ping.External(expected.Value);
			} else {
				if (command < 0) {
					// A negative value carries a failed ChangeCityReply, negated. For example, -3
					// is logged as reply value 3 together with the expected serial.
					_log.Error("Command failed: {0}, {1}, {2}", (ChangeCityReply)(-command), expected.Key, expected.Value);
				} else {
					_log.Error("Invalid processed command: {0}, expected: {1}, {2}", command, expected.Key, expected.Value);
				}
				// Every mismatch or failure ends the session, which keeps the local and server
				// states from drifting apart.
				Session.Disconnect();
			}
		}
		//---------------------------------------------------------------------------------
		void ICityEvents.ServerCity(String desc) {
			// Throws NullReferenceException if ServerCity was never called, since the callback is
			// still null.
			_serverCityCallback(desc);
		}
		//---------------------------------------------------------------------------------
		private void UpdateWeaponReadyNotification(WeaponType type) {
			DateTime readyTime = User.City.Weapons.ReadyTime(type);
			WeaponReadyNotification notification = new WeaponReadyNotification(type, readyTime);
			// DateTime.MaxValue means nothing of this type is pending. The pending slot is cleared
			// so a queued DoSchedule sends nothing, and the notification is cancelled right away.
			if (readyTime == DateTime.MaxValue) {
				_toSchedule[(int)type] = null;
				Notification.Cancel(notification);
			} else {
				_toSchedule[(int)type] = notification;
				// Only the first update in a window queues DoSchedule. Later updates only replace
				// the slot, so producing and then dequeuing within three seconds schedules a
				// single notification with the latest ready time.
				if (!_scheduled[(int)type]) {
					_scheduled[(int)type] = true;
					Mediator.Enqueue(delegate { DoSchedule(type); }, TimeSpan.FromSeconds(3));
				}
			}
		}
		//-----------------------------------------------------------------------------------
		private void DoSchedule(WeaponType type) {
			// The flag is cleared first, so the next update queues a fresh delayed call.
			_scheduled[(int)type] = false;
			WeaponReadyNotification? notification = _toSchedule[(int)type];
			// An empty slot means a cancel happened while waiting, and nothing is scheduled.
			if (notification.HasValue) Notification.Schedule(notification.Value);
			_toSchedule[(int)type] = null;
		}
		//---------------------------------------------------------------------------------
		private void UserUpdated() {
			// Handlers are attached on the city and quest collections current at this event.
			User.City.Buildings.Changed += BuildingChanged;
			User.City.Buildings.Unpaused += BuildingUnpaused;
			User.City.Obstacles.Removed += ObstacleRemoved;
			User.City.Obstacles.Added += ObstacleAdded;
			User.Pve.Quests.QuestTaken += QuestTaken;
		}

		/// <summary>
		/// Each of these model events records the current city time for the next command header.
		/// </summary>
		private void ObstacleAdded(Obstacle obj) {
			AddTick();
		}

		private void BuildingUnpaused(Building obj) {
			AddTick();
		}

		private void QuestTaken(int id) {
			AddTick();
		}

		private void ObstacleRemoved(Obstacle arg1, DateTime arg2, Cost arg3) {
			AddTick();
		}

		private void BuildingChanged(Building building, BuildingChangeReason reason) {
			// Only constructions record a tick; other change reasons are ignored.
			if (reason == BuildingChangeReason.Constructed) {
				AddTick();
			}
		}
		//---------------------------------------------------------------------------------
		private void AddTick() {
			// Only adjacent duplicates are dropped, so the same time can still appear again after
			// a different one.
			if (_ticks.Count == 0 || _ticks[_ticks.Count - 1] != Now) {
				_ticks.Add(Now);
			}
		}

		//-----------------------------------------------------------------------------------
		public void ServerCity(bool full, bool obstacles, Action<string> callback) {
			// Replaces any earlier callback; only the latest one runs when the server's ServerCity
			// event arrives.
			_serverCityCallback = callback;
			// Sent without a header, so it consumes no serial and expects no Processed
			// acknowledgement.
			_city.ServerCity(Now, full, obstacles);
		}
		//-----------------------------------------------------------------------------------
		internal void DoSendToReserve(int unitId) {
			// Goes through PushCommand like the public commands, but makes no local model change
			// here.
			_city.SendToReserve(PushCommand(), unitId);
		}
		//-----------------------------------------------------------------------------------
		internal void DoResetSendToReserve() {
			_city.ResetSendToReserve(PushCommand());
		}
	}
}
