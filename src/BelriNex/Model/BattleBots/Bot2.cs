using System.Collections.Generic;
using System.Text;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Types;
using BelriNex.Model.User;

namespace BelriNex.Model.BattleBots
{
	/// <summary>
	/// Bot that attacks in waves by its BotType: robots and destroyers land next to the towers,
	/// stealers next to the resource buildings, and each wave takes the unit that comes first in
	/// the type's priority. Spells go at a remaining tower, bombers at the first wall hit. All
	/// draws come from RandomSeed, so a seed replays the same attack. A robot bot plays the whole
	/// battle in Start, so its recorded actions can then be replayed.
	/// </summary>
	public class Bot2 : BotBase
	{
		private const int WaveTicks = 20;

		private readonly BotType _type;
		private readonly bool _robot;
		private readonly IRandom _random;
		private readonly StringBuilder _report = new StringBuilder();
		private readonly List<Vector> _points = new List<Vector>();
		private readonly Dictionary<int, UnitRole> _roles = new Dictionary<int, UnitRole>();
		private UnitPriorities _priorities;
		private bool _spawned;
		private int _nextWave;
		private int _wave;

		public Bot2(Battle.Battle battle, BotType type, bool robot, TestParams testParams = null)
			: base(battle, false)
		{
			_type = type;
			_robot = robot;
			RandomSeed = testParams != null && testParams.UseIt ? testParams.RandomSeed : global::Common.Nexus.Random.Next();
			_random = new SimpleRandom(RandomSeed);
			battle.HittingWall += HittingWall;
		}

		public int RandomSeed { get; private set; }
		public string Report { get { return _report.ToString(); } }
		public FVector FirstUsedSpawnPoint { get; private set; }

		public override void Start()
		{
			base.Start();
			if (_type == BotType.Stealer)
				Battle.SpawnPoints.FindAttackPointsNearResources(_points);
			else
				Battle.SpawnPoints.FindAttackPointsNearTowers(_points);
			if (_points.Count < 3)
				Battle.SpawnPoints.FindClosestPoints(_points);
			MakePriorities();
			_report.AppendFormat("{0} bot, seed {1}, {2} points", _type, RandomSeed, _points.Count);
			if (_robot)
				while (!Battle.Stopped)
					Tick();
		}

		protected override void DoTick()
		{
			if (Battle.CurrentTick < _nextWave || _points.Count == 0)
				return;
			_nextWave = Battle.CurrentTick + WaveTicks + _random.Next(WaveTicks);
			var order = _type == BotType.Stealer ? _priorities.ResourceAttackersPriority : _priorities.DefenceAttackersPriority;
			foreach (var id in order)
			{
				if (!HasUnit(id) || _roles[id] == UnitRole.WallAtacker)
					continue;
				Wave(UnitIndex[id], _points[_random.Next(_points.Count)]);
				break;
			}
			if (_spawned)
				CastSpell();
		}

		/// <summary>
		/// Drops 3 to 5 units of a stack around one cell.
		/// </summary>
		private void Wave(int index, Vector cell)
		{
			var count = 3 + _random.Next(3);
			var used = 0;
			for (var i = 0; i != count; i++)
			{
				var p = new FVector(cell) + new FVector(64 + _random.Next(128), 64 + _random.Next(128), true);
				if (Battle.UseWeapon(index, p, true) != BattleActionResult.Success)
					break;
				if (!_spawned)
					FirstUsedSpawnPoint = p;
				_spawned = true;
				used++;
			}
			_report.AppendFormat("; wave {0}: {1} x{2} at {3}", ++_wave, Battle.Weapons[index].DescriptionId, used, cell);
		}

		private void CastSpell()
		{
			var towers = Battle.Objs.Objs[(int) BattleObjectType.BldTower];
			if (towers.Count == 0)
				return;
			var weapons = Battle.Weapons;
			for (var i = 0; i != weapons.Length; i++)
			{
				if (weapons[i].Type != WeaponType.Spell || weapons[i].Count <= 0)
					continue;
				var target = towers[_random.Next(towers.Count)].Position;
				if (Battle.UseWeapon(i, target, true) == BattleActionResult.Success)
					_report.AppendFormat("; spell {0} at {1}", weapons[i].DescriptionId, target);
				return;
			}
		}

		private void HittingWall(FVector position)
		{
			if (!HasUnit(BattleBot.Bomber))
				return;
			var free = Battle.FindFreePlace(BattleBot.Bomber, position, 24);
			if (free != null && Battle.UseWeapon(UnitIndex[BattleBot.Bomber], free.Value, true) == BattleActionResult.Success)
				_report.AppendFormat("; bomber at {0}", free.Value);
		}

		/// <summary>
		/// Tanks lead against defences, thieves against resources; air units go after the
		/// towers and bombers wait for a wall.
		/// </summary>
		private void MakePriorities()
		{
			var defence = new List<int>();
			var resource = new List<int>();
			foreach (var id in UnitIndex.Keys)
			{
				var unit = Battle.Config.Unit[id];
				_roles[id] = id == BattleBot.Bomber ? UnitRole.WallAtacker
					: id == UserUnit.Thief ? UnitRole.ResourceStealer
					: unit.IsAir() ? UnitRole.TowerAtackerAir
					: UnitRole.TowerAtacker;
				defence.Add(id);
				resource.Add(id);
			}
			defence.Sort((a, b) => Rank(a, UserUnit.Titan, UnitRole.TowerAtacker).CompareTo(Rank(b, UserUnit.Titan, UnitRole.TowerAtacker)));
			resource.Sort((a, b) => Rank(a, UserUnit.Thief, UnitRole.ResourceStealer).CompareTo(Rank(b, UserUnit.Thief, UnitRole.ResourceStealer)));
			_priorities = new UnitPriorities
			{
				AllUnits = new List<int>(UnitIndex.Keys).ToArray(),
				DefenceAttackersPriority = defence.ToArray(),
				ResourceAttackersPriority = resource.ToArray()
			};
		}

		private int Rank(int id, int leader, UnitRole role)
		{
			if (id == leader)
				return 0;
			return (_roles[id] == role ? 1 : 2) * 1000 + id;
		}
	}
}
