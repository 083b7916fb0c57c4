/*
 * Holds every object in one battle, bucketed by object type, and keeps the indexes built around
 * them: a 64-wide start map of initial footprints, a wall grid, per-cell lists of attacking units,
 * tower coverage maps and an id lookup. Complete must run once after construction to load the
 * defender's buildings and obstacles and build the maps. Add and Remove only queue objects; Tick
 * applies the queued additions, ticks attackers, then defenders, then other ticking objects, and
 * applies the queued removals last. Unit movement reaches the towers through RegisterInMaps,
 * UnitMoved and UnregisterInMaps, which tell each covering building to start or stop aiming at the
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.User;
using BelriNex.Model.Types;

namespace BelriNex.Model.Battle
{
	public class BattleObjectsPack
	{
		/// <summary>
		/// One list per BattleObjectType, indexed by the enum's integer value; the bit masks used
		/// by HasAny and AppendTypes use the same numbering.
		/// </summary>
		public List<BattleObject>[] Objs;
		/// <summary>
		/// Last id handed out; Add pre-increments it, so ids start at 1 and Find treats ids of 0 or
		/// below as absent.
		/// </summary>
		private int _objectId;

		private readonly List<BattleObject> _newObjects = new List<BattleObject>();
		private readonly List<BattleObject> _removedObjects = new List<BattleObject>();
		/// <summary>
		/// Positions of walls removed in the latest removal pass; cleared at the start of each
		/// pass.
		/// </summary>
		private readonly List<FVector> _removedWalls = new List<FVector>();

		/// <summary>
		/// Every unit ever added, alive or dead; MakeDamage reads it to place graves.
		/// </summary>
		private readonly List<BattleUnit> _units = new List<BattleUnit>();

		private readonly Dictionary<int, LiveBattleObject> _id2Obj = new Dictionary<int, LiveBattleObject>();
		
		public int InitialAverageWallsHp { get; private set; }

		/// <summary>
		/// Every defender building in the defender's order, including disarmed ones that never
		/// enter Objs; MakeDamage reports on this array by index.
		/// </summary>
		internal BattleBuilding[] Buildings { get; private set; }

		private readonly Battle _battle;

		internal const int MapLength = 64*64;

		/// <summary>
		/// Wall grid with width and height twice the city size plus one, addressed as X + Y *
		/// _wallsW after converting a position with PFMap.FVector2Local.
		/// </summary>
		private int[] _walls;
		private int _wallsW;

		private int[] _startMap;

		public TowersMap GroundTowers;
		public TowersMap AirTowers;
		private MultiLinkedListHead<BattleUnit>[] _groundAttackers;
		private MultiLinkedListHead<BattleUnit>[] _airAttackers;
		
		private MultiLinkedListHead<BattleUnit> _tickingAttackers;
		private MultiLinkedListHead<BattleUnit> _tickingDefenders;
		private readonly List<BattleObject> _tickingBuildings = new List<BattleObject>();
		
		internal int GoldMinesSumCapacity, SteamMinesSumCapacity;
		internal int GoldStoragesSumCapacity, SteamStoragesSumCapacity;
		
		/// <summary>
		/// Counts building removals, so a caller can compare a stored value to notice that
		/// buildings changed.
		/// </summary>
		public int Mod { get; private set; }

		internal BattleObjectsPack(Battle battle)
		{
			_battle = battle;
			Objs = new List<BattleObject>[EnumUtils.Length<BattleObjectType>()];
			for (int i = 0; i < Objs.Length; i++)
			{
				Objs[i] = new List<BattleObject>();
			}
			_objectId = 0;
			InitialAverageWallsHp = 0;

			var size = battle.Config.Building.CitySize;
			// Attacker buckets cover a quarter of the city cells each; a bucket is initialised
			// only when first used.
			_groundAttackers = new MultiLinkedListHead<BattleUnit>[size.WidthInt/2*size.HeightInt/2];
			_airAttackers = new MultiLinkedListHead<BattleUnit>[size.WidthInt/2*size.HeightInt/2];
			
			_tickingAttackers.CheckInit(0);
			_tickingDefenders.CheckInit(0);

			_wallsW = size.WidthInt * 2 + 1;
			_walls = new int[_wallsW * (size.HeightInt * 2 + 1)];
			Mod = 0;
		}

		private MultiLinkedListHead<BattleUnit>[] Attackers(bool air)
		{
			return air ? _airAttackers : _groundAttackers;
		}

		internal void Complete()
		{
			AddDefenderBuildingsAndObstacles();
			MakeStartMap();
			
			// Tower maps are built last because they take this pack and the buildings loaded
			// above.
			GroundTowers = new TowersMap(_battle, this, DamageBits.Ground);
			AirTowers = new TowersMap(_battle, this, DamageBits.Air);
		}

		private void MakeStartMap()
		{
			// Each cell holds bits: 4 for any object's footprint, 1 for a building footprint grown
			// by one cell, 2 for an obstacle footprint.
			_startMap = new int[MapLength];
			MakeStartMap(Buildings);
			MakeStartMap(Objs[(int)BattleObjectType.Obstacle].Cast<IBattleCityObject>());
		}

		internal int CheckPos(Vector pos)
		{
			// Row-major index on a 64-wide grid: position (3, 2) reads cell 3 + 64 * 2 = 131; no
			// bounds check here, unlike HasBuildingOnStart.
			return StartMapValue(pos.X + 64 * pos.Y);
		}

		internal int StartMapValue(int id)
		{
			return _startMap[id];
		}

		private void MakeStartMap(IEnumerable<IBattleCityObject> bb)
		{
			var bounds = Rect.FromOffsetAndSize(new Vector(), _battle.Config.Building.CitySize.ToSize());
			foreach (var ibb in bb)
			{
				var block = ibb.Rect().ToRect;
				block.OrInner(_startMap, 4, 64);

				// Traps and Tesla turrets keep only the footprint bit 4 and get no blocking bits.
				if (ibb.Type == BattleObjectType.BldTrap)
					continue;
				if (ibb.Type == BattleObjectType.BldTower && ((BattleBuilding) ibb).Description.SpecialType == SpecialBuilding.TurretTesla)
					continue;

				byte val;
				if (ibb.Type == BattleObjectType.Obstacle)
				{
					val = 2;
				} else
				{
					val = 1;
					// The expanded building rectangle is clipped to the city bounds so the
					// one-cell margin never writes outside the grid.
					block = block.Expand(1).Intersection(bounds);
				}
				block.OrInner(_startMap, val, 64);	
			}
		}


		public bool HasBuildingOnStart(Vector pos)
		{
			var id = pos.X + 64 * pos.Y;
			if (id < 0 || id >= _startMap.Length)
				return false;
			return (_startMap[id] & 4) != 0;
		}

		private void AddDefenderBuildingsAndObstacles()
		{
			var b = _battle.Defender.Buildings;
			var ob = _battle.Defender.Obstacles;
			PrepareCapacities();
			
			Buildings = new BattleBuilding[b.Length];
			int totalWallHp = 0;
			int nWalls = 0;
			for (int i = 0; i < b.Length; i++)
			{
				var bb = new BattleBuilding(_battle, b[i], i);
				Buildings[i] = bb;
				// Disarmed buildings stay in Buildings but are never added; the id map entry must
				// follow Add, because Add assigns the id.
				if (!bb.Disarmed)
				{
					Add(bb);
					_id2Obj[bb.Id] = bb;
				}
				if (bb.Type == BattleObjectType.BldWall)
				{
					totalWallHp += bb.MaxHitPoints;
					nWalls++;
				}
			}
			// Integer average of wall max hit points, e.g. walls of 1000 and 1500 give 1250; with
			// no walls it falls back to 3000.
			InitialAverageWallsHp = nWalls == 0 ? 3000 : totalWallHp/nWalls;

			var obstacles = ob;
			for (int i = 0; i < obstacles.Length; i++)
			{
				var o = obstacles[i];
				// Obstacles with description id 1 and obstacles without a fixed position are left
				// out.
				if (o.DescriptionId != 1)
				{
					var od = _battle.Config.Obstacle[o.DescriptionId];
					if (od.FixedPosition)
					{
						var po = new BattleObstacle(_battle, o);
						Add(po);
					}
				}
			}

			// Applies the queued adds at once so the buildings are in Objs before the start map
			// and tower maps are built.
			ProcessAddedObjs();
		}

		private void PrepareCapacities()
		{
			_battle.Defender.SumCapacities(_battle.Config, out GoldStoragesSumCapacity, out GoldMinesSumCapacity, 
				out SteamStoragesSumCapacity, out SteamMinesSumCapacity);
		}

		public int GetDefenderImportantBuildingsCount()
		{
			return Objs[(int)BattleObjectType.BldResource].Count + 
				Objs[(int)BattleObjectType.BldGeneric].Count;
		}

		public IEnumerable<BattleObject> IterateAll()
		{
			for (int i = 0; i < Objs.Length; i++)
				foreach (var o in Objs[i])
					yield return o;
		}

		/// <summary>
		/// Bit i of bits selects Objs[i]; true as soon as one selected type has any object.
		/// </summary>
		public bool HasAny(int bits)
		{
			for (int i = 0; i < Objs.Length; i++)
            {
                if ((bits & (1 << i)) != 0 && Objs[i].Count > 0)
                    return true;
            }
            return false;
		}

		public void AppendTypes(List<BattleObject> collection, int bits)
		{
			for (int i = 0; i < Objs.Length; i++)
			{
				if ((bits & (1 << i)) != 0)
					collection.AddRange(Objs[i]);
			}
		}

		/// <summary>
		/// Objects for which filter returns true are skipped, so the filter names what to exclude.
		/// </summary>
		public void AppendTypes(List<BattleObject> collection, int bits, Func<BattleObject, bool> filter)
		{
			for (int i = 0; i < Objs.Length; i++)
			{
				if ((bits & (1 << i)) != 0)
				{
					var ll = Objs[i];
					for (int j = 0; j < ll.Count; j++)
					{
						var ob = ll[j];
						if (!filter(ob))
							collection.Add(ob);
					}
				}
			}
		}

		public List<BattleObject> AppendBuildings(List<BattleObject> list)
		{
			for (int i = 0; i < BattleObject.BuildingTypes.Length; i++)
				list.AddRange(Objs[(int)BattleObject.BuildingTypes[i]]);
			return list;
		}

		public void AppendBuildingsAndTraps(List<BattleObject> list)
		{
			for (int i = 0; i < BattleObject.BuildingTypesWithTraps.Length; i++)
				list.AddRange(Objs[(int)BattleObject.BuildingTypesWithTraps[i]]);
		}


		public List<BattleObject> AppendBuildingsAndObstacles(List<BattleObject> list)
		{
			for (int i = 0; i < BattleObject.BuildingTypesWithTraps.Length; i++)
				list.AddRange(Objs[(int)BattleObject.BuildingTypesWithObstacles[i]]);
			return list;
		}

		public void AppendVisibleDefenders(List<BattleObject> list)
		{
			for (int i = 0; i < BattleObject.BuildingTypes.Length; i++)
				list.AddRange(Objs[(int)BattleObject.BuildingTypes[i]]);
			// RemoveAll runs over the whole list, so entries already in it before the call are
			// filtered too.
			list.RemoveAll(UnitBehaviourUtils.FilterTesla);
			list.AddRange(Objs[(int)BattleObjectType.DefenderUnit]);
		}

		public bool HasDefenderUnits()
		{
			return Objs[(int) BattleObjectType.DefenderUnit].Count > 0;
		}

		public bool HasDefenderUnits(DamageBits damageBits)
		{
			var objs = Objs[(int) BattleObjectType.DefenderUnit];
			for (int i = 0; i < objs.Count; i++)
			{
				if ((((BattleUnit) objs[i]).Description.ReceiveDamageBits & damageBits) != 0)
					return true;
			}
			return false;
		}

		public void AppendDefenderUnits<T>(List<T> list, DamageBits damage, Func<T, bool> filter = null) where T : BattleObject
		{
			var objs = Objs[(int)BattleObjectType.DefenderUnit];
			for (int i = 0; i < objs.Count; i++)
			{
				var ob = objs[i];
				if ((((BattleUnit)ob).Description.ReceiveDamageBits & damage) != 0)
				{
					if (filter == null || filter((T)ob))
						list.Add((T)ob);
				}
			}
		}

		public void AppendAttackerUnits<T>(List<T> list, DamageBits damage) where T : BattleObject
		{
			var objs = Objs[(int)BattleObjectType.AttackerUnit];
			for (int i = 0; i < objs.Count; i++)
			{
				var ob = objs[i];
				if ((((BattleUnit)ob).Description.ReceiveDamageBits & damage) != 0)
					list.Add((T) ob);
			}
		}

		public bool HasWall(int ind)
		{
			return (_walls[ind] & (int)WallFlags.Wall) != 0;
		}

		/// <summary>
		/// WallNear bits are never cleared on removal, so this also reports cells that were next to
		/// a wall that is now gone.
		/// </summary>
		public bool HadWallNear(int ind)
		{
			return (_walls[ind] & (int) WallFlags.WallNear) != 0;
		}

		private void AddTicking(BattleObject b)
		{
			var u = b as BattleUnit;
			if (u != null)
			{
				if (u.Side == BattleSide.Attacker)
					_tickingAttackers.Add(u);
				else
					_tickingDefenders.Add(u);
			}
			else
			{
				_tickingBuildings.Add(b);
			}
		}
		
		private void RemoveTicking(BattleObject b)
		{
			var u = b as BattleUnit;
			if (u != null)
			{
				if (u.Side == BattleSide.Attacker)
					_tickingAttackers.Remove(u);
				else
					_tickingDefenders.Remove(u);
			}
			else
			{
				_tickingBuildings.Remove(b);
			}
		}

		/// <summary>
		/// Puts an object into the type list, the ticking lists and, for units, the id map and
		/// attacker buckets; a wall also marks its cell as Wall and its 3x3 neighbourhood as
		/// WallNear.
		/// </summary>
		private void DoAdd(BattleObject b)
		{
			Objs[(int) b.Type].Add(b);
			if (b.Ticking)
				AddTicking(b);
			
			var u = b as BattleUnit;
			if (u != null)
			{
				_id2Obj[u.Id] = u;
				RegisterInMaps(u);
			}
			if (b.Type == BattleObjectType.BldWall)
			{
				var rel = PFMap.FVector2Local(b.Position.X, b.Position.Y);
				int ind = rel.X + rel.Y*_wallsW;
				_walls[ind] |= (int) WallFlags.Wall;
				for (int i = -1; i <= 1; i++)
				{
					for (int j = -1; j <= 1; j++)
					{
						_walls[ind + j + i * _wallsW] |= (int) WallFlags.WallNear;
					}	
				}
			}
		}

		/// <summary>
		/// Undoes DoAdd and also drops buildings from the tower maps matching their attack bits, so
		/// Complete must have run before any building is removed.
		/// </summary>
		private void DoRemove(BattleObject b)
		{
			Objs[(int)b.Type].Remove(b);
			if (b.Ticking)
				RemoveTicking(b);
			
			var bb = b as BattleBuilding;
			if (bb != null)
			{
				if ((bb.AttackBits & DamageBits.Ground) != 0)
					GroundTowers.Remove(bb);
				if ((bb.AttackBits & DamageBits.Air) != 0)
					AirTowers.Remove(bb);
				Mod++;
				_id2Obj.Remove(bb.Id);
			}

			var u = b as BattleUnit;
			if (u != null)
			{
				UnregisterInMaps(u);
				_id2Obj.Remove(u.Id);
			}
			if (b.Type == BattleObjectType.BldWall)
			{
				var local = PFMap.FVector2Local(b.Position.X, b.Position.Y);
				_walls[local.X+local.Y*_wallsW] &= ~(int) WallFlags.Wall;
				_removedWalls.Add(b.Position);
			}
		}

		/// <summary>
		/// Scratch lists reused by every call that asks a TowersMap for building ids.
		/// </summary>
		private List<int> _temp1 = new List<int>();
		private List<int> _temp2 = new List<int>();
		public void Tick()
		{
			// Objects queued since the last tick join before anything ticks, and objects queued
			// during ticks join afterwards; removals wait until the end so the lists are not
			// changed while being walked.
			ProcessAddedObjs();
			
			int outTick = _battle.CurrentTick;
			foreach (var attacker in _tickingAttackers.GetEnumerator())
			{
				attacker.Tick(outTick);
			}
			foreach (var defender in _tickingDefenders.GetEnumerator())
			{
				defender.Tick(outTick);
			}
			for (int i = 0; i < _tickingBuildings.Count; i++)
			{
				_tickingBuildings[i].Tick(outTick);
			}
			ProcessAddedObjs();
			ProcessRemovedObjs();
		}

		public LiveBattleObject Find(int id)
		{
			return id <= 0 ? null : _id2Obj.GetOrDefault(id, null);
		}

		public bool RemovedWallNear(FVector v)
		{
			for (int i = 0; i < _removedWalls.Count; i++)
			{
				// Compares against a fixed threshold, using only walls removed in the latest
				// removal pass.
				if (_removedWalls[i].SDistanceTo256(v) < 9437184)
					return true;
			}
			return false;
		}

		private void ProcessRemovedObjs()
		{
			_removedWalls.Clear();
			for (int i = 0; i < _removedObjects.Count; i++)
				DoRemove(_removedObjects[i]);
			for (int i = 0; i < _removedObjects.Count; i++)
				_battle.OnBattleObjectRemoved(_removedObjects[i]);
			
			// Removed objects are first taken out of all indexes, then reported to the battle,
			// then passed to navigation, before the queue is emptied.
			_battle.Nav.InvalidateOnRemove(_removedObjects);
			
			_removedObjects.Clear();
		}

		private void ProcessAddedObjs()
		{
			for (int i = 0; i < _newObjects.Count; i++)
				DoAdd(_newObjects[i]);
			for (int i = 0; i < _newObjects.Count; i++)
				_battle.OnBattleObjectAdded(_newObjects[i]);
			_newObjects.Clear();
		}

		public void Add(BattleObject obj)
		{
			// The id is set when queued, not when the object joins Objs, so Find can only see it
			// after the next ProcessAddedObjs.
			obj.Id = _objectId = _objectId + 1;
			obj.Battle = _battle;
			_newObjects.Add(obj);
			if (obj is BattleUnit)
				_units.Add((BattleUnit) obj);
		}

		public void Remove(BattleObject obj)
		{
			_removedObjects.Add(obj);
		}

		public bool HaveAttackers()
		{
			return Objs[(int)BattleObjectType.AttackerUnit].Count > 0 || Objs[(int)BattleObjectType.Spell].Count > 0;
		}

		public int CountAttackers()
		{
			return Objs[(int)BattleObjectType.AttackerUnit].Count;
		}

		/// <summary>
		/// Any spell, or any attacker unit whose description is not a healer, counts as damaging.
		/// </summary>
		public bool HaveDamagingAttackers()
		{
			if (Objs[(int) BattleObjectType.Spell].Count > 0)
				return true;
			var attackers = Objs[(int) BattleObjectType.AttackerUnit];
			foreach (var u in attackers)
			{
				if (!((BattleUnit) u).Description.IsHealer())
					return true;
			}
			var spells = Objs[(int) BattleObjectType.Spell];
			foreach (var u in spells)
			{
				if (!(u is HealSpell))
					return true;
			}
			return false;
		}

		public BattleDamage MakeDamage()
		{
			var damage = new BattleDamage
						{
							BuildingId = new int[Buildings.Length],
							BuildingDamage = new int[Buildings.Length]
						};
			var mines = new List<MineDamage>();
			var resHp = new List<int>();
			for (int i = 0; i != damage.BuildingDamage.Length; i++)
			{
				var b = Buildings[i];
				damage.BuildingId[i] = b.Description.Id;
				// Activated traps report 100 instead of their received damage; arrays are parallel
				// to Buildings.
				damage.BuildingDamage[i] = b.ActivatedTrap ? 100 : b.DamageReceived;
				var md = b.LevelDescription as MineLevel;
				if (md != null)
					mines.Add(new MineDamage(i, b.ResourceLost(md.ProductionResource)));
				if (b.Resources.Total > 0)
					resHp.Add(b.HitPoints);
			}
			damage.Mines = mines.ToArray();
			damage.ResourceBuildingsHp = resHp.ToArray();
			
			var graveList = new List<FVector>();
			foreach (var u in _units)
			{
				if (!u.Alive)
				{
					// Puts the grave at the centre of the dead unit's cell: XInt 5 gives (5 * 2 +
					// 1) / 2 = 5.5.
					var graveTest = new FVector(new FInt(u.Position.XInt*2+1)/2, new FInt(u.Position.YInt*2+1)/2);
					if (graveList.Contains(graveTest))
					{
						// If the centre is taken, the first free spot of the eight neighbours is
						// used; if all eight are taken, the grave shares the centre.
						for (int i = 0; i < 8; i++)
						{
							var test = graveTest + new FVector(Vector.OffsetX[i], Vector.OffsetY[i], false);
							if (!graveList.Contains(test))
							{
								graveTest = test;
								break;
							}
						}
					}
					graveList.Add(graveTest);
				}
			}
			damage.Graves = graveList.ToArray();

			return damage;
		}

		public override string ToString()
		{
			return string.Join(",", AppendBuildingsAndObstacles(new List<BattleObject>()).Select(building => building.ToString()).ToArray());
		}

		public TowersMap TowersForUnit(UnitDescription unit)
		{
			// Only units receiving exactly Ground damage use the ground map; any other mix, such
			// as ground plus air, uses the air map.
			return unit.ReceiveDamageBits != DamageBits.Ground ? AirTowers : GroundTowers;
		}

		/// <summary>
		/// Yields units in the bucket holding position and then in each neighbouring bucket two
		/// units away along every Vector offset, first ground then air, each filtered by its flag.
		/// </summary>
		public IEnumerable<BattleUnit> IterateAttackersNear(FVector position, bool ground = true, bool air = true)
		{
			for (int i = 0; i < 2; i++)
			{
				MultiLinkedListHead<BattleUnit>[] attackers;
				if (i == 0)
				{
					if (!ground)
						continue;
					attackers = _groundAttackers;
				} else
				{
					if (!air)
						continue;
					attackers = _airAttackers;	
				}
				var ind = GroundTowers.Pos2Index(position);
				foreach (var u in attackers[ind].GetEnumerator())
					yield return u;
				var offsetX = Vector.OffsetX;
				var offsetY = Vector.OffsetY;
				for (int j = 0; j < offsetX.Length; j++)
				{
					ind = GroundTowers.Pos2IndexChecking(position + new FVector(offsetX[j]*2, offsetY[j]*2, false));
					if (ind < 0 || attackers[ind].Empty)
						continue;
					foreach (var u in attackers[ind].GetEnumerator())
						yield return u;
				}
			}
		}

		public bool HasAirAttackersNear(BattleUnit unit)
		{
			var arr = _airAttackers;
			var ind = GroundTowers.Pos2Index(unit.Position);
			// EmptyOrOne lets the unit itself not count in its own bucket; any unit in a
			// neighbouring bucket counts.
			if (!arr[ind].EmptyOrOne(unit))
				return true;
			var offsetX = Vector.OffsetX;
			var offsetY = Vector.OffsetY;
			for (int i = 0; i < offsetX.Length; i++)
			{
				ind = GroundTowers.Pos2IndexChecking(unit.Position + new FVector(offsetX[i]*2, offsetY[i]*2, false));
				if (ind < 0 || arr[ind].Empty)
					continue;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Defenders are never indexed. The bucket index is stored on the unit's behaviour so later
		/// moves and removal find the same bucket, and every building whose coverage includes that
		/// bucket starts aiming at the unit.
		/// </summary>
		public void RegisterInMaps(BattleUnit unit)
		{
			if (unit.Side == BattleSide.Defender)
				return;
			var towersMap = TowersForUnit(unit.Description);
			var ind = towersMap.Pos2Index(unit.Position);
			((UnitBehaviour) unit.Behaviour).TowersIndex = ind;
			var attackers = Attackers(unit.IsAir);
			attackers[ind].CheckInit(1);
			attackers[ind].Add(unit);
			
			towersMap.Get(ind, _temp1);
			for (int i = 0; i < _temp1.Count; i++)
			{
				((TargetingBuildingBehaviour) Find(_temp1[i]).Behaviour).RegisterAim(unit);
			}
		}

		public void UnregisterInMaps(BattleUnit unit)
		{
			if (unit.Side == BattleSide.Defender)
				return;
			// A negative stored index means the unit was never placed, so there is nothing to
			// undo.
			var oldInd = ((UnitBehaviour) unit.Behaviour).TowersIndex;
			if (oldInd < 0)
				return;
			var attackers = Attackers(unit.IsAir);
			// An uninitialised bucket here raises an exception naming the index.
			if (attackers[oldInd].Inited)
				attackers[oldInd].Remove(unit);
			else
				throw new NullReferenceException("not inited " + oldInd);
			var towersMap = TowersForUnit(unit.Description);
			towersMap.Get(oldInd, _temp2);
			for (int i = 0; i < _temp2.Count; i++)
			{
				((TargetingBuildingBehaviour) Find(_temp2[i]).Behaviour).UnregisterAim(unit);
			}
		}

		public void UnitMoved(BattleUnit unit, int old, int now)
		{
			if (unit.Side == BattleSide.Defender)
				return;
			var attackers = Attackers(unit.IsAir);
			if (attackers[old].Inited)
				attackers[old].Remove(unit);
			else
				throw new NullReferenceException("not inited " + old);
			attackers[now].CheckInit(1);
			attackers[now].Add(unit);
			
			var towersMap = TowersForUnit(unit.Description);
			// Moved fills _temp2 with buildings that no longer cover the unit and _temp1 with
			// those that now do; unregistering runs before registering.
			towersMap.Moved(old, now, _temp1, _temp2);
			for (int i = 0; i < _temp2.Count; i++)
			{
				((TargetingBuildingBehaviour) Find(_temp2[i]).Behaviour).UnregisterAim(unit);
			}
			for (int i = 0; i < _temp1.Count; i++)
			{
				((TargetingBuildingBehaviour) Find(_temp1[i]).Behaviour).RegisterAim(unit);
			}
		}

		/// <summary>
		/// Created on first use; a target counts as blocked only while the object recorded for it
		/// is alive, and entries are never removed.
		/// </summary>
		private Dictionary<LiveBattleObject, BattleObject> _blockedTargets = null;
		public void BlockTarget(LiveBattleObject target, BattleObject obj)
		{
			if (_blockedTargets == null)
				_blockedTargets = new Dictionary<LiveBattleObject, BattleObject>();
			_blockedTargets[target] = obj;
		}

		public bool IsBlockedTarget(LiveBattleObject target)
		{
			if (_blockedTargets == null)
				return false;
			BattleObject blocker;
			if (!_blockedTargets.TryGetValue(target, out blocker))
				return false;
			return blocker.Alive;
		}
	}
}
