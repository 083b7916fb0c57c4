/*
 * Plans a route for a unit by building two wave maps from its start: one with walls costing 300
 * and one with walls costing 40. It then picks the building point where the cheap walls save the
 * most, and traces the path back on the cheap map. Init and Reinit do nothing here, so the maps
 * are rebuilt on every MakeWay call. Map and Map2 are swapped during planning and swapped back
 * before returning.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle.pathf
{
	using static DebugLog;
	using BelriNex.Model.Config;
	using BelriNex.Model.User;
	
	
	public class UnitNavigatorKamikadzee : UnitNavigatorBase
	{
		public const int BldWeight = 10000;
		public const int ObsWeight = 100000;
		
		public static UnitNavigatorKamikadzee last;
		
		
		internal PFMap Map2;
		
		internal UnitNavigatorKamikadzee(UnitDescription unit, Battle battle) : base (unit, battle)
		{
			Map2 = new PFMap(Battle.Config.Building.CitySize);
			_bldPoints = new List<int>();
		}
		
		protected override void Init(Rect? bound, bool full)
		{
			
		}
		
		protected override void Reinit(List<int> updatedIds)
		{
		}

		
		/// <summary>
		/// A searchR above 0 limits the search to a window 4 * searchR wide around the start; if
		/// that finds no building points, the call repeats over the whole map. directFly is set,
		/// and targetId is replaced by the nearest wall, when the chosen target exists, is not a
		/// wall and a wall was seen.
		/// </summary>
		public List<FVector> MakeWay(FVector from, int damage, int searchR, List<FVector> result, out int targetId, out bool directFly)
		{
			result.Clear();
			_nearestWallId = 0;
			var pos = PFMap.FVector2Local(from.X, from.Y);
			_bound = Rect.FromCorners(0, 0, Map.W, Map.H);
			if (searchR > 0)
				_bound = _bound.Intersection(Rect.FromCenterAndSize(pos, new Size(searchR * 4, searchR * 4)));
			

			PrepareMap(from, 300, damage);
			// After this swap Map2 holds the 300-weight map and Map is rebuilt with weight 40; the
			// swap after MakeBackWay restores both fields.
			Utils.Swap(ref Map, ref Map2);
			PrepareMap(from, 40, damage);
			
			if (searchR > 0 && _bldPoints.Count == 0)
				return MakeWay(from, damage, 0, result, out targetId, out directFly);
			
			last = this;
			int bld = SelectBuilding();
			var r = MakeBackWay(bld, null, Map, out targetId, result);

			Utils.Swap(ref Map, ref Map2);
		
			var targ = Battle.Objs.Find(targetId);
			if (targ != null && targ.Type != BattleObjectType.BldWall && _nearestWallId != 0)
			{
				targetId = _nearestWallId;
				directFly = true;
			}
			else
				directFly = false;
			
			return r;
		}

		private int _nearestWallId;
		/// <summary>
		/// Walls that more wall bombers target than their hp / damage get a penalty: with weight
		/// 40, hp 100, damage 30 (100 / 30 = 3) and 4 bombers, w = 40 + 15 + 25 * 4 = 155. On the
		/// cheap pass, a wall targeted only by units costs a quarter. The method also records the
		/// wall nearest to from.
		/// </summary>
		private void PrepareWalls(FVector from, int wallWeight, int damage)
		{
			Weights.Fill(0);
			BldIds.Fill(0);
			var minSDist = int.MaxValue;
			
			Utils.InitList(ref _tempList);
			foreach (var b in Battle.Objs.AppendBuildingsAndObstacles(_tempList))
			{
				var r = b.RectTiles();
				
				var walls = b.Type == BattleObjectType.BldWall;
				var w = walls ? wallWeight : b.Type == BattleObjectType.Obstacle ? ObsWeight : BldWeight;
				if (walls)
				{
					var wall = (BattleBuilding)b;
					if (wall.TargetedByWallBombers > wall.HitPoints / damage)
						w += 15 + (wallWeight >= 100 ? 5 : 25) * Math.Min(5, wall.TargetedByWallBombers);
					else if (wall.TargetedByUnits > 0 && wallWeight < 100)
						w /= 4;

					var d = b.Position.SDistanceTo256(from);
					if (d < minSDist)
					{
						minSDist = d;
						_nearestWallId = wall.Id;
					}
					
					FillWall(b.Position, w, 0, wall.Id);
					continue;
				}

				Weights.FillRect(r, w);
				BldIds.FillRect(r, b is BattleBuilding ? ((BattleBuilding)b).Id : 0);
			}
		}
		
		/// <summary>
		/// Seeds the front at the start cell with distance 0; _bldPoints is cleared first and is
		/// read by SelectBuilding afterwards.
		/// </summary>
		private void PrepareMap(FVector from, int wallWeight, int damage)
		{
			PrepareWalls(from, wallWeight, damage);
			
			_bldPoints.Clear();
			InitFronts();
			
			var f = PFMap.FVector2Local(from.X, from.Y);
			this.Front.Add(f.X, f.Y);
			
			Map.Fill(int.MaxValue);
			Map[from] = 0;
			MakeMapKamikadzee();
		}
		
		/// <summary>
		/// Scores each point as its cheap-map cost minus 5 times its saving over the expensive map
		/// (capped at 300), minus 50 more when the saving exceeds 30; the lowest score wins. E.g.
		/// Map 200, Map2 260: saving 60, score 200 - 300 - 50 = -150. Returns 0 when there are no
		/// points.
		/// </summary>
		private int SelectBuilding()
		{
			int best = 1000000;
			int bld = 0;
			
			for (int i = 0, n = _bldPoints.Count; i < n; i++)
			{
				int point = _bldPoints[i];
				int dif2 = Map2[point] - Map[point];
				
				if (dif2 > 300) dif2 = 300;
				if (dif2 < 0)
					Log.Warn("dif<0");
				
				int sc = Map[point] - dif2 * 5 - (dif2 <= 30 ? 0 : 50);
				if (sc < best)
				{
					best = sc;
					bld = point;
				}
			}
			
			
			return bld;
		}
	}
}
