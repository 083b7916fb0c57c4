/*
 * Turns a defender's saved building into a battle object: the constructor copies the saved state,
 * picks the battle type from the level description, gives finished buildings a behaviour, builds
 * colliders in battle coordinates and works out the loot share the building holds. Held resources
 * scale with hit points, so each hit pays out the drop through Battle.GiveResource and Fill
 * reports how full the building still looks. Death removes it from Battle.Objs.
 * BattleBuildingTypeUpdater is the visitor that maps each level kind to a BattleObjectType.
 */
using System;
using System.Linq;
using System.Text;
using Common.Nexus;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	public class BattleBuilding : LiveBattleObject, IBuildingWithMode, IBattleCityObject
	{
        #region Public Fields

		public readonly bool Disarmed;

		public Types.Resources Resources;

		/// <summary>
		/// Counters read by CurrentlyTargeted; the building counts as targeted while either is
		/// above zero.
		/// </summary>
		public int TargetedByUnits;
		public int TargetedByWallBombers;

		/// <summary>
		/// Set in Complete; after construction it is never null or empty, which JoinedCollider
		/// relies on when it starts from element 0.
		/// </summary>
		internal FRect[] Colliders;
		internal FRect _joinedCollider;
        #endregion Public Fields

        #region Private Fields

		private BattleObjectType _type;
		public DamageBits AttackBits; 
		private int _resourceMax;
		#endregion Private Fields

        #region Public Constructors

		public BattleBuilding(Battle battle, DefenderBuilding input, int index)
		{
			Battle = battle;
			Description = Battle.Config.Building[input.DescriptionId];
			Index = index;
			Level = input.Level;
			Position = input.Position;
			Rotation = input.Rotation;
			UnderConstruction = (input.Flags & DefenderBuildingFlags.UnderConstruction) != 0;
			Disarmed = (input.Flags & DefenderBuildingFlags.Disarmed) != 0;
			Resources = input.Resources;
			Mode = input.Mode;
            // UpdateType needs Description, Level, UnderConstruction and Resources set above, and
            // must precede Complete, which branches on Type.
            UpdateType();
			Complete(battle.Pve);
			InitResourceMax();
		}

        #endregion Public Constructors

        #region Public Properties

		public BuildingDescription Description { get; private set; }

		public int Level { get; set; }

		FVector ICityObject.Position
		{
			get { return Position; }
		}

		public Rotation Rotation { get; set; }

		public override BattleSide Side
		{
			get { return BattleSide.Defender; }
		}

		public bool UnderConstruction { get; private set; }

		public BuildingLevel LevelDescription
		{
			get { return Description.Level(Level); }
		}

		public override FSize Size
		{
			get { return BuildingExtensions.Size(this); }
		}

		public override int MaxHitPoints
		{
			get { return LevelDescription.HitPoints; }
		}

		public int Mode { get; internal set; }

		public override BattleObjectType Type
		{
			get { return _type; }
		}

		public int DamageReceived
		{
			// Percent of hit points lost, truncated: 400 max and 100 left give 75. Zero max hit
			// points give 0 rather than a division by zero.
			get { return MaxHitPoints == 0 ? 0 : (MaxHitPoints - HitPoints)*100/MaxHitPoints; }
		}

		public bool VisibleTower
		{
			// True for any building whose behaviour is not a TowerBehaviour, including one with no
			// behaviour, so only hidden towers report false.
			get { return !(Behaviour is TowerBehaviour) || ((TowerBehaviour) Behaviour).Visible; }
		}

		public bool VisibleTrap
		{
			get { return Behaviour is TrapBehaviour && ((TrapBehaviour) Behaviour).Visible; }
		}

		public bool ActivatedTrap 
		{
			get { return Behaviour is TrapBehaviour && ((TrapBehaviour) Behaviour).Activated; }
		}

		public int Index { get; private set; }

        #endregion Public Properties

        #region Public Methods

		/// <summary>
		/// Sets this building's share of the lootable pool for its resource; special types other
		/// than the four mine and storage kinds keep 0, which makes Fill report Empty.
		/// </summary>
		private void InitResourceMax()
		{
			long maxResource = 0;
			if (this.Battle.Pve)
			{
				CampaignLevel level = this.Battle.Config.Campaign.LevelInfo(this.Battle.Campaign, this.Battle.Level);
				// In PvE the pool is the larger of the campaign level's gold and steam, split by
				// capacity over mines and storages of that resource: pool 10000, mine capacity 500
				// and combined capacity 5000 give 1000. The long product avoids int overflow
				// before dividing.
				maxResource = level == null ? 0 : Math.Max(level.Resources[ResourceId.Gold], level.Resources[ResourceId.Steam]);
				if (Description.SpecialType == SpecialBuilding.GoldMine)
				{
					_resourceMax = (int) (maxResource*((MineLevel) Description.Level(Level)).Capacity/(this.Battle.Objs.GoldMinesSumCapacity + this.Battle.Objs.GoldStoragesSumCapacity));
				}
				else if (Description.SpecialType == SpecialBuilding.SteamMine)
				{
					_resourceMax = (int) (maxResource*((MineLevel) Description.Level(Level)).Capacity/(this.Battle.Objs.SteamMinesSumCapacity + this.Battle.Objs.SteamStoragesSumCapacity));
				}
				else if (Description.SpecialType == SpecialBuilding.GoldStorage)
				{
					_resourceMax = (int) (maxResource*((StorageLevel) Description.Level(Level)).ResourceCapacity(ResourceId.Gold)/(this.Battle.Objs.GoldMinesSumCapacity + this.Battle.Objs.GoldStoragesSumCapacity));
				}
				else if (Description.SpecialType == SpecialBuilding.SteamStorage)
				{
					_resourceMax = (int) (maxResource*((StorageLevel) Description.Level(Level)).ResourceCapacity(ResourceId.Steam)/(this.Battle.Objs.SteamMinesSumCapacity + this.Battle.Objs.SteamStoragesSumCapacity));
				}
			}
			else
			{
				// Outside PvE the storage percent comes from the defender's HQ level, while the
				// cap below comes from the attacker's HQ level.
				var capacityPercent = this.Battle.Config.Raid.LootCap(this.Battle.Defender.HqLevel).StoragePercent;
				var min = this.Battle.Config.Raid.MineLootCap;
				if (Description.SpecialType == SpecialBuilding.GoldMine)
				{
					maxResource = (this.Battle.Objs.GoldMinesSumCapacity*min)/100;
				}
				else if (Description.SpecialType == SpecialBuilding.SteamMine)
				{
					maxResource = (this.Battle.Objs.SteamMinesSumCapacity*min)/100;
				}
				else if (Description.SpecialType == SpecialBuilding.GoldStorage)
				{
					maxResource = (this.Battle.Objs.GoldStoragesSumCapacity*capacityPercent)/100;
				}
				else if (Description.SpecialType == SpecialBuilding.SteamStorage)
				{
					maxResource = (this.Battle.Objs.SteamStoragesSumCapacity*capacityPercent)/100;
				}

				// Caps the pool, then splits it over buildings of the same kind only: gold
				// storages totalling 20000 at 20 percent give 4000, a cap of 3000 leaves 3000, and
				// a storage of capacity 10000 gets 1500.
				maxResource = Math.Min((long) this.Battle.Config.Raid.LootCaps[this.Battle.Attacker.HqLevel].MaxVictim, maxResource);

				if (Description.SpecialType == SpecialBuilding.GoldMine)
				{
					_resourceMax = (int) (maxResource*((MineLevel) Description.Level(Level)).Capacity/this.Battle.Objs.GoldMinesSumCapacity);
				}
				else if (Description.SpecialType == SpecialBuilding.SteamMine)
				{
					_resourceMax = (int) (maxResource*((MineLevel) Description.Level(Level)).Capacity/this.Battle.Objs.SteamMinesSumCapacity);
				}
				else if (Description.SpecialType == SpecialBuilding.GoldStorage)
				{
					_resourceMax = (int) (maxResource*((StorageLevel) Description.Level(Level)).ResourceCapacity(ResourceId.Gold)/this.Battle.Objs.GoldStoragesSumCapacity);
				}
				else if (Description.SpecialType == SpecialBuilding.SteamStorage)
				{
					_resourceMax = (int) (maxResource*((StorageLevel) Description.Level(Level)).ResourceCapacity(ResourceId.Steam)/this.Battle.Objs.SteamStoragesSumCapacity);
				}
			}
		}

		public FRect JoinedCollider()
		{
			// A Y2 of zero marks the cached union as not yet built; the first call joins all
			// colliders and later calls reuse the result.
			if (_joinedCollider.Y2==0)
			{
				_joinedCollider = Colliders[0];
				for (var i=1; i<Colliders.Length; i++)
				{
					_joinedCollider.Union(Colliders[i]);
				}	
			}

			return _joinedCollider;
		}

		public override void Hit(BattleObject shooter, int value)
		{
			int oldhp = HitPoints;
			base.Hit(shooter, value);
			if (Alive && Type==BattleObjectType.BldWall)
			{
				Battle.Nav.InvalidateDeferred(Id);
			}

			// Held resources fall in step with hit points, so the difference before and after the
			// hit is paid out: 1000 gold at 400 of 400 hp dropping to 300 gives 1000 - 750 = 250.
			foreach (var res in Types.Resources.All)
			{
				int resBefore = ResourceWhenHp(res, oldhp); 
				int resAfter = ResourceWhenHp(res, HitPoints);
				if (resBefore!=resAfter)
					Battle.GiveResource(resBefore - resAfter, res, this);
			}
		}

        private int ResourceWhenHp(ResourceId res, int hp)
        {
            int total = Resources[res];

            if (total == 0)
                return 0;

            if (MaxHitPoints == 0)
            {
                Battle.Log.Warn("0 max hit points {0}", Description.Name);
                return total;
            }

			// Scales total by hp over MaxHitPoints in long arithmetic and truncates, so full hit
			// points hold everything and zero holds nothing.
			return (int)((long)total*hp/MaxHitPoints);
        }

		public int ResourceLost(ResourceId res)
		{
			// Amount already paid out by hits: what it held at full hit points minus what it holds
			// now.
			return ResourceWhenHp(res, MaxHitPoints) - ResourceWhenHp(res, HitPoints);
		}

		/// <summary>
		/// Returns 1 if any gold is still held, else 2 if any steam is, else 0; gold wins when both
		/// are held.
		/// </summary>
		public int HaveGoldOrSteam()
		{
			if (MaxHitPoints > 0)
			{
				if (ResourceWhenHp(ResourceId.Gold, HitPoints)>0)
					return 1;
				if (ResourceWhenHp(ResourceId.Steam, HitPoints)>0)
					return 2;
			}

			return 0;
		}

		public BuildingFill Fill
		{
			get
			{
				if (UnderConstruction || _resourceMax == 0)
					return BuildingFill.Empty;

				var storage = LevelDescription as StorageLevel;

				if (storage != null)
				{
					// Below one twelfth of max hit points the building shows as empty whatever it
					// still holds.
					if (HitPoints < MaxHitPoints/12)
						return BuildingFill.Empty;

					int total = 0;
					for (int i = 0; i < storage.Capacities.Length; i++)
					{
						var res = storage.Capacities[i];
						total += ResourceWhenHp(res.Resource, HitPoints);
					}

					// Storages sum every resource they store; the amount is scaled by 1.2 against
					// the share before PercentToFill, so 500 held of a 1000 share gives 0.6.
					return (total*1.2f/_resourceMax).PercentToFill();
				}


				var mine = LevelDescription as MineLevel;
				if (mine != null)
				{
					if (HitPoints < MaxHitPoints/12)
						return BuildingFill.Empty;

					int total = ResourceWhenHp(mine.ProductionResource, HitPoints);

					return  (total*1.2f/_resourceMax).PercentToFill();
				}

				return BuildingFill.Empty;
			}
		}

		public bool CurrentlyTargeted()
		{
			return TargetedByUnits>0 || TargetedByWallBombers>0;
		}

		public bool CollidersContain(FVector p)
		{
			for (int i=0; i<Colliders.Length; i++)
			{
				if (Colliders[i].Contains(p))
					return true;
			}
			return false;
		}

		public bool CollidersContain(FVector p, FInt range, out FRect res)
		{
			for (int i=0; i<Colliders.Length; i++)
			{
				// Tests each collider grown by range and returns the first grown rectangle
				// containing p; on a miss res is a default FRect.
				res = Colliders[i].Expand(range);
				if (res.Contains(p))
					return true;
			}
			res = new FRect();
			return false;
		}

		#endregion Public Methods

        #region Protected Methods

		protected override void Death()
		{
			Battle.Objs.Remove(this);
		}

		protected override void AppendFields(StringBuilder builder)
		{
			// Renders as ",Name[level]" before the base fields, then ",UC" and each nonzero
			// resource as ",Resource=amount".
			builder.Append(",").Append(Description.Name).Append('[').Append(Level).Append(']');
			base.AppendFields(builder);
			if (UnderConstruction)
				builder.Append(",UC");

			foreach (var r in Types.Resources.All)
			{
				if (Resources[r] != 0)
				{
					builder.Append(",").Append(r).Append("=").Append(Resources[r]);
				}
			}
		}

        #endregion Protected Methods

        #region Private Methods

        public static Types.Resources ResourcesWhenHp(Types.Resources r, int hp, int maxhp)
        {
            return r.MulDiv(hp, maxhp);
        }

		private void UpdateType()
		{

			// Level 0 outside construction and decorations are obstacles; a construction site
			// holding no resources is generic; anything else takes its type from the level kind
			// through the visitor, so a site that holds resources keeps the type of its level,
			// such as BldResource.
			if (Level==0 && !UnderConstruction)
			{
				_type = BattleObjectType.Obstacle;
			}
			else if (Description.SpecialType == SpecialBuilding.Decoration)
			{
				_type = BattleObjectType.Obstacle;
			}
			else if (UnderConstruction && Resources.Total==0)
			{
				_type = BattleObjectType.BldGeneric;
			}
			else 
			{
				var updater = new BattleBuildingTypeUpdater();
				LevelDescription.Accept(updater);
				_type = updater.Result;
            }
        }

		private void Complete(bool pve)
		{
			HitPoints = LevelDescription.HitPoints;
			// Hit points are raised to at least 1; trap levels skip the warning.
			if (HitPoints<1)
			{
				HitPoints = 1;
				if (!(LevelDescription is TrapLevel))
				DebugLog.Log.Warn("{0} have 0 hp", Description.Name);
			}

			// Only finished buildings get a behaviour here: towers, air sweepers, traps, hero
			// places and clan bunkers each get their own, other kinds none.
			if (!UnderConstruction)
			{
				if (Type==BattleObjectType.BldTower)
				{
					if (Description.SpecialType == SpecialBuilding.TurretAirSweeper)
					{
						Behaviour = new AirSweeperBehaviour(this);
					}
					else
					{
						Behaviour = new TowerBehaviour(this);
					}
				}
				else if (Type==BattleObjectType.BldTrap)
				{
					Behaviour = new TrapBehaviour(this);
				}
				else if (Description.SpecialType == SpecialBuilding.HeroPlace)
				{
					Behaviour = new HeroPlaceBehaviour(this);
				}
				else if (Description.SpecialType == SpecialBuilding.ClanBunker)
				{
					Behaviour = new ClanBunkerBehaviour(this);
				}

				var colliders = LevelDescription.Colliders;
				// In PvE the HQ uses the colliders of level 1 of Battle.HqId, whatever its own
				// level.
				if (pve && Description.SpecialType == SpecialBuilding.Hq)
				{
					colliders = Battle.Config.Building[Battle.HqId].Level(1).Colliders;
				}
				if (colliders!=null && colliders.Length>0)
				{
					Colliders = colliders.Select(c => c.Add(Position)).ToArray();
				}
			}
			else
			{
				var colliders = LevelDescription.CollidersUnderConstruction;
				if (colliders.IsNullOrEmpty())
					Colliders = new []{FRect.FromCenterAndSize(Position, Size).Expand((FInt)(-0.3f))};
				else
					Colliders = colliders.Select(c => c.Add(Position)).ToArray();
			}

			if (Colliders == null)
			{
				Colliders = new[] {FRect.FromCenterAndSize(Position, Size)};
			}
		}

        #endregion Private Methods
    }

	/// <summary>
	/// Maps each building level kind to a battle type: towers, traps and walls get their own type,
	/// storages and mines are BldResource, and every other kind is BldGeneric.
	/// </summary>
	internal class BattleBuildingTypeUpdater : IBuildingLevelVisitor
	{
		public BattleObjectType Result;

		public void Visit(GenericLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(TowerLevel level)
		{
			Result = BattleObjectType.BldTower;
		}

		public void Visit(ProducerLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}
	
		public void Visit(HeroPlaceLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(StorageLevel level)
		{
			Result = BattleObjectType.BldResource;
		}

		public void Visit(MineLevel level)
		{
			Result = BattleObjectType.BldResource;
		}

		public void Visit(TrapLevel level)
		{
			Result = BattleObjectType.BldTrap;
		}

		public void Visit(WallLevel level)
		{
			Result = BattleObjectType.BldWall;
		}

		public void Visit(BuilderLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(LaboratoryLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(CampLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(ClanBunkerLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}

		public void Visit(ShipLevel level)
		{
			Result = BattleObjectType.BldGeneric;
		}
	}
}
