/*
 * Builds a lazily rebuilt grid of the city for unit movement. Cells under buildings and obstacles
 * are set to 1 and wall cells to 2. Map() rebuilds only after Invalidate has set the flag, so
 * callers always get a map that reflects the objects present at their first read after
 * invalidation.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
	public class DefendersMap : IMapDebug
	{
		private Battle _battle;
		private PFMap _map;
		private bool _invalid;

		private List<BattleObject> _tempList;

		public DefendersMap (Battle battle)
		{
			_battle = battle;
			_map = new PFMap (battle.Config.Building.CitySize);
			_invalid = true;
		}

		public PFMap Map()
		{
			if (_invalid) {
				_invalid = false;
				BuildMap ();
			}
			return _map;
		}

		void BuildMap()
		{
			Utils.InitList (ref _tempList);
			_map = new PFMap (_battle.Config.Building.CitySize);
			foreach (var bld in _battle.Objs.AppendBuildingsAndObstacles(_tempList)) {
				if (bld.Type != BattleObjectType.BldWall) {
					var r = bld.RectTiles ();
					r = PFMap.MakeDoublePrecisionRect (r);
					var camp = bld as BattleBuilding;
					// Camps block only the part of their rect that overlaps their joined collider.
					if (camp != null && camp.Description.SpecialType == SpecialBuilding.Camp)
						r = r.Intersection (PFMap.MakeDoublePrecisionRect (camp.JoinedCollider()));
					_map.FillRectLocal (r, 1);
				} else
				{
					var wallPos = bld.Position;
					int idx = _map.Pos2Index (wallPos);
					_map [idx] = 2;
					// Neighbouring walls are looked up two cells away, matching the
					// double-precision rects. The cell between them is also set to 2 so a wall
					// line has no gaps.
					if (_battle.Objs.HasWall (idx+2))
						_map [idx + 1] = 2;
					if (_battle.Objs.HasWall (idx+_map.W*2))
						_map [idx + _map.W] = 2;
				}
			}
		}

		public void Invalidate()
		{
			_invalid = true;
		}

		public int DebugMapValue (int x, int y)
		{
			return _map.Debug (x, y);
		}

		public int DebugMapValue2(int x, int y)
		{
			return 0;
		}
	}
}
