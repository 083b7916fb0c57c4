/*
 * Runs one deterministic, tick-based raid between an attacker's weapons and a defender's
 * buildings, either live (Battle mode, recording every deployment into Actions) or replaying
 * recorded actions. Callers construct it, call Init to build objects and seed the random
 * generator, call Start to begin the clock, then call Tick until it returns false. DoUseUnit
 * validates and spawns units or spells, and Objs and Nav advance the world each tick. Removals of
 * defender buildings award stars and update damage. Complete then fills Summary with damage, used
 * units, killed clan defenders, rating changes and league bonus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using Common.Geometry;
using Common.Objects;
using Common.Nexus;
using BelriNex.Model.User;
using BelriNex.Model.Battle.pathf;

namespace BelriNex.Model.Battle
{
	public class Battle: global::Model.Types.IObject
	{
		public static Dictionary<int, int> DebugPoints = new Dictionary<int, int>();

		/// <summary>
		/// At 50 ms per tick there are 20 ticks per second, and Second2Tick and Tick2Second convert
		/// between seconds and ticks as floats.
		/// </summary>
		public const int TickMilliseconds = 50;
		public const int TicksInSecond = 1000 / TickMilliseconds;
		public const float Second2Tick = (float)TicksInSecond;
		public const float Tick2Second = 1f / Second2Tick;

		public const int MinLogicVersion = 10;
		public const int LogicVersion = 10;

		public readonly BattleActions Actions = new BattleActions();
		public readonly ModifiedBlocks<Battle> Modified;

		public BattleMode Mode;
		public int FakeLevel;
		public FakeSetting FakeSetting;

		public readonly ObjectId Id;
		public Attacker Attacker;
		public BelriNex.Model.Config.Defender Defender;


		public int Campaign;
		public int Level;
		/// <summary>
		/// TicksLeft value at or below which Tick completes the battle; Init sets it to 0, so a
		/// battle otherwise ends once the clock reaches zero.
		/// </summary>
		private int _stopTick = int.MaxValue;
		internal int RandSeed;

		public bool Test;

		private int _defendersOnStart;
		private Resources _availableResources;

		internal ILogger Log;

		public int[] KilledDefenders;
		private int _useClanDefender = -1;
		private FVector _useClanDefenderPos;

		internal int DestroyedBuildings;

		private List<BattleBuilding> _useHero;

		private List<string> resdebug = new List<string>();

		public Action OnErrorCallback;

		public Battle(ObjectId id, BattleSerialization serialization, Config.Config config, LogMaker.Factory logFactory, BattleMode mode)
		{
			Log = logFactory == null ? null : LogMaker.GetClassLogger(logFactory, typeof(Battle));
			Id = id;
			// The seed comes from the battle id, so every Init of the same battle starts the same
			// random sequence.
			RandSeed = (int) Id.Lo;
			Stopped = true;
			Mode = mode;
			Modified = new ModifiedBlocks<Battle>(this, serialization);
			Config = config;
            Summary = new Types.BattleSummary
            {
                LogicVersion = LogicVersion
            };
			_availableResources = new Resources();
			UsedDefenceUnits = null;
		}

		public int TotalTicks
		{
			// PvE battles last 30 minutes (30*60*1000/50 = 36000 ticks) and PvP battles last 3
			// minutes (3600 ticks).
			get { return (Pve ? 30 : 3) * 60 * 1000 / Battle.TickMilliseconds; }
		}

		public int TicksLeft { get; private set; }

		public int CurrentTick
		{
			// Counts up from 0 as TicksLeft counts down after Start.
			get { return TotalTicks - TicksLeft; }
		}

		public Config.Config Config { get; private set; }

		public IBattleListener Listener { get; set; }

		public bool Stopped { get; private set; }

		public bool Fake { get { return FakeLevel > 0; } }

		public bool FirstFakeLevelAfterTutorial { get { return FakeLevel == 200; } }

		public int LastSpawnTick { get; private set; }

		public FInt MaxAttackerSpeed { get; private set; }

		public bool Recording
		{
			get { return Mode == BattleMode.Battle;  }
		}

        public int ClanWarPoints => Defender.ClanWarPoints;

        public bool War => ClanWarPoints > 0;

        public bool Pve => Campaign != 0;

		public int HqId
		{
			get { return Campaign == 0 ? 1 : Config.Campaign[Campaign].HqId; }
		}

		public Stars Stars { get; private set; }
        public BattleObjectsPack Objs { get; private set; }
        public BattleSpawnPoints SpawnPoints { get; private set; }

        public int DefeatRatingLoss
        {
            get
            {
                int defeatDelta;
                int tmp;

                Config.Raid.RatingChange(
                    Attacker.HqLevel, Attacker.Rating,
                    this.Defender.HqLevel, this.Defender.Info.Rating,
                    false,
                    0,
                    out defeatDelta, out tmp);

                return defeatDelta;
            }
        }

        public int VictoryRatingGain
        {
            get
            {
                int victoryDelta;
                int tmp;

                Config.Raid.RatingChange(
                    Attacker.HqLevel, Attacker.Rating,
                    this.Defender.HqLevel, this.Defender.Info.Rating,
                    Attacker.Revenge,
                    3, // stars
                    out victoryDelta, out tmp);

                return victoryDelta;
            }
        }

		public BattleSummary Summary { get; internal set; }

		public Weapon[] UsedDefenceUnits { get; private set; }

		public BattleWeapon[] Weapons { get; private set; }

		public Weapon[] ClanDefenders { get; private set; }

		public Resources AvailableResources { get { return _availableResources; } }

        public UnitNavigation Nav { get; private set; }

		public event Action<FVector> HittingWall;
		public event Action<BattleBuilding> OnBuildingDestroyed;
		public event Action<BattleUnit> OnUnitKilled;

		public int Logic { get { return Summary.LogicVersion; } set { Summary.LogicVersion = value; } }

		/// <summary>
		/// The copy shares the id, config, participants and logic version but none of the runtime
		/// state, so Init and Start must run on it before ticking; the logger is carried over after
		/// construction because no log factory is passed.
		/// </summary>
		public Battle Clone()
		{
            var res = new Battle(Id, (BattleSerialization) Modified.Serialization, Config, null, Mode)
            {
                Log = Log,
                Campaign = Campaign,
                Level = Level,
                FakeLevel = FakeLevel,
                FakeSetting = FakeSetting,
                Attacker = Attacker,
                Defender = Defender,
                Logic = Logic
            };
            res.UpdateConfig(Config);
			return res;
		}

		/// <summary>
		/// Must run before Start: it resets stars and damage counters, rebuilds weapons, clan
		/// defenders and battle objects from Attacker and Defender, and totals the defenders'
		/// resources.
		/// </summary>
		public void Init()
		{
			Stopped = true;
			_stopTick = 0;
			Stars = Stars.None;

			// Recreated from the fixed seed on every Init so that a replay draws the same numbers
			// as the live battle.
			Random = new SimpleRandom(RandSeed);

			Weapons = MakeWeapons();
			DestroyedBuildings = 0;

			// KilledDefenders runs parallel to ClanDefenders, one slot per clan unit; both are
			// empty when the defender has no clan units.
			ClanDefenders = new Weapon[Defender.ClanUnits != null ? Defender.ClanUnits.Length : 0];
			KilledDefenders = new int[ClanDefenders.Length];
			if (Defender.ClanUnits != null)
			{
				Array.Copy(Defender.ClanUnits, ClanDefenders, ClanDefenders.Length);
			}

            Objs = new BattleObjectsPack(this);
            Objs.Complete();
            SpawnPoints = new BattleSpawnPoints(this);

			// Baseline for damage percentage and the half-damage star.
			_defendersOnStart = Objs.GetDefenderImportantBuildingsCount();
			_availableResources.Clear();
			foreach (var b in Defender.Buildings)
				_availableResources += b.Resources;

			Summary.Clear();

			if (OnInit != null)
				OnInit();
		}

		/// <summary>
		/// Creates navigation, unstops the battle and sets the full clock; a replay also begins
		/// reading recorded actions here.
		/// </summary>
		public void Start()
		{
			Nav = new UnitNavigation(this);
			Stopped = false;
			TicksLeft = TotalTicks;
			if (Mode == BattleMode.Replay)
			{
				Actions.StartReading();
			}
		}

		public BattleActionResult UseWeapon(int index, FVector p, bool doIt)
		{
			if (Mode != BattleMode.Battle && !Fake)
			{
				Log.Error("UseWeapon not in Battle mode!");
				return BattleActionResult.UnknownAction;
			}

			return DoUseUnit(index, p, doIt);
		}

		/// <summary>
		/// Setting the stop tick to the current TicksLeft makes the next Tick complete the battle
		/// at once.
		/// </summary>
		public BattleActionResult ShouldStop()
		{
			_stopTick = TicksLeft;
			return BattleActionResult.Success;
		}

		public void UpdateConfig(Config.Config config)
		{
			Config = config;
			Summary.ConfigSigns = config.Signs;
            Summary.ConfigHashes = config.Hashes;
		}

		/// <summary>
		/// Advances one tick and returns whether the battle is still running; it returns false both
		/// when already stopped and on the tick that completes the battle.
		/// </summary>
		public bool Tick()
		{
			if (Stopped)
			{
				Log.Error("In tick when stopped");
				return false;
			}

			if (OnTick != null)
				OnTick();

			if (Mode == BattleMode.Replay)
			{
				Actions.DoActions(this);
			}

			// Completion is checked before the clock decrements, so the tick that reaches the stop
			// mark does no world update.
			if (_stopTick >= TicksLeft)
			{
				Complete();
				return !Stopped;
			}

			--TicksLeft;

			Nav.Tick();

			if (_useClanDefender >= 0)
				DoUseClanDefender();
			if (!_useHero.IsNullOrEmpty())
				DoUseHero();

			Objs.Tick();

			if (Mode == BattleMode.Replay)
			{
				// A replay ends when no attackers remain and nothing more can arrive (stock
				// exhausted for fake battles, no recorded add-unit actions otherwise), or when no
				// important defender buildings remain.
				if (Objs.HaveAttackers() == false && (Fake && !HasWeapons() || !Fake && !Actions.HasMoreAddUnits()) 
					|| Objs.GetDefenderImportantBuildingsCount() == 0)
				{
					// Stopping is scheduled 30 ticks (1.5 s) ahead rather than at once; Max keeps
					// an earlier or ShouldStop-set stop mark from being pushed later.
					_stopTick = Math.Max(_stopTick, TicksLeft - 30);
				}
			}
			else if (Mode != BattleMode.Replay)
			{
				// A live battle ends when time is up, every important building is gone, or no
				// damaging attacker is on the field and none is left to deploy.
				if (TicksLeft == 0 
					|| Objs.GetDefenderImportantBuildingsCount() == 0 
					|| (!Objs.HaveDamagingAttackers() && !HaveDamagingUnitsAvailable()))
				{
					_stopTick = Math.Max(_stopTick, TicksLeft - 30);
				}
			}

		    return !Stopped;
		}

		private bool HasWeapons()
		{
			for (int i = 0; i < Weapons.Length; ++i)
			{
				if (Weapons[i].Count > 0)
					return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Replays the whole battle synchronously, applying recorded actions before each tick, and
		/// returns the first non-Success action result if one occurs.
		/// </summary>
		public BattleActionResult ServerReplay()
		{
			var s = DateTime.UtcNow;
			Init();
			Start();
			Actions.StartReading();
			while (!Stopped)
			{
				var result = Actions.DoActions(this);
				if (result != BattleActionResult.Success)
				{
					return result;
				}
				Tick();
			}
			Log.Info("Replay ms: {0}", (DateTime.UtcNow - s).TotalMilliseconds);
			return BattleActionResult.Success;
		}
			
		public BattleDamage MakeDamage()
		{
			return Objs.MakeDamage();
		}

		/// <summary>
		/// Runs once when the stop mark is reached; it logs, stops, notifies, records the stop tick
		/// in live battles, then fills Summary.
		/// </summary>
		private void Complete()
		{
			// Calling Random.Next here consumes one value, which logs a fingerprint of the random
			// state at the end.
			Log.Info("Battle complete tick " + TicksLeft
				+ ". Random.Next=" + Random.Next()
				+ ". Resdebug=" + string.Join(", ", resdebug.ToArray()));
			Stopped = true;
			if (OnDone != null)
				OnDone();
			if (Recording)
			{
				Actions.WriteStop(TicksLeft);
			}

			// Whole-percent damage, e.g. 10 important buildings at start with 4 left gives
			// 6*100/10 = 60.
			Summary.Damage = (_defendersOnStart - Objs.GetDefenderImportantBuildingsCount()) * 100 / _defendersOnStart;
			UsedUnits(out Summary.UsedUnits, out Summary.ClanUnits);

			UsedDefenders();

			UpdateRating();

			// In a war battle that earned no stars, the attacker keeps no resources.
			if (War && Summary.Stars == 0)
			{
				Summary.Resources = new Resources();
			}
			
			Log.Info("Battle complete: rating change {0}, stars {1}, defender won {2}, defender rating {3}",
				Summary.AttackerRatingChange, Summary.Stars, Summary.DefenderWon, Defender.Info.Rating);
		}

		/// <summary>
		/// Reports each clan defender with its count replaced by how many of that defender were
		/// killed.
		/// </summary>
		private void UsedDefenders()
		{
			UsedDefenceUnits = new Weapon[ClanDefenders.Length];
			for (int i = 0; i < UsedDefenceUnits.Length; i++)
			{
				UsedDefenceUnits[i] = Defender.ClanUnits[i];
				UsedDefenceUnits[i].Count = KilledDefenders[i];
			}
		}

		/// <summary>
		/// PvE battles get an empty league bonus and no rating data; war battles skip rating
		/// changes and get a league bonus only with at least one star.
		/// </summary>
		private void UpdateRating()
		{
			Summary.LeagueBonus = new Resources();
			if (!Pve)
			{
				Summary.AttackerRating = Attacker.Rating;
				Summary.DefenderRating = Defender.Info.Rating;

				if (!War || Summary.Stars > 0)
				{
					if (!War)
					{
						Config.Raid.RatingChange(
                            Attacker.HqLevel, Summary.AttackerRating,
                            Defender.HqLevel, Summary.DefenderRating,
                            Attacker.Revenge,
							Summary.Stars,
                            out Summary.AttackerRatingChange, out Summary.DefenderRatingChange);
						FixNegativeRatingDelta(ref Summary.AttackerRatingChange, Attacker.Rating);
						FixNegativeRatingDelta(ref Summary.DefenderRatingChange, Defender.Info.Rating);
					}

				
					// The bonus is paid only when the defender's rating league plus 6 reaches at
					// least the attacker's league.
					if (Config.Raid.FindLeague(Defender.Info.Rating) + 6 >= Attacker.League)
					{
						var attackerLeague = Config.Raid.Leagues[Attacker.League];
						var defenderLeague = Config.Raid.Leagues[Defender.Info.League];
						const int maxPercent = 70;
						var g = 0;
						if (Summary.Damage > TicksInSecond)
						{
							// Bonus scales with damage capped at 70 percent, e.g. lower reward
							// 1000 and damage 50 gives 1000*50/70 = 714 gold and the same amount
							// of steam; damage of 20 or less pays nothing.
							g = Math.Min(defenderLeague.Reward, attackerLeague.Reward) * MathUtils.Clamp(Summary.Damage, TicksInSecond, maxPercent) / maxPercent;
						}
						Summary.LeagueBonus[ResourceId.Gold] = g;
						Summary.LeagueBonus[ResourceId.Steam] = g;
					}
				}
			}
		}

		/// <summary>
		/// Below the first league's minimum a loss is capped at rating/80+1, e.g. rating 400 with
		/// change -20 becomes -6; positive changes pass through, and the result never takes the
		/// rating below zero.
		/// </summary>
		public void FixNegativeRatingDelta(ref int change, int rating)
		{
			if (rating < Config.Raid.Leagues[1].Min)
			{
				change = -(Math.Min(-change, (rating / 80) + 1));
			}
			if (change + rating < 0)
			{
				change = -rating;
			}
		}

		internal void OnBattleObjectAdded(BattleObject obj)
		{
			if (Listener != null)
			{
				Listener.OnBattleObjectAdded(obj);
			}
		}

		/// <summary>
		/// Destroyed defender buildings update stars and damage and raise OnBuildingDestroyed;
		/// killed attacker units raise OnUnitKilled; the listener hears every removal.
		/// </summary>
		internal void OnBattleObjectRemoved(BattleObject obj)
		{
			if (obj.Side == BattleSide.Defender && obj is BattleBuilding)
			{
				CheckStarOnKill(obj);
				if (OnBuildingDestroyed != null)
					OnBuildingDestroyed((BattleBuilding)obj);
				++DestroyedBuildings;
			}
			else if (obj.Side == BattleSide.Attacker && obj is BattleUnit)
			{
				if (OnUnitKilled != null)
					OnUnitKilled((BattleUnit) obj);
			}
			if (Listener != null)
			{
				Listener.OnBattleObjectRemoved(obj);
			}
		}

		/// <summary>
		/// Stock is taken immediately, but the unit is spawned by DoUseClanDefender on the next
		/// Tick, which then resets the pending index to -1.
		/// </summary>
		internal void UseClanDefender(int index, FVector pos)
		{
			_useClanDefender = index;
			ClanDefenders[index].Count--;
			_useClanDefenderPos = pos;
		}
		
		private void DoUseClanDefender()
		{
			var weapon = ClanDefenders[_useClanDefender];
			var unit = new BattleUnit(Config.Unit[weapon.DescriptionId], weapon.Level, BattleSide.Defender, _useClanDefender);
			unit.Position = _useClanDefenderPos;
			Objs.Add(unit);
			unit.Complete();
			_useClanDefender = -1;
		}

		/// <summary>
		/// Queues a hero building; on the next Tick DoUseHero spawns each queued hero at its
		/// building's position and clears the queue.
		/// </summary>
		internal void UseHero(BattleBuilding b)
		{
			if (_useHero == null)
				_useHero = new List<BattleBuilding>();
			_useHero.Add(b);
		}

		private void DoUseHero()
		{
			foreach (var b in _useHero)
			{
				var hp = (HeroPlaceBehaviour)b.Behaviour;
				var unit = new BattleUnit(hp.HeroUnit(), hp.HeroLevel, BattleSide.Defender, -1);
				unit.Position = b.Position;
				Objs.Add(unit);
				unit.Complete();
			}
			_useHero.Clear();
		}

		private bool InBounds(FVector p)
		{
			return FRect.FromOffsetAndSize(FVector.Zero, Config.Building.CitySize).Contains(p);
		}

		public IRandom Random;

		/// <summary>
		/// Validates index, stock and position, relocates ground units that land inside a building
		/// or obstacle, and with doIt true consumes stock, spawns the unit or spell and records the
		/// action; with doIt false it only reports whether the deployment would succeed.
		/// </summary>
		internal BattleActionResult DoUseUnit(int index, FVector p, bool doIt)
		{
			if (index < 0 || index >= Weapons.Length)
			{
				return BattleActionResult.InvalidIndex;
			}

			var w = Weapons[index];

			// In a non-fake replay the stock check is skipped, so recorded deployments are applied
			// as written.
			if ((Mode != BattleMode.Replay || Fake) && w.Count <= 0)
			{
				return BattleActionResult.OutOfStock;
			}

			if (!InBounds(p))
			{
				return BattleActionResult.InvalidPosition;
			}

			var isUnit = w.Type == Types.WeaponType.Unit;
			if (isUnit)
			{
				// 1 means inside a building and 2 means a ground unit on an obstacle; only live or
				// fake battles look for a nearby free spot, and replays reject it.
				var i = CheckInsideBuildingOrObstacle(w.DescriptionId, p);
				if (i > 0)
				{
					if (Mode == BattleMode.Battle || Fake)
					{
						// A building hit tries the 8 neighbouring offsets, while an obstacle hit
						// searches a spiral of up to 25 cells.
						var facetLen = (i == 1) ? 8 : 24;
						var np = FindFreePlace(w.DescriptionId, p, facetLen);
						if (np == null)
						{
							return BattleActionResult.InsideBuilding;
						}
						p = np.Value;
					}
					else
					{
						return BattleActionResult.InsideBuilding;
					}
				}
			}

			if (doIt)
			{
				Weapons[index].Count--;

				if (Mode == BattleMode.Battle)
				{
					if (isUnit)
					{
						var p1 = p;
						// Live deployments are jittered by up to 0.3 inside a margin of 0.3 from
						// the city edge, with up to 51 tries for a free spot before falling back
						// to the unjittered point; the final position is what gets recorded, so
						// replays reuse it without jittering again.
						for (var counter = TickMilliseconds; true; counter--)
						{
							var p2 = p1.Rand((FInt)0.3f, SimpleRandom.Instance);
							p = p2.Bound(FRect.FromCorners((FInt)0.3f, (FInt)0.3f, Config.Building.CitySize.Width - (FInt)0.3f, Config.Building.CitySize.Height - (FInt)0.3f));
							if (counter == 0)
							{
                                p = p1;
								break;
							}
							if (!CheckInsideBuilding(p) && !CheckInsideObstacle(w.DescriptionId, p))
								break;
						}
					}
				}
				
				if (isUnit)
				{
					var u = new BattleUnit(Config.Unit[Weapons[index].DescriptionId], Weapons[index].Level, BattleSide.Attacker, -1);
					u.Position = p;
					LastSpawnTick = CurrentTick;

					// Tracks the fastest attacker ever deployed; it never decreases.
					if (MaxAttackerSpeed < u.Description.ModelSpeed)
					{
						MaxAttackerSpeed = u.Description.ModelSpeed;
					}
					
					Objs.Add(u);
					u.Complete();
				}
				else
				{
					// Spell ids 1 and 3 create an explosion and id 2 a heal; any other id still
					// consumes stock and is recorded but spawns nothing.
					BattleSpell spell = null;
					if (w.DescriptionId == 1 || w.DescriptionId == 3)
						spell = new ExplosionSpell(this, w.DescriptionId, w.Level, p);
					else if (w.DescriptionId == 2)
						spell = new HealSpell(this, w.DescriptionId, w.Level, p);
					if (spell != null)
					{
						Objs.Add(spell);
					}
				}

				// The possibly relocated and jittered position is written, keyed by the current
				// TicksLeft.
				if (Recording || Fake)
				{
                    Actions.WriteUnit(TicksLeft, index, p);
                }
			}

			return BattleActionResult.Success;
		}

		/// <summary>
		/// Returns the first in-bounds point clear of buildings and, for ground units, obstacles,
		/// or null when none is found within the allowed iterations.
		/// </summary>
		public FVector? FindFreePlace(int descId, FVector from, int iters)
		{
			var f = from.ToVector();
			int w = Config.Building.CitySize.WidthInt, h = Config.Building.CitySize.HeightInt;

			if (iters <= 8)
			{
				for (var i = 0; i < iters; i++)
				{
					var p = from + new FVector(Vector.OffsetX[i] * 256, Vector.OffsetY[i] * 256, true);
					if (InBounds(p) && CheckInsideBuildingOrObstacle(descId, p) == 0)
					{
						return p;
					}
				}
			}
			else
			{
				foreach (var p in Vector.IterateSpiral(f.X, f.Y, w, h))
				{
					var p2 = new FVector(p) + new FVector(128, 128, true);
					if (InBounds(p2) && CheckInsideBuildingOrObstacle(descId, p2) == 0)
					{
						return p2;
					}
					// The counter is tested after each candidate, so iters = 24 examines 25 spiral
					// cells.
					if (iters-- == 0)
						break;
				}
			}
			return null;
		}

		private bool CheckInsideBuilding(FVector p)
		{
			return (Objs.CheckPos(p.ToVector()) & 1) != 0;
		}

		private bool CheckInsideObstacle(int descId, FVector p)
		{
			var d = Config.Unit[descId];
			if (!d.IsGround())
				return false;
            return (Objs.CheckPos(p.ToVector()) & 2) != 0;
        }

		/// <summary>
		/// Buildings take priority over obstacles, and obstacle flags are ignored for non-ground
		/// units.
		/// </summary>
		private int CheckInsideBuildingOrObstacle(int descId, FVector p)
		{
			var f = Objs.CheckPos(p.ToVector());
			if ((f & 1) != 0)
			{
				return 1;
			}
			var d = Config.Unit[descId];
			if (!d.IsGround())
				return 0;
			return (f & 2) != 0 ? 2 : 0;
		}

		/// <summary>
		/// Hits every live object within radius of pos, using squared raw distances to avoid square
		/// roots; units may be limited by a total weight budget and pushed, while buildings are
		/// always hit and never pushed.
		/// </summary>
		public void Explode(BattleObject shooter, ShooterDescription? desc, IEnumerable<BattleObject> targets, FVector pos, FInt radius, Func<LiveBattleObject, Shooter, int> damage, int maxWeight, Shooter shooterType, bool push)
		{
			if (Listener != null && desc.HasValue)
				Listener.OnExplosion(desc.Value, pos);
			var maxDist = radius.RawValue * radius.RawValue;
			int wei = 0;
			foreach (var x in targets)
			{
				var lbo = x as LiveBattleObject;
				if (lbo == null)
					continue;
				// For buildings the distance is measured to the nearest point of their rectangle,
				// so large buildings are hit at their edge.
				var p = !(lbo is BattleBuilding) ? lbo.Position : ((BattleBuilding)lbo).Rect().NearestPointTo(pos);
				if (pos.SDistanceTo256(p) >= maxDist)
					continue;
			    if (lbo is BattleUnit)
			    {
					// With maxWeight above zero, a unit that would exceed the budget is skipped
					// but lighter units later in the sequence can still be hit; zero or less means
					// no limit.
					if (maxWeight > 0)
					{
						var newWeight = ((BattleUnit)lbo).Description.Weight;
						if (newWeight + wei > maxWeight)
						{
							continue;
						}
						wei += newWeight;
					}
					lbo.Hit(shooter, damage(lbo, shooterType));
					if (push)
			        {
			            var g = lbo.Behaviour as GroundUnitBehaviour;
			            if (g != null)
			            {
			                g.Push(pos, FInt.FromRaw(180));
			            }
			        }
			    }
				else
				{
					lbo.Hit(shooter, damage(lbo, shooterType));
				}
			}
		}

		/// <summary>
		/// Copies an externally computed result into Summary and recomputes rating and league bonus
		/// from it.
		/// </summary>
		public void UseSummary(BattleSummary summary)
		{
			Summary.Stars = summary.Stars;
			Summary.Damage = summary.Damage;
			Summary.Resources = summary.Resources;
			Summary.UsedUnits = summary.UsedUnits;
			Summary.ClanUnits = summary.ClanUnits;
			UpdateRating();
		}

		private void CheckStarOnKill(BattleObject obj)
		{
			var c = Objs.GetDefenderImportantBuildingsCount();
			Summary.Damage = (_defendersOnStart - c) * 100 / _defendersOnStart;
			// Each star is awarded once: half damage when at most half the important buildings
			// remain (10 at start, 5 left qualifies), full damage when none remain, and HQ when
			// the destroyed building uses the HQ description.
			if ((Stars & Stars.HalfDamage) == 0 && c * 2 <= _defendersOnStart)
			{
				GotStar(Stars.HalfDamage);
			}
			if ((Stars & Stars.FullDamage) == 0 && c == 0)
			{
				GotStar(Stars.FullDamage);
			}

			var bld = obj as BattleBuilding;
			if ((Stars & Stars.HQ) == 0 && bld != null)
			{
				if (bld.Description == Config.Building[SpecialBuilding.Hq])
				{
					GotStar(Stars.HQ);
				}
			}
		}

		/// <summary>
		/// Summary.Stars counts awarded stars, so it ranges from 0 to 3.
		/// </summary>
		private void GotStar(Stars star)
		{
			Stars |= star;
			Summary.Stars++;
			Log.Info("got star {0}, total {1}", star, Summary.Stars);
			if (Listener != null)
			{
				Listener.OnStar();
			}
		}

		/// <summary>
		/// Rebuilds the starting stock from Attacker and subtracts what remains at the same index,
		/// e.g. 10 at start with 3 left reports 7 used; unused weapons are omitted and clan weapons
		/// are listed separately.
		/// </summary>
		private void UsedUnits(out Weapon[] playerUnits, out Weapon[] clanUnits)
		{
			var ourlist = new List<Weapon>();
			var clanlist = new List<Weapon>();

			var ws = MakeWeapons();
			
			for (var i = 0; i != ws.Length; i++)
			{
				if (ws[i].Count != Weapons[i].Count)
				{
					var used = ws[i].Weapon();
					used.Count -= Weapons[i].Count;
					if (ws[i].Clan)
						clanlist.Add(used);
					else
						ourlist.Add(used);
				}
			}
			playerUnits = ourlist.ToArray();
			clanUnits = clanlist.ToArray();
		}

		/// <summary>
		/// Any remaining stocked weapon counts except unit id 8 and spell id 2, the heal spell in
		/// DoUseUnit.
		/// </summary>
		private bool HaveDamagingUnitsAvailable()
		{
			for (var i = 0; i != Weapons.Length; i++)
			{
				if (Weapons[i].Count == 0)
					continue;
				if (Weapons[i].Type == Types.WeaponType.Unit && Weapons[i].DescriptionId == 8)
					continue;
				if (Weapons[i].Type == Types.WeaponType.Spell && Weapons[i].DescriptionId == 2)
					continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Own weapons take indices 0 to n-1 and attacker clan units follow at n onwards, flagged
		/// as clan; UsedUnits relies on this fixed layout.
		/// </summary>
		private BattleWeapon[] MakeWeapons()
		{
			var o = Attacker.Weapons.Length;
			var weapns = new BattleWeapon[o + Attacker.ClanUnits.Length];
			for (var i = 0; i < Attacker.Weapons.Length; ++i)
			{
				weapns[i] = new BattleWeapon(Attacker.Weapons[i], false, i);
			}
			if (Attacker.ClanUnits != null)
			{
				for (var i = 0; i < Attacker.ClanUnits.Length; ++i)
				{
					weapns[i + o] = new BattleWeapon(Attacker.ClanUnits[i], true, i + o);
				}
			}
			return weapns;
		}

		/// <summary>
		/// Adds to the battle's resource total; the listener is notified only when the source
		/// object is given.
		/// </summary>
		internal void GiveResource(int value, ResourceId res, BattleObject from = null)
		{
			Summary.Resources[res] += value;
			if (from != null && Listener != null)
			{
				Listener.OnGiveResource(from, res);
			}
		}

		public override string ToString()
		{
			return string.Format("{{Attacker: {0}, Defender: {1}}}", Attacker, Defender);;
		}

		internal void NotifyHittingWall(FVector position)
		{
			if (HittingWall != null)
				HittingWall(position);
		}

		/// <summary>
		/// Pause after spawning: unit id 5 starts at 450 and drops 10 per fire down to 250, other
		/// units start at 250 and drop 20 per fire down to 65 (5 fired gives 150), and spells
		/// always use 500.
		/// </summary>
		public static int SpawnPause(Types.WeaponType type, int id, int fired)
		{
			if (type == Types.WeaponType.Unit)
			{
				if (id == 5)
					return Math.Max(250, 450 - fired * 10);
				return Math.Max(65, 250 - fired * TicksInSecond);
			}
			return 500;
		}

		public event Action OnInit;
		public event Action OnDone;
		public event Action OnTick;
	}
}
