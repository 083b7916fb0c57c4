using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using Random = Common.Nexus.Random;

namespace BelriNex.Model.BattleBots
{
	#region

	#region test
	/// <summary>
	/// Seed settings for repeatable test runs.
	/// </summary>
	[Serializable]
	public class TestParams
	{
		public bool UseIt;
		public int RandomSeed;
	}
	#endregion

	#endregion

	public class Bot : BotBase
	{
		FVector _spawnPoint;
		int _spawnWeightLeft;
		int _spawnIndex;
		int _spawnUnitWeight;
		int _spawnDelay;
		int _spawnDelayCounter;
		List<Vector> _spawnPoints;
		List<Vector> _safeArcherPoints;
		List<Vector> _safeMeleePoints;
		bool _bomberSpawned;
		public readonly bool Aggressive;
		int _usedSafe;

		/// <summary>
		/// Spawn order by description id: a lower array index is spawned first; ids not listed are
		/// never chosen.
		/// </summary>
		static readonly int[] UnitPriority = {
			3, BattleBot.Melee, BattleBot.Archer, 6, 7, 8, 9, 10, 4
		};

		public Bot(Battle.Battle battle, bool aggressive, bool debug)
			: base(battle, debug)
		{
			// Subscribed once here so the first wall hit can bring in a bomber.
			Battle.HittingWall += HittingWall;
			Aggressive = aggressive;
		}

		public override void Start()
		{
			base.Start();
			var points = new List<Vector>();

			if (Aggressive)
				Battle.SpawnPoints.FindAttackPointsNearTowers(points);
			else
				Battle.SpawnPoints.FindAttackPointsNearResources(points);

			// too little spawn points - look in other spots
			if (points.Count < 5) Battle.SpawnPoints.FindClosestPoints(points);

			// unsafe attacker units
			int selection = Random.Next(100);

			// if we have rich opponent, look for safe archer points near his resources
			if (Battle.Defender.RichGold || Battle.Defender.RichSteam)
			{
				if (HasUnit(BattleBot.Archer))
				{
					_safeArcherPoints = new List<Vector>();
					Battle.SpawnPoints.FindSafeAttackPointsNearResources(_safeArcherPoints, Battle.Config.Unit[BattleBot.Archer]);
				}
			}

			// m.b. use safe units for spawn
			bool useSafe = (Random.Next(100) < 60);
			if (useSafe)
			{
				PickSafePoints(BattleBot.Archer, ref _safeArcherPoints); PickSafePoints(BattleBot.Melee, ref _safeMeleePoints);
			}

			// unrisky ways of spawning melees + archers
			int nToRemove;
			// With unit 3 and a bomber present only one landing point is kept; otherwise 1 to 4
			// points by chance: under 30 gives 1, 30-79 gives 2, 80-89 gives 3, 90+ gives 4.
			if (HasUnit(3) && HasUnit(BattleBot.Bomber))
				nToRemove = 1;
			else
				nToRemove =
					selection >= 30 ?
					selection >= 80 ? selection >= 90 ? 4 : 3
						: 2
				: 1;

			// Cannot keep more points than were found; with none found nothing is kept.
			nToRemove = Math.Min(nToRemove, points.Count);

			// remove some points, so bot spawns units differently each time
			for (int i = 0; i != nToRemove; i++)
			{
				// Partial Fisher-Yates shuffle: the first nToRemove slots get random distinct
				// points, then the rest are dropped.
				int j = i + Random.Next(points.Count - i);

				Vector tmp = points[j];
				points[j] = points[i];
				points[i] = tmp;
			}
			points.RemoveRange(nToRemove, points.Count - nToRemove);

			_spawnPoints = points;
			PickSpawnPoint();
		}

		void PickSafePoints(int unit, ref List<Vector> points)
		{
			if (!HasUnit(unit)) return;
			if (points == null) points = new List<Vector>();
			Battle.SpawnPoints.FindSafeAttackPoints(points, Battle.Config.Unit[unit]);
		}

		/// <summary>
		/// Called every 50 ms tick. A positive _spawnWeightLeft means a wave is in progress; a
		/// negative one counts ticks up to the next wave.
		/// </summary>
		protected override void DoTick()
		{
			if (_spawnWeightLeft > 0)
			{
				// need to spawn units after some interval
				_spawnDelayCounter -= 50;
				if (_spawnDelayCounter <= 0)
				{
					FSize fieldSize = Battle.Config.Building.CitySize;
					// 20 attempts, each time a spawn point can be a little different
					for (int i = 0; i != 20; i++)
					{
						// Jitters the drop by up to 64 units each way from the previous point,
						// clamped to the field.
						int dx = Random.Next(-64, 64);
						int dy = Random.Next(-64, 64);
						FVector newPoint = _spawnPoint + new FVector(dx, dy, raw: true);
						newPoint.X = newPoint.X.Clamp(FInt.Zero, fieldSize.Width - 1);
						newPoint.Y = newPoint.Y.Clamp(FInt.Zero, fieldSize.Height - 1);

						var spawnRes = Battle.UseWeapon(_spawnIndex, newPoint, true);
						// all good, attack point really is usable
						if (spawnRes == BattleActionResult.OK)
						{ _spawnPoint = newPoint; _spawnWeightLeft -= _spawnUnitWeight; break; }
						// spawning failed (diff points, nm) - try again
						if (spawnRes == BattleActionResult.InsideBuilding) continue;
						// smth else is happening, cannot spawn units either way - stop
						_spawnWeightLeft = 0;
						break;
					}

					// weight is already sufficient, we should choose another point
					if (_spawnWeightLeft <= 0)
					{
						var lastPoint = _spawnPoint;
						int lastIndex = _spawnIndex;

						// Set negative so that a PickSpawnPoint that finds no weapon leaves it
						// unchanged and can be detected below.
						_spawnDelay = -100;
						PickSpawnPoint();

						// there's no point in spawning units since no delay is set
						if (_spawnDelay < 0)
						{
							_spawnWeightLeft = -10000000;	// sufficiently large..
						}
						// lets delay timings a little
						else
						{
							FInt dist = lastPoint.DistanceTo(_spawnPoint);
							// Waits 80-159 ticks after a big jump or a weapon change, 1 tick when
							// staying almost in place, 20-39 otherwise.
							if (dist > new FInt(100) || _spawnIndex != lastIndex)
								_spawnWeightLeft = -Random.Next(80, 160);
							else if (dist < new FInt(9))
								_spawnWeightLeft = -1;
							else 
								_spawnWeightLeft = -Random.Next(20, 40);
						}

						return;
					}

					// Drops shorten by 20 ms each time, down to a floor of 65 ms.
					_spawnDelay = Math.Max(65, _spawnDelay - 20);
					_spawnDelayCounter += _spawnDelay;
				}
			}

			// spawn points
			else
				if ((_spawnWeightLeft += 1) >= 0) PickSpawnPoint();
		}

		/// <summary>
		/// Safe points are tried half the time and stop once safe drops exceed 15% of
		/// InitialWeight; a used point is removed so it is not reused.
		/// </summary>
		bool PickSafePoint(List<Vector> points, int unit)
		{
			if (points == null || points.Count == 0 || !HasUnit(unit) || Random.Next(2) != 0) return false;
			if (_usedSafe * 100 > InitialWeight * 15) return false;
			int pickedPoint;
			bool res = TrySpawnPoints(points, UnitIndex[unit], 1, 2, false, out pickedPoint);
			if (pickedPoint >= 0) { _usedSafe++; points.RemoveSwap(pickedPoint); }
			return res;
		}

		/// <summary>
		/// Picks the weapon with the best UnitPriority rank, tries a safe point for archers or
		/// melees, else a random listed point with a wave weight of 5-15.
		/// </summary>
		void PickSpawnPoint()
		{
			var b = Battle;
			int index = -1;
			int priority = int.MaxValue;

			// пробежимся по всем группам, выбирая оружие с наивысшим приоритетом
			for (int i = 0; i != b.Weapons.Length; i++)
				if (b.Weapons[i].Count > 0)
				{
					// нашли ли оружие с ID в списке приоритетов
					int unitPriority = Array.IndexOf(UnitPriority, b.Weapons[i].DescriptionId);
					if (unitPriority != -1 && unitPriority < priority)
					{ index = i; priority = unitPriority; }
				}

			// если такого оружия не нашлось - делать нечего
			if (index == -1) return;

			// spawn safe points
			int descid = b.Weapons[index].DescriptionId;

			if (descid == BattleBot.Archer)
			{
				if (PickSafePoint(_safeArcherPoints, descid)) return;
			}
			else if (descid == BattleBot.Melee)
			{
				if (PickSafePoint(_safeMeleePoints, descid)) return;
			}

			// otherwise pick a random spawn point
			int pickedPoint;
			TrySpawnPoints(_spawnPoints, index, 5, 15, true, out pickedPoint);
		}

		/// <summary>
		/// The first 10 tries use random listed points; after that it either gives up (fullField
		/// false) or tries the whole field up to 100 tries in all. Only InsideBuilding retries; any
		/// other failure stops.
		/// </summary>
		bool TrySpawnPoints(IList<Vector> spawnPoints, int index, int minW, int maxW,
					bool fullField, out int pickedPoint)
		{
			FSize fieldSize = Battle.Config.Building.CitySize;
			const int attempts = 10;

			for (int i = 0; i != 100; i++)
			{
				FRect rect;

				// first, pick from spawn points
				if (i < attempts && spawnPoints.Count > 0)
				{
					// Only entered when spawnPoints is not empty; Random.Next(0) would make the
					// index invalid.
					pickedPoint = Random.Next(spawnPoints.Count);
					Vector selectedPoint = spawnPoints[pickedPoint];

					rect = CellRect(selectedPoint);
				}

				// then, use full field rect (if allowed, of course)
				else
				{
					pickedPoint = -1;
					if (!fullField) return false;

					rect = FRect.FromOffsetAndSize(FVector.Zero, fieldSize);
				}

				// try spawning
				BattleActionResult res = TrySpawnPoint(rect, index, minW, maxW);
				if (res == BattleActionResult.OK) return true;

				// spawning is not allowed for some reason
				if (res != BattleActionResult.InsideBuilding) return false;
			}

			pickedPoint = -1;
			return false;
		}

		BattleActionResult TrySpawnPoint(FRect rect, int index, int minW, int maxW)
		{
			// randomize final point inside rect
			int x = Random.Next(rect.X1.RawValue, rect.X2.RawValue);
			int y = Random.Next(rect.Y1.RawValue, rect.Y2.RawValue);

			_spawnIndex = index;
			// Reset first so a failed drop leaves no wave running.
			_spawnWeightLeft = 0;
			_spawnPoint = new FVector(x, y, raw: true);

			BattleActionResult res = Battle.UseWeapon(_spawnIndex, _spawnPoint, false);
			if (res == BattleActionResult.OK)
			{
				_spawnDelay = 250;
				_spawnDelayCounter = _spawnDelay;
				// The first drop sets the wave: weight from minW to maxW inclusive, then drops
				// every 250 ms and speeding up.
				_spawnWeightLeft = Random.Next(minW, maxW + 1);
				_spawnUnitWeight = Battle.Config.Unit[Battle.Weapons[_spawnIndex].DescriptionId].Weight;
			}
			return res;
		}

		/// <summary>
		/// Only the first wall hit sends a bomber, and only one, with weight 100, near the wall; it
		/// falls back to the listed points if the wall spot fails.
		/// </summary>
		void HittingWall(FVector position)
		{
			// to hit the castle's wall
			if (_bomberSpawned || !HasUnit(BattleBot.Bomber)) return;
			_bomberSpawned = true;

			FVector? free = Battle.FindFreePlace(BattleBot.Bomber, position, 200);
			// didn't find free places near the wall - do default spawn
			if (free == null)
			{
				int selectedPoint;
				TrySpawnPoints(_spawnPoints, UnitIndex[BattleBot.Bomber], 100, 100, false, out selectedPoint);
			}
			// otherwise, try spawning exactly there
			else if (TrySpawnPoint(CellRect(free.Value), UnitIndex[BattleBot.Bomber], 100, 100)
				!= BattleActionResult.OK)
			{
				int selectedPoint;
				TrySpawnPoints(_spawnPoints, UnitIndex[BattleBot.Bomber], 100, 100, false, out selectedPoint);
			}
		}
	}
}
