/*
 * Builds a wave map that starts at the defender units matching a damage mask rather than at
 * buildings. The map is confined to the box around those units grown by 10 cells. Blockers inside
 * the box are stamped with weights, each defender cell is seeded, and MakeMapInit runs with 12
 * instead of int.MaxValue. Any update triggers a full rebuild.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
	using static DebugLog;
	
	internal class UnitNavigatorMeleeAntiDefenders : UnitNavigatorBase
	{
		/// <summary>
		/// Area filled by the last Init; it is cleared at the start of the next one, so stale cells
		/// go away without a whole-map reset.
		/// </summary>
		private Rect _prevRect;
		internal readonly DamageBits Damage;
		private List<BattleUnit> _temp = new List<BattleUnit>();
		
		/// <summary>
		/// Unit is null, which WallWeight allows for; InvalidateHeavy makes the first Validate run
		/// Init.
		/// </summary>
		public UnitNavigatorMeleeAntiDefenders(Battle battle, DamageBits damage) : base(null, battle)
		{
			Map.Fill(int.MaxValue);
			Damage = damage;
			InvalidateHeavy();
		}
		
		protected override void Init(Rect? bound, bool full)
		{
			_temp.Clear();
			Battle.Objs.AppendDefenderUnits(_temp, Damage);
			
			Map.FillRectLocal(this._prevRect, int.MaxValue);
			BldIds.FillRectLocal(this._prevRect, 0);
			WaveIds.FillRectLocal(this._prevRect, 0);
			Weights.FillRectLocal(this._prevRect, 0);
			InitFronts();
			
			// No defenders: the empty rect means the next Init clears nothing.
			if (_temp.Count == 0)
			{
				_prevRect = new Rect();
				return;
			}

			// Sentinel bounds, so the first unit sets all four sides.
			_prevRect.X1 = 1000;
			_prevRect.Y1 = 1000;
			_prevRect.X2 = 0;
			_prevRect.Y2 = 0;
			
			for (int i = 0, n = _temp.Count; i < n; i++)
			{
				var unit = _temp[i];
				var p = PFMap.FVector2Local(unit.Position);
				if (p.X < _prevRect.X1)
					_prevRect.X1 = p.X;
				if (p.Y < _prevRect.Y1)
					_prevRect.Y1 = p.Y;
				if (p.X > _prevRect.X2)
					_prevRect.X2 = p.X;
				if (p.Y > _prevRect.Y2)
					_prevRect.Y2 = p.Y;
			}
			
			
			
			// The box is grown by 10 cells, X2 and Y2 are bumped by one, and the result is clipped
			// to the map.
			_prevRect = _prevRect.Expand(10);
			++_prevRect.X2;
			++_prevRect.Y2;
			if (_prevRect.X1 < 0) _prevRect.X1 = 0;
			if (_prevRect.Y1 < 0) _prevRect.Y1 = 0;
			if (_prevRect.X2 >= Map.W) _prevRect.X2 = Map.W - 1;
			if (_prevRect.Y2 >= Map.H) _prevRect.Y2 = Map.H - 1;
			
			
			Utils.InitList(ref _tempList);
			foreach (var b in Battle.Objs.AppendBuildingsAndObstacles(_tempList))
			{
				if (b.Type != BattleObjectType.BldWall)
				{
					var r = b.RectTiles();
					var rd = PFMap.MakeDoublePrecisionRect(r);
					
					var building = b as BattleBuilding;
					// For a camp building, only the part overlapping its joined collider is
					// stamped.
					if (building != null && building.Description.SpecialType == SpecialBuilding.Camp)
					{
						rd = rd.Intersection(PFMap.MakeDoublePrecisionRect(building.JoinedCollider())); 
 					}
					
					if (!rd.Intersects(_prevRect))
						continue;
										
					BldIds.FillRectLocal(rd, b is BattleBuilding ? b.Id : 0, _prevRect);
					int w = WallWeight(b);
					Weights.FillRectLocal(rd, w, _prevRect);
					Map.FillRectLocal(rd, w + 1000, _prevRect);
				}
				else
				{
					var p = b.Position;
					if (!_prevRect.Contains(PFMap.FVector2Local(p.X, p.Y)))
						continue;
					
					int w = WallWeight(b);
					FillWall(p, w, 1000, b.Id, _prevRect, false);
				}
			}

			// Each defender cell becomes a zero-distance seed tagged with the unit id.
			for (int i = 0, n = _temp.Count; i < n; i++)
			{
				var unit = _temp[i];
				int ii = Map.Pos2Index(unit.Position);
				Map[ii] = 0;
				BldIds[ii] = unit.Id;
				WaveIds[ii] = unit.Id;
				Front.Add(ii % Map.W, ii / Map.W);
			}

			_bound = _prevRect;
			MakeMapInit(12);
		}

		protected override void Reinit(List<int> updatedIds)
		{
			Init(null, true);
		}
	}
}
