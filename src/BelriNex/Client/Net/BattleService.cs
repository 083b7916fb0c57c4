/*
 * Runs the client side of one battle at a time. It asks the server for a PvP, war, revenge or
 * campaign attack, builds a local Battle when the server answers with a victim, ticks it, and
 * sends the recorded actions and the final result back. It also plays server replays and fake
 * battles built locally. The request id from NextRequestId links server answers to the current
 * request, and answers with another id, or that arrive mid-fight, are logged and dropped. After a
 * finish or cancel is sent, WaitingForFinish stays set until the Mediator reports the battle
 * released or the connection resets, and that runs the pending callbacks.
 */
using System;
using Client.Net;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using Model.Messages;
using Model.Types;
using BelriNex.Common.Net;
using BelriNex.Common.Net.RPC;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using Random = Common.Nexus.Random;

namespace BelriNex.Client.Net
{
	public class BattleService: BaseService, IBattleEvents
	{
		/// <summary>
		/// _requestIdGen only grows. _requestId holds the id of the pending request and is 0 when
		/// no request is pending.
		/// </summary>
		private int _requestIdGen;
		private int _requestId;
		/// <summary>
		/// The config captured when the request was made, so the battle starts under the config the
		/// request was sent with even if Config changes before the answer.
		/// </summary>
		private Config _requestConfig;
		/// <summary>
		/// Number of recorded actions already handed to the server. SendActions sends only the
		/// actions after this position.
		/// </summary>
		private int _sentPosition;
		private readonly ILogger _log;
		private readonly IBattle _battle;
		private bool _test;
		private Battle _lastBattle;
		private long? _messageId;
		/// <summary>
		/// The battle whose profile replay is awaited, or ObjectId.None when none is awaited.
		/// </summary>
		private ObjectId _waitingReplay;
		private Action _onRelease;
		public Action OnFinishAction;
		private bool _shipArmy;
		private bool _subscribedToClanInfo;

		internal BattleService(Mediator mediator): base(mediator)
		{
			_log = LogFactory.GetClassLogger(typeof(BattleService));
			mediator.BattleReleased += BattleReleased;
			mediator.Session.Disconnected += ResetOnConnect;
			mediator.Entered += ResetOnConnect;
			// Outgoing battle commands go both to the commands log and to the server proxy.
			_battle = new BattleTee(new BattleLogger(CommandsLog), new BattleProxy(Session, ObjectId.None));
			// Incoming battle events are logged first and then delivered to this service's
			// IBattleEvents methods.
			Session.ListenHandler((int) S2CCode.Battle, new BattleEventsHandler(new BattleEventsTee(new BattleEventsLogger(CommandsLog), this), _log));
			Config.OldConfigsUpdated += OldConfigsUpdated;
		}

		public Battle Battle { get; private set; }
		public ObjectId BattleId { get; private set; }

		public event Action<Battle, bool> VictimFound;
		public event Action<AttackResult> AttackFailed;
		public event Action<Battle> ReplayReceived;
		public event Action BattleStopped;

		public bool Fighting { get { return Battle != null && !Battle.Stopped; } }
		public DateTime RequestTime { get; private set; }
		public CampaignLevel Level { get; private set; }
		public bool WaitingForFinish { get; private set; }

		public bool HasRequest { get { return _requestId != 0; } }
		public bool HasBattle { get { return HasRequest || Battle != null; } }

		/// <summary>
		/// On disconnect or re-enter, the pending OnFinishAction is dropped without running, while
		/// _onRelease still runs if a finish or cancel was being awaited.
		/// </summary>
		private void ResetOnConnect()
		{
			var waiting = WaitingForFinish;
			WaitingForFinish = false;
			OnFinishAction = null;
			if (waiting && _onRelease != null) {
				_onRelease();
			}
			_onRelease = null;
		}

		/// <summary>
		/// Unlike ResetOnConnect, this runs OnFinishAction. _onRelease runs only if a finish or
		/// cancel was awaited. Both are cleared afterwards, so each registration fires at most
		/// once.
		/// </summary>
		private void BattleReleased()
		{
			var waiting = WaitingForFinish;
			WaitingForFinish = false;
			if (OnFinishAction != null) {
				OnFinishAction();
				OnFinishAction = null;
			}
			if (waiting && _onRelease != null) {
				_onRelease();
			}
			_onRelease = null;
		}

		/// <summary>
		/// Only a war attack sends victimId; a revenge sends its message id and ObjectId.None. With
		/// doIt false, the check result is returned and nothing is sent. The reply arrives later
		/// through Victim or AttackFailed.
		/// </summary>
		public AttackResult Attack(bool doIt, ObjectId victimId = default(ObjectId), bool war = false, long? messageId = null)
		{
			// These warnings are logged only and do not block the attack.
			if (war || messageId != null) {
				if (_requestId != 0) {
					_log.Warn("already have request id!");
				}
				if (!victimId.Valid) {
					_log.Warn("Revenge to invalid user: {0}", victimId);
				}
			}
			var result = CityActions.PrepareAttack(City.User, war || messageId != null, false, doIt);
			if (doIt) {
				if (result == AttackResult.Success) {
					// A null Level marks a non-campaign attack. SendFinish reads it to decide
					// whether to update campaign progress.
					Level = null;
					_messageId = messageId;
					_shipArmy = false;
					var weapons = Attacker.MakeWeapons(User.City.Buildings, User.City.Weapons, User.City.Research, null, false);
					UserProxy.Attack(City.MakeCommand(NextRequestId()), 10, messageId == null ? 0 : messageId.Value, war ? victimId : ObjectId.None, weapons);
				} else {
					_log.Warn("Attack failed: {0}", result);
				}
			}
			return result;
		}

		public AttackResult PveAttack(CampaignLevel level, bool shipArmy, bool doIt)
		{
			if (_requestId != 0) {
				_log.Warn("already have request id!");
			}
			CampaignLevelStatus status;
			var result = User.Pve.CheckAttack(level, shipArmy, out status, false);
			if (doIt) {
				if (result == AttackResult.Success) {
					Level = level;
					_messageId = null;
					_shipArmy = shipArmy;
					var weapons = Attacker.MakeWeapons(User.City.Buildings, User.City.Weapons, User.City.Research, shipArmy ? User.Pve.Map.Ship.Units : null, shipArmy);
					UserProxy.PveAttack(City.MakeCommand(NextRequestId()), 10, level.Campaign.Id, level.Id, shipArmy, weapons);
				} else {
					_log.Error("Pve attack {0} failed: {1}", level, result);
				}
			}
			return result;
		}

		public FVector FakeReplay()
		{
			return FakeReplay(1, new[] { new Weapon(WeaponType.Unit, 10, 1, 2) }, 15);
		}

		public Battle CreateFakeBattle(int level, Weapon[] weapons, BattleMode mode, FakeSetting fakeSetting = FakeSetting.None)
		{
			var setting = new Victim {
				HqLevel = User.City.Buildings.HqLevel()
			};
			var battle = new Battle(new ObjectId(513, level), BattleSerialization, Config.Config, LogFactory, mode) {
				Attacker = { Weapons = weapons, ClanUnits = Weapon.EmptyWeapons },
				Defender = DefenderUtils.Make(User.CreateInfo(), 1, setting, User.City, Weapon.EmptyWeapons, User.City.Resources.Value, 0, false),
				Campaign = 0,
				FakeLevel = level,
				FakeSetting = fakeSetting,
				Summary = { ConfigHashes = Config.Config.Hashes }
			};
			return battle;
		}

		/// <summary>
		/// Builds a scripted replay. The place nearest the turret becomes the entry side, and each
		/// weapon's units are dropped one by one, counting back from TotalTicks.
		/// </summary>
		public FVector FakeReplay(int level, Weapon[] weapons, int pause = 5)
		{
			if (_requestId != 0) {
				_log.Warn("Already have request id!");
			}
			var battle = CreateFakeBattle(level, weapons, BattleMode.Replay);
			var position = GetTutorialTurretPosition();
			var places = new[] {
				new FVector(43f, 21f), new FVector(1f, 21f), new FVector(21f, 43f), new FVector(21f, 1f),
				new FVector(43f, 23f), new FVector(1f, 23f), new FVector(23f, 43f), new FVector(23f, 1f)
			};

			var flag = 0;
			// Only the first four places are compared, so flag ends in the range 0..3. The other
			// places are reached through the index offset in the loop below.
			for (var i = 1; i < 4; i++) {
				if (position.SDistanceTo256(places[flag]) > position.SDistanceTo256(places[i])) {
					flag = i;
				}
			}

			var ticksLeft = 0;
			var playersPos = 0;
			foreach (var ticks in weapons) {
				for (var i = 0; i != ticks.Count; i++) {
					// Example with pause 5, flag 1 and one weapon of Count 2: units land at
					// TotalTicks and TotalTicks-5 at place indices 1 and 5. ticksLeft then becomes
					// 10+15=25, so the next weapon starts at TotalTicks-25 and shifts its places
					// by one.
					battle.Actions.WriteUnit(battle.TotalTicks - ticksLeft, playersPos, places[(i * 4 + flag + playersPos)%places.Length].Rand((FInt)0.8f, SimpleRandom.Instance));
					ticksLeft += pause;
				}
				ticksLeft += pause * 3;
				playersPos++;
			}
			battle.Actions.WriteStop();

			battle.Init();

			PlayFakeBattle(battle);
			return places[flag];
		}

		public void PlayFakeBattle(Battle battle)
		{
			battle.Mode = BattleMode.Replay;
			Battle = battle;
			// The readiness check is queued through the Mediator instead of running immediately.
			Mediator.Enqueue(CheckReplayReady);
		}

		public FVector GetTutorialTurretPosition()
		{
			var turret = User.City.Buildings.FindByDescripitionId(12);
			return turret.Position;
		}

		/// <summary>
		/// Makes the same entry-place choice as FakeReplay, without building a battle.
		/// </summary>
		public FVector GetTutorialRobotsPosition()
		{
			var position = GetTutorialTurretPosition();
			var places = new[] {
				new FVector(43f, 21f), new FVector(1f, 21f), new FVector(21f, 43f), new FVector(21f, 1f),
				new FVector(43f, 23f), new FVector(1f, 23f), new FVector(23f, 43f), new FVector(23f, 1f)
			};

			var flag = 0;
			for (var i = 1; i < 4; i++) {
				if (position.SDistanceTo256(places[flag]) > position.SDistanceTo256(places[i])) {
					flag = i;
				}
			}
			return places[flag];
		}

		/// <summary>
		/// The answer is handled only while it still matches _waitingReplay. A later Attack,
		/// PveAttack or Close clears that value, so a stale profile is ignored.
		/// </summary>
		public void Replay(ObjectId battleId)
		{
			if (_requestId != 0) {
				_log.Warn("Already have request id!");
			}
			_waitingReplay = battleId;
			Info.RequestBattleProfile(battleId, battle => {
				HandleBattleReplay(battleId, battle);
			});
		}

		/// <summary>
		/// Expects Battle to have been set, for example by VictimFound. For a real battle it resets
		/// the sent-action position and notifies the server. For a revenge it also marks the
		/// defence message Revenged and writes the entry back into the list.
		/// </summary>
		public void Start()
		{
			Battle.Start();
			if (Battle.Mode == BattleMode.Battle) {
				if (!Battle.Pve && !Battle.War) {
					User.PvpStarted();
				}
				_sentPosition = 0;
				SendStart();
				if (_messageId != null) {
					var i = Mail.Defences.IndexOf(_messageId.Value);
					if (i >= 0) {
						var message = Mail.Defences[i];
						var bse = message.Body as BattleSummaryEx;
						if (bse != null) {
							bse.Flags |= BattleFlags.Revenged;
							Mail.Defences[i] = message;
						}
					}
				}
			}
		}

		public void Stop()
		{
			if (Battle.Mode == BattleMode.Battle) {
				Battle.ShouldStop();
			}
		}

		/// <summary>
		/// Returns true only when a cancel was actually sent; onRelease then runs once the battle
		/// is released. With no pending request, the short-circuit sends nothing.
		/// </summary>
		public bool Close(Action onRelease)
		{
			_waitingReplay = ObjectId.None;
			// In test mode a real battle is kept as a replay, with current config hashes, for
			// ReplayLastBattle.
			if (_test && Battle != null && Battle.Mode == BattleMode.Battle) {
				_lastBattle = Battle;
				_lastBattle.Mode = BattleMode.Replay;
				_lastBattle.Summary.ConfigHashes = Config.Config.Hashes;
			}
			Battle = null;
			return _requestId != 0 && SendCancel(onRelease);
		}

		public bool Tick()
		{
			if (!Fighting) {
				return false;
			}
			var ticking = Battle.Tick();
			// Every time TicksLeft is a multiple of 128 (for example 1024, then 896), an idle
			// entry is recorded and the new actions are sent, so the server receives the recording
			// in chunks.
			if (Battle.Mode == BattleMode.Battle && (Battle.TicksLeft & 127) == 0) {
				if (ticking && Battle.Recording) {
					Battle.Actions.WriteIdle(Battle.TicksLeft);
				}
				SendActions();
			}
			// The tick that ends the battle also runs DoStop.
			if (!ticking) {
				DoStop();
			}
			return ticking;
		}

		public void Test(Attacker attacker, Defender defender, int level, int fakeLevel, FakeSetting fakeSetting = FakeSetting.None, bool callListener = true)
		{
			// A test battle gets a random id, and its start, actions and finish are never sent to
			// the server.
			BattleId = new ObjectId(1, Random.Next());
			StartBattle(attacker, defender, Config.Config, level, 1, fakeLevel, fakeSetting, true, callListener);
		}

		internal int NextRequestId()
		{
			_waitingReplay = ObjectId.None;
			_requestConfig = Config.Config;
			_requestId = ++_requestIdGen;
			RequestTime = DateTime.UtcNow;
			return _requestId;
		}

		internal void PrepareEnter(ref EnterData data)
		{
			data.Battle = ObjectId.None;
		}

		void IBattleEvents.Victim(int requestId, ObjectId id, uint hash, Attacker attacker, Defender defender, ClanInfo defenderClan, int campaign, int level)
		{
			// The info is cached before the checks below, so it is kept even when the event is
			// then ignored.
			if (defender.Info.Valid()) {
				Info.User.Upsert(defender.Info);
			}
			if (defenderClan.Valid()) {
				Info.Clan.Upsert(defenderClan);
			}
			if (Fighting) {
				_log.Warn("Victim found when battle is active");
				return;
			}
			if (_requestId != requestId) {
				_log.Warn("received victim with wrong requestid");
				return;
			}
			BattleId = id;
			_log.Debug("Victim found: {0}", id);
			// A hash mismatch is only logged; the battle still starts with the request's config.
			if (hash != (_requestConfig.DataHash ^ _requestConfig.Campaign.DataHash)) {
				_log.Error("Invalid config hash: {0} vs {1}", hash, _requestConfig.DataHash);
			}
			StartBattle(attacker, defender, _requestConfig, campaign, level, 0, FakeSetting.None, false, true);
		}

		private void StartBattle(Attacker attacker, Defender defender, Config config, int campaign, int level, int fakeLevel, FakeSetting fakeSetting, bool test, bool callListener)
		{
			_test = test;
			Battle = new Battle(BattleId, BattleSerialization, config, LogFactory, BattleMode.Battle) {
				Attacker = attacker,
				Defender = defender,
				Campaign = campaign,
				Level = level,
				FakeLevel = fakeLevel,
				FakeSetting = fakeSetting,
				Test = test
			};
			Battle.Init();
			if (callListener && VictimFound != null) {
				VictimFound(Battle, _messageId != null);
			}
		}

		/// <summary>
		/// Clears the pending request so that a new attack can be made.
		/// </summary>
		void IBattleEvents.AttackFailed(int requestId, AttackResult result)
		{
			if (Fighting) {
				_log.Warn("AttackFailed when battle is active");
				return;
			}
			if (_requestId != requestId) {
				_log.Warn("Received AttackFailed with wrong requestid");
				return;
			}
			_requestId = 0;
			Battle = null;
			_log.Warn("Failed to find victim: {0}", result);
			if (AttackFailed != null) {
				AttackFailed(result);
			}
		}

		private void HandleBattleReplay(ObjectId id, Battle battle)
		{
			if (id != _waitingReplay) {
				return;
			}
			Battle = battle;
			// If the defender has a clan, its info is fetched, and ClanInfoReceived retries the
			// replay when the info arrives. The handler is subscribed only once.
			if (battle.Defender.Info.Clan.Valid) {
				if (!_subscribedToClanInfo) {
					Info.Clan.Updated += ClanInfoReceived;
					_subscribedToClanInfo = true;
				}
				Info.Clan.Fetch(battle.Defender.Info.Clan);
			}
			CheckReplayReady();
		}

		/// <summary>
		/// A replay is shown only after the config for its recorded hashes exists and the
		/// defender's clan info, if any, is cached. Otherwise ClanInfoReceived or OldConfigsUpdated
		/// call this again while _waitingReplay is set.
		/// </summary>
		private void CheckReplayReady()
		{
			var config = Config.MakeConfig(Battle.Summary.ConfigHashes);
			if (config != null) {
				var ready = !Battle.Defender.Info.Clan.Valid || Info.Clan.Has(Battle.Defender.Info.Clan);
				if (ready) {
					Battle.UpdateConfig(config.Value);
					// A non-test replay with no valid defender is shown as campaign 1, level 1.
					if (!Battle.Defender.Id.Valid && !_test) {
						Battle.Campaign = 1;
						Battle.Level = 1;
					}
					if (ReplayReceived != null) {
						ReplayReceived(Battle);
					}
					_waitingReplay = ObjectId.None;
				}
			}
		}

		private void ClanInfoReceived(ObjectId objectId, ClanInfo clanInfo)
		{
			if (_waitingReplay.Valid && Battle != null) {
				CheckReplayReady();
			}
		}

		private void OldConfigsUpdated()
		{
			if (_waitingReplay.Valid && Battle != null) {
				CheckReplayReady();
			}
		}

		private void SendActions()
		{
			var actions = Battle.Actions.ActionsAfter(_sentPosition);
			if (actions.Count >= 0) {
				if (!_test) {
					_battle.Actions(actions);
				}
				_sentPosition += actions.Count;
			}
		}

		/// <summary>
		/// For a real battle this applies the result to the user, schedules a war-end notification
		/// when stars were won during a running clan war, and sends the last actions and then the
		/// finish. A fake level 1 battle instead turns its damage into graves, both locally and on
		/// the server.
		/// </summary>
		private void DoStop()
		{
			if (Battle.Mode == BattleMode.Battle) {
				var battleDamage = Battle.MakeDamage();
				User.AttackDone(Battle.Summary, battleDamage, Battle.Pve, Mediator.Editor == null, _shipArmy);
				if (Battle.War && Battle.Summary.Stars > 0 && Mediator.Clan.WarNow) {
					Mediator.Notification.Schedule(new SimpleNotification(NotificationType.ClanWarEnd, Mediator.Clan.War.End));
				}
				User.Complete(User.Now);
				SendActions();
				SendFinish(battleDamage);
			} else if (Battle.FakeLevel == 1) {
				var graves = Battle.MakeDamage().Graves;
				User.City.Obstacles.AddGraves(graves, true);
				Mediator.UserProxy.AddGraves(graves);
			}
			if (BattleStopped != null) {
				BattleStopped();
			}
		}

		private void SendStart()
		{
			if (!_test) {
				_battle.Start();
			}
		}

		/// <summary>
		/// In test mode nothing is sent, but the request id is still cleared. Campaign status is
		/// updated locally right after the result is sent.
		/// </summary>
		private void SendFinish(BattleDamage damage)
		{
			if (_requestId == 0 && !_test) {
				_log.Warn("Finish when requestId 0");
				return;
			}
			if (!_test) {
				var result = new BattleResult {
					Header = City.MakeCommand(_requestId),
					Summary = Battle.Summary,
					Damage = damage,
					UsedDefenceUnits = Battle.UsedDefenceUnits
				};
				_battle.Finish(result);
				WaitingForFinish = true;
				if (Level != null) {
					User.Pve.UpdateLevelStatus(Level.Campaign.Id, Level.Id, Battle.Summary.Stars, Battle.Summary.Resources);
				}
			}
			_requestId = 0;
		}

		/// <summary>
		/// Without an active session the request is simply dropped: no cancel is sent, onRelease is
		/// not kept and false is returned.
		/// </summary>
		private bool SendCancel(Action onRelease)
		{
			if (_requestId == 0 && !_test) {
				_log.Warn("Cancel when requestId 0");
				return false;
			}
			var result = false;
			if (!Mediator.Session.Active) {
				DebugLog.Log.Info("cancel when no connection. Don't send cancel to server");
			} else if (!_test) {
				UserProxy.CancelAttack(_requestId);
				WaitingForFinish = true;
				_onRelease = onRelease;
				result = true;
			}
			_requestId = 0;
			return result;
		}

		/// <summary>
		/// Plays the battle that Close saved in test mode, and returns false if there is none.
		/// </summary>
		public bool ReplayLastBattle(int fakeLevel = -1)
		{
			if (_lastBattle != null) {
				PlayFakeBattle(_lastBattle);
				return true;
			}
			return false;
		}
	}
}
