using System.Collections.Generic;
using Common.Geometry;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	/// <summary>
	/// Finds the cells where attackers can be dropped: free cells (no building, its ring or an
	/// obstacle on the start map) close to chosen defender buildings. Safe points are those no
	/// tower that can hit the unit covers. Found cells are added to the caller's list once each.
	/// </summary>
	public class BattleSpawnPoints
	{
		/// <summary>
		/// How far from a building's edge a drop still counts as near it.
		/// </summary>
		public const int NearDistance = 2;

		private static readonly BattleObjectType[] ImportantTypes =
		{
			BattleObjectType.BldTower, BattleObjectType.BldResource, BattleObjectType.BldGeneric
		};

		private readonly Battle _battle;
		private readonly int _width;
		private readonly int _height;

		public BattleSpawnPoints(Battle battle)
		{
			_battle = battle;
			_width = battle.Config.Building.CitySize.WidthInt;
			_height = battle.Config.Building.CitySize.HeightInt;
		}

		public void FindAttackPointsNearResources(List<Vector> points)
		{
			FindNear(points, BattleObjectType.BldResource, NearDistance, null);
		}

		public void FindAttackPointsNearTowers(List<Vector> points)
		{
			FindNear(points, BattleObjectType.BldTower, NearDistance, null);
		}

		public void FindSafeAttackPointsNearResources(List<Vector> points, UnitDescription unit)
		{
			FindNear(points, BattleObjectType.BldResource, NearDistance, _battle.Objs.TowersForUnit(unit));
		}

		/// <summary>
		/// Safe cells near any important building.
		/// </summary>
		public void FindSafeAttackPoints(List<Vector> points, UnitDescription unit)
		{
			var towers = _battle.Objs.TowersForUnit(unit);
			foreach (var type in ImportantTypes)
				FindNear(points, type, NearDistance, towers);
		}

		/// <summary>
		/// For every important building, the free cell closest to it.
		/// </summary>
		public void FindClosestPoints(List<Vector> points)
		{
			foreach (var type in ImportantTypes)
			{
				foreach (var obj in _battle.Objs.Objs[(int) type])
				{
					var rect = ((IBattleCityObject) obj).Rect();
					for (var d = 1; d <= _width; d++)
					{
						var before = points.Count;
						AddFreeCells(points, rect.Expand(d), null, true);
						if (points.Count > before)
							break;
					}
				}
			}
		}

		private void FindNear(List<Vector> points, BattleObjectType type, int distance, TowersMap towers)
		{
			foreach (var obj in _battle.Objs.Objs[(int) type])
				AddFreeCells(points, ((IBattleCityObject) obj).Rect().Expand(distance), towers, false);
		}

		private void AddFreeCells(List<Vector> points, FRect rect, TowersMap towers, bool first)
		{
			var x2 = System.Math.Min(_width - 1, rect.X2.IntValue);
			var y2 = System.Math.Min(_height - 1, rect.Y2.IntValue);
			for (var y = System.Math.Max(0, rect.Y1.IntValue); y <= y2; y++)
			{
				for (var x = System.Math.Max(0, rect.X1.IntValue); x <= x2; x++)
				{
					var cell = new Vector(x, y);
					var center = CellCenter(cell);
					if (!rect.Contains(center) || !Free(cell) || points.Contains(cell))
						continue;
					if (towers != null && !towers.Safe(center))
						continue;
					points.Add(cell);
					if (first)
						return;
				}
			}
		}

		public bool Free(Vector cell)
		{
			return cell.X >= 0 && cell.Y >= 0 && cell.X < _width && cell.Y < _height && (_battle.Objs.CheckPos(cell) & 3) == 0;
		}

		public static FVector CellCenter(Vector cell)
		{
			return new FVector(cell) + new FVector(128, 128, true);
		}
	}
}
