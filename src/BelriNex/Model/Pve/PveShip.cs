/*
 * Tracks a PvE ship's cargo hold and two unit lists, the player's own units and clan units, tied
 * to a path and a context. Loading and unloading go through the context, and it refuses them
 * unless the path reports the ship at home and not sailing. Fights pick single units by a flat
 * index across both lists, reduce their counts, and leave zero-count entries until Cleanup
 * compacts them. Every change calls Modified so the context marks the map as changed. Unit levels
 * follow research through the Researched and PositionChanged event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.Pve
{
	public class PveShip
	{
		private readonly IPveContext _context;

		/// <summary>
		/// Order in which AddResources hands out leftover single units once scaling has rounded
		/// down.
		/// </summary>
		private static readonly ResourceId[] GiveRound = new[] { ResourceId.Gems, ResourceId.Gold, ResourceId.Steam };
		
		private ILogger _log;

		[Version(1, 0)]
		public Resources Hold;
		public IList<Weapon> Units;
		[Version(2, 0)]
		public IList<Weapon> ClanUnits;
		private readonly PvePath _path;

		public PveShip(LogMaker.Factory logFactory, IPveContext context, PvePath path)
		{
			_log = LogMaker.GetClassLogger(logFactory, typeof(PveShip));
			_context = context;
			_path = path;	
			// Both handlers are attached here and are never detached, so the path and the context
			// keep this ship reachable.
			_path.PositionChanged += PositionChanged;
			context.Researched += Researched;
			Units = new List<Weapon>();
			ClanUnits = new List<Weapon>();
		}

		public int UnitsWeight { get { return _context.Config.WeaponWeight(Units); } }
		public int ClanUnitsWeight { get { return _context.Config.WeaponWeight(ClanUnits); } }
		public int HoldCapacity { get { return _context.Ship.Hold; } }
		/// <summary>
		/// A hold filled exactly to capacity already counts as overloaded.
		/// </summary>
		public bool Overload { get { return HoldCapacity <= Hold.Total; } }
		public bool HasUnits { get { return Units.Count + ClanUnits.Count > 0; } }
		public PveReply CanSail
		{
			get
			{
				if (Overload)
					return PveReply.StorageFilled;
				if(!HasUnits)
					return PveReply.NoUnits;
				return PveReply.Success;
			}
		}

		public int UnitsWeightAgains(int monster)
		{
			return UnitsWeightAgains(Units, monster) + UnitsWeightAgains(ClanUnits, monster);
		}

		public int UnitsPower(int monster)
		{
			return PveFight.UnitsPower(_context.Config, monster, Units, ClanUnits);
		}

		public int CountUnits()
		{
			return CountUnits(Units) + CountUnits(ClanUnits);
		}

		/// <summary>
		/// Returns the percentage of capacity that would be used after adding add, rounded down by
		/// integer division; for example, a hold of 30 plus 20 with capacity 200 gives 50*100/200 =
		/// 25.
		/// </summary>
		public int Load(Resources add)
		{
			return ((Hold + add).Total * 100) / HoldCapacity;
		}

		public void Reset()
		{
			Hold = new Resources();
			Units.Clear();
			ClanUnits.Clear();
			Modified();
		}

		/// <summary>
		/// idx counts single units across Units first and then ClanUnits; if it is still
		/// non-negative after all of Units, the remainder indexes ClanUnits. Returns the power of
		/// the chosen unit, or 0 if idx is past both lists.
		/// </summary>
		public int RemoveUnit(int idx, List<Weapon> lostUnits, List<Weapon> lostClanUnits, int monsterPower, IRandom random)
		{
			var power = RemoveUnit(Units, ref idx, lostUnits, monsterPower, random);
			if(idx >= 0)
				power = RemoveUnit(ClanUnits, ref idx, lostClanUnits, monsterPower, random);
			return power;
		}

		public bool AtHome { get { return _path.AtHome; } }

		public void Cleanup()
		{
			Cleanup(Units);
			Cleanup(ClanUnits);
			Modified();
		}

		/// <summary>
		/// Adds as much of value as fits in the free hold space. If all of it fits it is added
		/// whole; otherwise it is scaled by left/oldTotal, negatives in gold or steam are clamped
		/// to 0, and the space still free after rounding is filled one unit at a time, cycling
		/// Gems, Gold, Steam among resources value still has. For example, with 10 free and a
		/// scaled part totalling 8, two more single units are given.
		/// </summary>
		public void AddResources(Resources value)
		{
			var ship = _context.Ship;
			var oldTotal = value.Total;
			if (oldTotal <= 0)
				return;
			var left = ship.Hold - Hold.Total;
			if(left <= 0)
				return;
			Modified();
			if(left >= oldTotal)
				Hold += value; 
			else if(left > 0)
			{
				var leftValue = value.MulDiv(left, oldTotal);
				Hold += leftValue;
				if (Hold[ResourceId.Gold] < 0)
				{
					_log.Error("had negative resource {0}, {1}", Hold, _context);
					Hold[ResourceId.Gold] = 0;
				}
				if (Hold[ResourceId.Steam] < 0)
				{
					_log.Error("had negative resource {0}, {1}", Hold, _context);
					Hold[ResourceId.Steam] = 0;
				}
				left -= leftValue.Total;
				if(left < 0)
					_log.Error("left<0 {0} {1} {2} {3} {4}", value, leftValue, Hold, left, oldTotal);
				value -= leftValue; 
				for (int i = 0; left > 0; ++i)
				{
					var rid = GiveRound[i % GiveRound.Length];
					if(value[rid] > 0)
					{
						++Hold[rid];
						--value[rid];
						--left;
					}
				}
			}
		}

		/// <summary>
		/// With doIt false this only checks: the home position, room for the new weight in Room and
		/// ClanRoom, and the context's TakeUnits with doIt false. With doIt true the units are
		/// taken and merged into the lists.
		/// </summary>
		public PveReply LoadUnits(Weapon[] units, Weapon[] clanUnits, bool paid, bool doIt)
		{
			if (_path.Sailing || !_path.AtHome)
				return PveReply.NotHome;
			var ship = _context.Ship;
			var newWeight = UnitsWeight + _context.Config.WeaponWeight(units);
			var newClanWeight = ClanUnitsWeight + _context.Config.WeaponWeight(clanUnits);
			if (ship == null || ship.Room < newWeight || ship.ClanRoom < newClanWeight)
				return PveReply.NoRoom;
			// check that player has this units
			if (!_context.TakeUnits(units, clanUnits, paid, doIt))
				return PveReply.NoUnits;
			// store units
			if (doIt)
			{
				AddUnits(Units, units);
				AddUnits(ClanUnits, clanUnits);
				Modified();
			}
			return PveReply.Success;
		}

		/// <summary>
		/// Heroes are skipped; any other unit that cannot be removed in full raises an exception
		/// rather than returning a reply.
		/// </summary>
		internal void RemoveUnits(Weapon[] usedUnits, Weapon[] clanUnits)
		{
			foreach (var usedUnit in usedUnits)
			{
				if (usedUnit.IsHero())
					continue;
				var reply = RemoveUnit(usedUnit.DescriptionId, usedUnit.Level, usedUnit.Count, false, true);
				if (reply != PveReply.Success)
					throw new Exception(string.Format("Failed to remove unit: {0}, {1}", usedUnit, reply));
			}
			foreach (var unit in clanUnits)
			{
				var reply = RemoveUnit(unit.DescriptionId, unit.Level, unit.Count, true, true);
				if (reply != PveReply.Success)
					throw new Exception(string.Format("Failed to remove clan unit: {0}, {1}", unit, reply));
			}
		}

		public PveReply SinkUnits(UnitDescription unit, int level, int count, bool clan, bool doIt)
		{
			if (_path.Sailing || !_path.AtHome)
				return PveReply.NotHome;
			if (count <= 0)
				throw new Exception(string.Format("Negative amount of units to sink {0}: {1}", unit, count));
			return RemoveUnit(unit.Id, level, count, clan, doIt);
		}

		/// <summary>
		/// Acts only on the first WeaponType.Unit entry with matching id and level; if that entry
		/// has fewer than count, later entries are not tried. An entry that reaches zero is removed
		/// from the list.
		/// </summary>
		private PveReply RemoveUnit(int unit, int level, int count, bool clan, bool doIt)
		{
			var units = clan ? ClanUnits : Units;
			for (int i = 0; i != units.Count; i++)
			{
				var u = units[i];
				if (u.Type != WeaponType.Unit || u.DescriptionId != unit || u.Level != level)
					continue;
				if(u.Count < count)
					return PveReply.NoUnits;
				if (doIt)
				{
					u.Count -= count;
					if(u.Count == 0)
						units.RemoveAt(i);
					else
						units[i] = u;
					Modified();
				}
				return PveReply.Success;
			}
			return PveReply.NoUnits;
		}

		public PveReply UnloadHold(bool doIt)
		{
			if (_path.Sailing || !_path.AtHome)
				return PveReply.NotHome;
			// hold is passed by ref, so Hold is reduced by whatever value hold has after the
			// committing call. The first call only checks whether storage can take it.
			var hold = Hold;
			if (hold == Resources.Empty)
				return PveReply.NotExist;
			if(!_context.AddResource(ref hold, false))
				return PveReply.StorageFilled;
			if (doIt)
			{
				_context.AddResource(ref hold, true);
				Hold -= hold;
				Modified();
			}
			return PveReply.Success;
		}

		public void LoadHold(ResourceId resource, int count)
		{
			Hold[resource] += count;
			Modified();
		}

		/// <summary>
		/// Subtracts each entry's count from idx until idx goes negative, which selects that entry.
		/// The unit dies if its PvE power is at most monsterPower, or else if a random draw bounded
		/// by its power falls below monsterPower. A dead unit's count drops by one and the entry
		/// stays in the list even at zero.
		/// </summary>
		internal int RemoveUnit(IList<Weapon> units, ref int idx, List<Weapon> lostUnits, int monsterPower,
			IRandom random)
		{
			for (int i = 0; i != units.Count; i++)
			{
				var u = units[i];
				idx -= u.Count;
				if(idx >= 0)
					continue;
				var config = _context.Config.Unit[u.DescriptionId];
				var level = config.Level(u.Level);
				var power = level.PvePower;
				// check whether the monster kills this unit
				if (power <= monsterPower || random.Next(power) < monsterPower)
				{
					u.Count--;
					units[i] = u;
					AddLostUnit(lostUnits, u);
					Modified();
				}
				return power;
			}
			return 0;
		}

		private void Modified()
		{
			_context.SetMapModified();
		}

		/// <summary>
		/// Applies only while at home, and only to the first own-unit entry of that type and id;
		/// clan units are not touched.
		/// </summary>
		public void Researched(WeaponType type, int id, int level)
		{
			if (_path.AtHome)
			{
				for (int i = 0; i != Units.Count; i++)
				{
					var u = Units[i];
					if (u.Type != type || u.DescriptionId != id)
						continue;
					u.Level = level;
					Units[i] = u;
					Modified();
					break;
				}
			}
		}

		/// <summary>
		/// On reaching home, raises each own unit to the context's learned level; levels are never
		/// lowered.
		/// </summary>
		private void PositionChanged()
		{
			if (_path.AtHome)
			{
				for (int i = 0; i != Units.Count; i++)
				{
					var u = Units[i];
					var learned = _context.LearnedLevel(u.Type, u.DescriptionId);
					if (learned <= u.Level)
						continue;
					u.Level = learned;
					Units[i] = u;
					Modified();
				}				
			}
		}

		private static void AddUnits(IList<Weapon> dest, Weapon[] units)
		{
			for (int i = 0; i != units.Length; i++)
				AddUnit(dest, units[i]);
		}

		/// <summary>
		/// Merges into an entry with the same type, id and level by adding counts, otherwise
		/// appends source.
		/// </summary>
		private static void AddUnit(IList<Weapon> dest, Weapon source)
		{
			var added = false;
			for (int i = 0; i != dest.Count; i++)
			{
				var unit = dest[i];
				if (unit.Type != source.Type || unit.DescriptionId != source.DescriptionId || unit.Level != source.Level)
					continue;
				unit.Count += source.Count;
				dest[i] = unit;
				added = true;
				break;
			}
			if (!added)
				dest.Add(source);
		}
		
		/// <summary>
		/// Lost units are merged by id and level only, each call adding one; a new entry starts at
		/// count 1.
		/// </summary>
		private static void AddLostUnit(List<Weapon> lostUnits, Weapon unit)
		{
			var added = false;
			for (int i = 0; i != lostUnits.Count; i++)
			{
				var lu = lostUnits[i];
				if (lu.DescriptionId != unit.DescriptionId)
					continue;
				if (lostUnits[i].Level == unit.Level)
				{
					lu = lostUnits[i];
					lu.Count++;
					lostUnits[i] = lu;
					added = true;
					break;
				}
			}
			if (!added)
				lostUnits.Add(new Weapon(unit.Type, unit.DescriptionId, unit.Level, 1));
		}

		/// <summary>
		/// Sums weight times count for units the monster is vulnerable to; monster 0 means no
		/// monster config, so the result is 0.
		/// </summary>
		private int UnitsWeightAgains(IList<Weapon> units, int monster)
		{
			var config = _context.Config.Unit;
			var weight = 0;
			var config1 = monster == 0 ? null : _context.Config.Pve.Monsters[monster];
			foreach (var u in units)
			{
				if (config1 == null || !config1.VulnerableTo(u.DescriptionId))
					continue;
				weight += config[u.DescriptionId].Weight*u.Count;
			}
			return weight;
		}

		private int CountUnits(IList<Weapon> units)
		{
			var result = 0;
			foreach (var u in units)
			{
				result += u.Count;
			}
			return result;
		}

		/// <summary>
		/// Stable in-place compaction of entries with non-zero count; counts [2,0,5] become [2,5]
		/// with j = 2, which is then passed to Trim.
		/// </summary>
		private void Cleanup(IList<Weapon> weapons)
		{
			int j = 0;
			for (int i = 0; i != weapons.Count; i++)
			{
				if (weapons[i].Count != 0)
				{
					if(j != i)
						weapons[j] = weapons[i];
					++j;
				}
			}
			weapons.Trim(j);
		}
	}
}
