/*
 * City represents a player's city as six component items (weapons, buildings, resources, workers,
 * research, obstacles) and exposes the user context's config, clock and modified-block tracking.
 * Lifecycle calls such as CreateDefault, Complete, ConfigUpdated, SkipTime and CompleteRead are
 * passed on to every item, in the order of _items. An occupancy bitmask with one ulong per grid
 * row records the cells covered by buildings and obstacles. SetMask, ClearMask and RefreshMask
 * maintain it, and CheckLocation reads it. Objects found overlapping during loading are queued and
 * moved to a nearby free place in CompleteRead, after which the items finish their own reading.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using Common.Objects;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User
{
	public class City
	{
		readonly IUserContext _context;		
		readonly ILogger _log;
		public readonly IList<Layout> Layouts = new List<Layout>();
		ICityItem[] _items;
		public readonly Buildings Buildings;
		public readonly Weapons Weapons;
		public readonly Workers Workers;
		public readonly CityResources Resources;
		public readonly Research Research;
		public readonly Obstacles Obstacles;
		/// <summary>
		/// One entry per row, sized from the config's city height. Objects mark their cells by
		/// OR-ing their ObjectRect.Mask into each row they span.
		/// </summary>
		readonly ulong[] _usedMask;
		/// <summary>
		/// Objects that overlapped while being masked with canOverlap set, waiting to be moved in
		/// CompleteRead. Null when nothing is queued.
		/// </summary>
		List<ICityObject> _fixPosition;

		public City(LogMaker.Factory logFactory, IUserContext context)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(City));
			_context = context;
			var config = context.Config;
			_usedMask = new ulong[config.Building.CitySize.HeightInt];
			// The order of this list is the order in which every lifecycle call reaches the items.
			var items = new List<ICityItem>
			{
				(Weapons = new Weapons(logFactory, this)),
				(Buildings = new Buildings(this)),
				(Resources = new CityResources(logFactory, this)),
				(Workers = new Workers(this)),
				(Research = new Research(this)),
				(Obstacles = new Obstacles(logFactory, this))
			};
			_items = items.ToArray();
		}

		public BelriNex.Model.Config.Config Config { get { return _context.Config; } }
		public DateTime Now { get { return _context.Now; } }
		public IModifiedBlocks Modified { get { return _context.Modified; } }
		public Statistics Statistics { get { return _context.Statistics; } }
		public bool FreeShortImmediates { get { return _context.FreeShortImmediates; } }

		internal void SetItems(ICityItem[] items)
		{
			// Only replaces the array used for the lifecycle calls; the named component fields
			// keep their objects.
			_items = items;
		}

		#region Events

		public event Action<BattleSummary, BattleDamage, bool> AttackComplete;
		public event Action<BattleSummary> DefenceComplete;
		public int ActiveLayout { get; internal set; }

		public void AttackDone(BattleSummary summary, BattleDamage damage, bool pve, bool changeUnits)
		{
			Resources.Add(summary.LeagueBonus, ResourceChangeReason.LeagueBonus);
			Resources.Add(summary.Resources, pve ? ResourceChangeReason.Pve : ResourceChangeReason.Attack);
			if (changeUnits)
			{
				// Heroes and entries with non-positive counts are not deducted; other used units
				// are removed from the city's own weapons.
				foreach (var weapon in summary.UsedUnits)
				{
					if (weapon.Count > 0 && !weapon.IsHero())
						Weapons.Change(weapon.Type, weapon.DescriptionId, -weapon.Count);
				}
				RemoveClanUnits(summary.ClanUnits);
			}
			if (AttackComplete != null)
				AttackComplete(summary, damage, pve);
		}

		public void DefenceDone(BattleSummary summary, BattleDamage damage, Weapon[] usedDefenceUnits, bool botAttack)
		{
			// Each robbed mine loses its share of the loot, the stored resources the rest.
			var loot = summary.Resources;
			// A null mine list counts as no mines. For example, with 1000 gold looted and one mine
			// losing 300, the mine gives up 300 and storage gives up 700.
			foreach (var mine in damage.Mines ?? new MineDamage[0])
			{
				var building = (MineBuilding)Buildings[mine.Index];
				building.TakeResources(mine.ResourceLost);
				loot[building.MineLevel.ProductionResource] -= mine.ResourceLost;
			}
			Resources.Add(-loot, botAttack ? ResourceChangeReason.RobbedBot : ResourceChangeReason.Robbed);
			RemoveClanUnits(usedDefenceUnits);
			if (DefenceComplete != null)
				DefenceComplete(summary);
		}

		/// <summary>
		/// A null array is ignored, and entries with non-positive counts are skipped.
		/// </summary>
		void RemoveClanUnits(Weapon[] units)
		{
			if (units == null)
				return;
			foreach (var unit in units)
			{
				if (unit.Count > 0)
					Weapons.ChangeClanUnit(unit.Type, unit.DescriptionId, unit.Level, -unit.Count);
			}
		}

		#endregion

		#region Base

		public void Complete()
		{
			for (var i = 0; i < _items.Length; ++i)
				_items[i].Complete();
		}

		public void CreateDefault()
		{
			_log.Debug("CreateDefault()");
			// The mask is cleared first because items may place objects while creating defaults.
			ArrayUtils.Fill(_usedMask, 0ul);
			// Two passes: every item finishes CreateDefault1 before any item runs CreateDefault2.
			foreach (var item in _items)
				item.CreateDefault1();
			foreach (var item in _items)
				item.CreateDefault2();
		}

		public void SetModified(UserBlock block)
		{
			_context.Modified.Set((int)block);
		}

		public void ConfigUpdated(ConfigItemId itemId)
		{
			foreach (var item in _items)
				item.ConfigUpdated(itemId);
		}

		#endregion

		#region Battle

		public float ResourceCapacityFilled(ResourceId res)
		{
			var resources = Resources.Value;
			var count = resources[res];
			var capacity = Buildings.ResourceCapacity(res);
			// For example, 500 stored against a capacity of 2000 gives 0.25. With no capacity the
			// result is 0, and it exceeds 1 when the stored amount is above capacity.
			return capacity > 0 ? (float)count / capacity : 0;
		}

		#endregion

		#region Check Location

		internal ChangeCityReply CheckConstruction(BuildingDescription description, int level, bool free)
		{
			var rqo = ChangeCityReply.Success;
			// Each item's objections are OR-ed into one reply.
			foreach (var item in _items)
				rqo |= item.CheckConstruction(description, level, free);
			return rqo;
		}

		public ChangeCityReply CheckLocation(FSize size, FVector position, Rotation rotation = Rotation.R0, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
		{
			var rect = FRect.FromCenterAndSize(position, size);
			var rqo = CheckLocation(rect, ignored, withBorder);
			// Casting to uint makes negative values large too, so only rotations 0 to 3 pass.
			if (unchecked((uint)rotation) > 3)
				rqo |= ChangeCityReply.InvalidRotation;
			return rqo;
		}

		public ChangeCityReply CheckLocation(ICityObjectDescription description, FVector position, Rotation rotation, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
		{
			return CheckLocation(description.Size(rotation), position, rotation, ignored, withBorder);
		}

		/// <summary>
		/// Unlike the withBorder overloads, this one passes an explicit border width.
		/// </summary>
		public ChangeCityReply CheckLocation(ICityObjectDescription description, FVector position, Rotation rotation, IEnumerable<ICityObject> ignored, int border)
		{
			var rect = FRect.FromCenterAndSize(position, description.Size(rotation));
			return CityUtils.CheckLocation(Config.Building, _usedMask, rect, ignored, border);
		}

		public ChangeCityReply CheckLocation(FRect rect, IEnumerable<ICityObject> ignored = null, bool withBorder = true)
		{
			return CityUtils.CheckLocation(Config.Building, _usedMask, rect, ignored, withBorder);
		}

		public ChangeCityReply CheckLocation(FRect rect, IEnumerable<ICityObject> ignored, int border)
		{
			return CityUtils.CheckLocation(Config.Building, _usedMask, rect, ignored, border);
		}

		#endregion

		public void SkipTime(TimeSpan duration)
		{
			foreach (var item in _items)
				item.SkipTime(duration);
		}

		public void Enter(DateTime now, DateTime[] downtimes)
		{
			// Only these three items are entered, in this order.
			Weapons.Enter();
			Obstacles.Enter(now);
			Buildings.Enter(downtimes);
		}

		#region To Json

		public Dictionary<string, object> ToJson()
		{
			var data = new Dictionary<string, object>();
			{
				var buildingsJson = new List<object>();
				foreach (var building in Buildings)
				{
					// Coordinates are written as the raw values of X and Y.
					var buildingJson = new Dictionary<string, object>
					{
						{"id", building.DescriptionId},
						{"x", building.Position.X.RawValue},
						{"y", building.Position.Y.RawValue},
						{"rotation", building.Rotation.ToString()}
					};
					buildingJson["level"] = building.Level;
					var tower = building as TowerBuilding;
					if (tower != null && tower.Mode != 0)
						buildingJson["mode"] = tower.Mode;
					var heroPlace = building as HeroPlaceBuilding;
					if (heroPlace != null && heroPlace.Hero != 0)
						buildingJson["mode"] = heroPlace.Hero + (heroPlace.HeroLevel << 8);
					buildingsJson.Add(buildingJson);
				}
				data["buildings"] = buildingsJson;
			}
			{
				var obstaclesJson = new List<object>();
				foreach (var obstacle in Obstacles)
				{
					var obstacleJson = new Dictionary<string, object>
					{
						{"id", obstacle.DescriptionId},
						{"x", obstacle.Position.X.RawValue},
						{"y", obstacle.Position.Y.RawValue},
						{"rotation", obstacle.Rotation.ToString()}
					};
					obstaclesJson.Add(obstacleJson);
				}
				data["obstacles"] = obstaclesJson;
			}
			return data;
		}

		#endregion

		#region From Defender

		public void FromDefender(Defender defender)
		{
			// The city is rebuilt from the defender snapshot: buildings, obstacles and mask are
			// emptied first, then refilled as objects are added.
			ICollection<Building> buildings = Buildings;
			buildings.Clear();
			ICollection<Obstacle> obstacles = Obstacles;
			obstacles.Clear();
			ArrayUtils.Fill(_usedMask, 0ul);
			foreach (var db in defender.Buildings)
			{
				var descr = ((ConfigItemBase<BuildingDescription>)Config.Building)[db.DescriptionId];
				var building = BuildingFactoryUtils.CreateBuilding(descr);
				building.Position = db.Position;
				building.Rotation = db.Rotation;
				building.Level = db.Level;
				Buildings.Add(building, true, false);
			}
			foreach (var o in defender.Obstacles)
			{
				var descr = Config.Obstacle[o.DescriptionId];
				var obstacle = new Obstacle(descr)
				{
					Position = o.Position,
					Rotation = o.Rotation
				};
				Obstacles.DoAdd(obstacle, true, true);
			}
			_context.Modified.Reset(true);
		}

		#endregion

		#region Mask

		public void SetMask(ICityObject obj, bool canOverlap, bool noCheck = false)
		{
			var objRect = CityObjectUtils.ObjectRect(obj);
			for (var y = objRect.Y1; y < objRect.Y2; ++y)
			{
				// Any shared bit in this row means the object overlaps something already placed.
				if ((_usedMask[y] & objRect.Mask) != 0)
				{
					if (canOverlap)
					{
						AddFixPosition(obj);
						// The pre-decrement skips the conflicting row, which was never marked. XOR
						// then clears only the bits this call set in the earlier rows, so the
						// object is queued without occupying any cells.
						while (--y >= objRect.Y1)
							_usedMask[y] ^= objRect.Mask;
						return;
					}
					// The overlapping object is looked up only to name it in the exception;
					// buildings are searched before obstacles.
					ICityObject duplicated = null;
					var rect = BuildingExtensions.Rect(obj);
					foreach (var building in Buildings)
					{
						if (BuildingExtensions.Rect(building).Intersects(rect))
						{
							duplicated = building;
							break;
						}
					}
					if (duplicated == null)
					{
						foreach (var obstacle in Obstacles)
						{
							if (!ReferenceEquals(obstacle, obj) && BuildingExtensions.Rect(obstacle).Intersects(rect))
							{
								duplicated = obstacle;
								break;
							}
						}
					}
					throw new Exception(string.Format("{0} overlaps with {1}", obj, duplicated));
				}
				_usedMask[y] |= objRect.Mask;
			}
			if (!noCheck)
				CheckMask();
		}

		public void FillObstaclesMask(ulong[] mask)
		{
			foreach (var obstacle in Obstacles)
			{
				// Only obstacles with a fixed position are masked here. AddToMask returning false
				// signals an overlap.
				if (obstacle.Description.FixedPosition && !CityObjectUtils.AddToMask(CityObjectUtils.ObjectRect(obstacle), mask))
					throw new Exception(string.Format("Overlap during check mask: {0}", obstacle));
			}
		}

		internal void CheckMask()
		{
		}

		public void AddFixPosition(ICityObject obj)
		{
			if (_fixPosition == null)
				_fixPosition = new List<ICityObject>();
			_fixPosition.Add(obj);
		}

		/// <summary>
		/// Rebuilds the mask from scratch: fixed obstacles first, then every building with
		/// canOverlap off, so any overlap throws. CheckMask runs once at the end instead of after
		/// each building.
		/// </summary>
		public void RefreshMask()
		{
			ArrayUtils.Fill(_usedMask, 0ul);
			FillObstaclesMask(_usedMask);
			foreach (var building in Buildings)
				SetMask(building, false, true);
			CheckMask();
		}

		/// <summary>
		/// Bits are toggled, so the rect must currently be marked; clearing an unmarked rect would
		/// set its cells instead.
		/// </summary>
		public void ClearMask(ObjectRect rect, bool noCheck = false)
		{
			for (var y = rect.Y1; y < rect.Y2; ++y)
				_usedMask[y] ^= rect.Mask;
			if (!noCheck)
				CheckMask();
		}

		#endregion

		public void CompleteRead()
		{
			if (_fixPosition != null)
			{
				_log.Info("FixPosition(), {0}", Output.Enumerable(_fixPosition));
				// Queued objects are handled in order. When no free place is found, the loop
				// stops, and the remaining objects are neither moved nor masked before the queue
				// is dropped.
				for (var i = 0; i != _fixPosition.Count; ++i)
				{
					var building = _fixPosition[i] as Building;
					if (building != null)
					{
						var pos = BuildingPlacementUtils.FindNearFreePlace(this, building.Description, building.Rotation, building.Position);
						if (pos != null)
						{
							building.Position = pos.Value;
							// A moved building marks the Header block, while a moved obstacle
							// marks the Obstacles block.
							SetModified(UserBlock.Header);
						}
						else
						{
							_log.Warn("Cannot find free place for: {0}", building);
							break;
						}
					}
					else
					{
						var obstacle = _fixPosition[i] as Obstacle;
						if (obstacle != null)
						{
							var pos = BuildingPlacementUtils.FindNearFreePlace(this, obstacle.Description, obstacle.Rotation, obstacle.Position);
							if (pos != null)
							{
								obstacle.Position = pos.Value;
								SetModified(UserBlock.Obstacles);
							}
							else
							{
								_log.Warn("Cannot find free place for: {0}", obstacle);
								break;
							}
						}
					}
					// Masked with canOverlap off, so an object that still overlaps at its new
					// position throws.
					SetMask(_fixPosition[i], false);
				}
				_fixPosition = null;
			}
			// Items complete their reading only after queued positions are resolved.
			for (var i = 0; i < _items.Length; ++i)
				_items[i].CompleteRead();
		}

		public void RichDefenderTime(out DateTime richGold, out DateTime richSteam)
		{
			var resources = Resources.Value;
			var hour = 0;
			foreach (var mine in BuildingsUtils.ConstructedBuildings<MineBuilding>(Buildings))
			{
				// Resources still waiting in mines are counted as if already stored.
				resources += new Cost(mine.MineLevel.ProductionResource, mine.ResourceAvailable(null));
				hour += mine.MineLevel.Production;
			}
			// Half the combined hourly production of the mines is used as the gain rate. With no
			// producing mines this is 0, and the time is then never reached.
			hour /= 2;
			// For example, with a threshold of 100000, 40000 gold and a halved rate of 5000 per
			// hour, the time is (60000*3600/5000) = 43200 seconds, which is 12 hours from now.
			var cap = Config.Raid.LootCaps[BuildingsUtils.HqLevel(Buildings)];
			if (resources.Gold >= cap.RichDefender)
				richGold = Now;
			else if (hour <= 0)
				richGold = DateTime.MaxValue;
			else
				richGold = Now + TimeSpan.FromSeconds((float)((cap.RichDefender - resources.Gold) * 3600 / hour));
			if (resources.Steam >= cap.RichDefender)
				richSteam = Now;
			else if (hour <= 0)
				richSteam = DateTime.MaxValue;
			else
				richSteam = Now + TimeSpan.FromSeconds((float)((cap.RichDefender - resources.Steam) * 3600 / hour));
		}

		public Cost? UnitCost(int descriptionId)
		{
			return UnitsCost(new[]
			{
				new Weapon { Count = 1 , DescriptionId = descriptionId, Type = WeaponType.Unit }
			});
		}

		/// <summary>
		/// Each unit's learned research level is written back into the caller's array. Any count
		/// outside 1 to 999 returns null.
		/// </summary>
		public Cost? UnitsCost(Weapon[] units)
		{
			var resources = new BelriNex.Model.Types.Resources();
			var produceTime = new TimeSpan();
			for (var i = 0; i != units.Length; ++i)
			{
				var unit = units[i];
				var level = Research.LearnedLevel(unit.Type, unit.DescriptionId);
				unit.Level = level;
				units[i] = unit;
				var descr = Config.Unit[unit.DescriptionId];
				var unitLevel = descr.Level(level);
				var cost = unitLevel.Cost;
				if (unit.Count <= 0 || unit.Count >= 1000)
					return null;
				cost.Value *= unit.Count;
				resources += cost;
				produceTime += descr.ProduceTime.Mul(unit.Count);
			}
			// The immediate production price and the price of buying every needed resource are
			// summed in thousandths. The total is then divided by 1000, rounding up; for example,
			// 12345 becomes 13.
			var time = Config.Building.ImmediateCost(produceTime, ImmediateType.Troops, 1000);
			for (var i = 0; i != BelriNex.Model.Types.Resources.All.Length; ++i)
			{
				var res = BelriNex.Model.Types.Resources.All[i];
				if (resources[res] > 0)
					time.Value += Config.Shop.ResourcePrice(resources[res], res, 1000);
			}
			time.Value = (time.Value + 999) / 1000;
			return time;
		}
	}
}
