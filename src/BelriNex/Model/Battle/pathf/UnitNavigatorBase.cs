/*
 * Builds and incrementally repairs a per-unit wave map over the battle grid. Init marks target
 * cells around the buildings a unit attacks: Map is set to zero and BldIds to the building id. It
 * then stamps walls and other blockers with weights, seeds a front and runs the wave. Callers mark
 * buildings dirty through the Invalidate methods. Validate later either rebuilds everything, or
 * calls Reinit, which uses ClearWave to wipe the cells tied to the changed ids, re-runs Init
 * inside their bounding box and reseeds the front from the cells around the hole. WallWeight
 * supplies the cost of passing walls.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
	using static DebugLog;
	
	public abstract class UnitNavigatorBase : NavigatorWave, IMapDebug
	{
		protected readonly UnitDescription Unit;
		/// <summary>
		/// Ids waiting for the next Reinit; each id is added once and the list is cleared by
		/// Validate.
		/// </summary>
		private List<int> _invalidList = new List<int>();
		/// <summary>
		/// Per-cell array sized like BldIds; it is reset to int.MaxValue inside the cleared area
		/// and handed to BldIds.FillInnerRangeLocal for ranged units.
		/// </summary>
		protected readonly int[] DistMap;
		protected List<BattleObject> _tempList;
		private bool _invalid;
		private bool _heavy;

		private int[] _tempInts = new int[256];
		/// <summary>
		/// Reused on each Init for the target list, so no list is allocated per rebuild.
		/// </summary>
		private List<BattleObject> _targetTempList = new List<BattleObject>();
		
		
		
		protected UnitNavigatorBase(UnitDescription unit, Battle battle) : base(battle)
		{
			Unit = unit;
			DistMap = new int[BldIds.Length];
		}

		public bool Invalid { get { return _invalid; } }
		
		protected virtual void TargetBuildings(List<BattleObject> list)
		{
			UnitBehaviourUtils.TargetBuildings(Unit, Battle, list);
		}
		
		/// <summary>
		/// A null bound means a whole-map reset; a rect limits every clear and fill to that area.
		/// With full set, Init also resets Map and WaveIds, and at the end seeds the front and runs
		/// the wave; Reinit calls it with full false and does the seeding itself.
		/// </summary>
		protected virtual void Init(Rect? bound, bool full)
		{
			var range = ModelBattleUtils.UnitAttackRange(Battle, Unit) + 0.1f;
			
			InitFronts();
			if (full)
			{
				Map.Fill(int.MaxValue);
				WaveIds.Fill(0);
			}
			
			// bd is the bound grown by one cell and is only used to test wall positions, so walls
			// just outside the bound still get restamped.
			var bd = new Rect();
			if (bound != null)
				bd = bound.Value.Expand(1);
			
			if (bound == null)
			{
				BldIds.Fill(0);
				Weights.Fill(0);
				DistMap.Fill(int.MaxValue);
			}
			else
			{
				BldIds.FillRectLocal(bound.Value, 0);
				Weights.FillRectLocal(bound.Value, 0);
				bound.Value.FillInner(DistMap, int.MaxValue, Map.W);
			}
			
			
			// Distance a building's target band can reach; e.g. range 3.1 gives ceil(6.2) + 2 = 9,
			// so buildings whose rect grown by 9 misses the bound are skipped.
			var cutWay = (2 * range).Ceil() + 2;
			
			#region targets
			
			_targetTempList.Clear();
			TargetBuildings(_targetTempList);
			
			for (int ib = 0, nb = _targetTempList.Count; ib < nb; ib++)
			{
				var b = (BattleBuilding)_targetTempList[ib];
				var rr = b.RectTiles();
				var rd = PFMap.MakeDoublePrecisionRect(rr);
				
				if (bound != null)
				{
					var bb = rd.Expand(cutWay);
					if (!bb.Intersects(bound.Value))
						continue;
				}
				
				
				// Melee units get the building footprint and its colliders as target cells; other
				// units get every cell within range * 2 of the rect set to zero with the building
				// id.
				if (Unit.IsMelee())
					AddWithColliders(rd, b, b.Id, 0, bound, range);
				else
				{
					Map.FillInnerRangeLocal(rd, range * 2, 0, bound);
					BldIds.FillInnerRangeLocal(rd, range * 2, b.Id, bound, DistMap);
				}
			}
			
			#endregion			

			
			// Zero cells that carry a building id are tagged in WaveIds with that id, recording
			// which building a wave cell leads to.
			if (full)
			{
				int[] bids = BldIds._map;
				int[] wids = WaveIds._map;
				int[] map = Map._map;
				for (int i = 0; i < bids.Length; i++)
				{
					var bld = bids[i];
					if (bld != 0)
					{
						if (map[i] == 0)
						{
							wids[i] = bld;
						}
					}
				}
			}
			
			
			
			
			#region walls
			
			
			Utils.InitList(ref _tempList);
			var walls = UnitBehaviourUtils.AppendWalls(Unit, Battle, _tempList);
			
			for (int ib = 0, nb = walls.Count; ib < nb; ib++)
			{
				var b = walls[ib];
				// Non-wall blockers fill their whole tile rect: buildings keep their id, others
				// get 0, and Map is raised by weight + 1000 through AddToRectConditionaly.
				if (b.Type != BattleObjectType.BldWall)
				{
					var r = b.RectTiles();
					if (bound != null)
					{
						var rd = PFMap.MakeDoublePrecisionRect(r);
						if (!rd.Intersects(bound.Value))
							continue;
					}
					
					BldIds.FillRect(r, b is BattleBuilding ? b.Id : 0, bound);
					
					{
						int w = WallWeight(b);
						Weights.FillRect(r, w, bound);
						Map.AddToRectConditionaly(r, 0, w + 1000, bound);
					}
				}
				else
				{
					// Walls are tested by position only, against the bound grown by one cell.
					var p = b.Position;
					if (bound != null)
					{
						if (!bd.Contains(PFMap.FVector2Local(p.X, p.Y)))
							continue;
					}
					
					int w = WallWeight(b);		
					FillWall(p, w, 1000, b.Id, bound, Unit.IsLetank());
				}
			}
			#endregion
			
			
			// Only a full init seeds the front from Map and runs the wave; a partial init leaves
			// that to Reinit.
			if (full)
			{
				Map.FillFront(Front);
				MakeMapInit(int.MaxValue);
			}
		}
		
		/// <summary>
		/// Marks the tile rect as target cells. When the joined collider grown by frange sticks out
		/// of that rect, it also adds each collider's grown rect, clipped to one cell around the
		/// rect, and skips any collider rect already inside.
		/// </summary>
		protected void AddWithColliders(
			Rect localRect, BattleBuilding b, int bldId, int mapV, Rect? bound, FInt frange)
		{
			BldIds.FillRectLocal(localRect, b.Id, bound);
			Map.FillRectLocal(localRect, 0, bound);
			
			if (!localRect.Contains(Map.FRect2Local(b.JoinedCollider().Expand(frange))))
			{
				var br = localRect.Expand(1);
				for (int i = 0, n = b.Colliders.Length; i < n; i++)
				{
					var rr = Map.FRect2Local(b.Colliders[i].Expand(frange)).Intersection(br);
					if (localRect.Contains(rr))
						continue;
					
					Map.FillRectLocal(rr, 0, bound);
					BldIds.FillRectLocal(rr, b.Id, bound);
				}
			}
		}
		
		/// <summary>
		/// Local repair after a few buildings change: clear their cells, restamp the area, then
		/// reseed the front along the edge of the cleared hole.
		/// </summary>
		protected virtual void Reinit(List<int> updatedIds)
		{
			int[] bids = BldIds._map;
			int[] wids = WaveIds._map;
			int[] map = Map._map;

			var rect = ClearWave(updatedIds);
			
			// ClearWave returns an all-zero rect when no cell matched, so there is nothing to
			// redo.
			if (rect.X2 == 0)
				return;
			
			Init(rect, false);
			
			// x and y track the coordinates of i. The scan covers only the interior and skips the
			// one-cell border, so the eight neighbour reads stay inside the array.
			int x = 1;
			int y = 1;

			int w = Map.W;
			int wl = Map.Length - w - 1;
			
			int[] ofs = Ofs[0];

			for (int i = w + 1; i < wl; i++)
			{
				// A target cell next to any non-zero cell becomes a seed, so the wave restarts
				// from it.
				if (map[i] == 0)
				{
					if (map[i - 1] != 0 || map[i + 1] != 0 || 
					    map[i - 1 - w] != 0 || map[i - w] != 0 || map[i + 1 - w] != 0 ||
					    map[i - 1 + w] != 0 || map[i + w] != 0 || map[i + 1 + w] != 0)
					{
						Front.Add(x, y);
					}
				}
				else if (map[i] == int.MaxValue)
				{
					// For a cleared cell, every neighbour in Ofs[0] (stored as triples, the third
					// value unused here) that still holds a distance is pushed as a seed. It is
					// marked by negating, so oldv + 1 is at most 1 on a later visit and the cell
					// is not pushed twice: oldv 5 becomes -5, and a later -5 + 1 = -4 is skipped.
					// oldv 0 gives 1 and int.MaxValue wraps to int.MinValue, so both are skipped.
					for (int j = 0, n = ofs.Length; j < n; j += 3)
					{
						int dx = ofs[j];
						int dy = ofs[j + 1];
						
						int v = i + dx + dy * w;
						int oldv = map[v];
						
						int vv = oldv + 1;
						const int acc = 1;

						if (vv <= acc)
							continue;
						
						map[v] = -oldv;
						Front.Add(x + dx, y + dy);
					}
				}
				
				++x;
				// At the right border the step jumps over it and over the next row's left border
				// cell (i += 2 plus the loop's ++).
				if (x == w - 1)
				{
					x = 1;
					i += 2;
					++y;
				}
			}
			
			// Undoes the negation marks and retags target cells in WaveIds from BldIds, since the
			// clear zeroed WaveIds inside the hole.
			for (int i = 0; i < map.Length; i++)
			{
				int v = map[i];
				if (v < 0)
				{
					map[i] = -v;
				}
				else if (v == 0)
				{
					v = bids[i];
					if (v != 0)
						wids[i] = v;
				}
			}
			
			MakeMapInit(int.MaxValue);
		}
		
		/// <summary>
		/// Resets Map to int.MaxValue and WaveIds to 0 on every cell whose WaveIds or BldIds equals
		/// an updated id, and on the 3x3 block around that cell when HadWallNear reports a wall
		/// there. Returns the bounding box of the matched cells grown by 2 and clipped to the map;
		/// e.g. matches at x 10..12, y 5 give (8,3)-(14,7). The one-id and two-id branches avoid
		/// the inner loop of the general case.
		/// </summary>
		private Rect ClearWave(List<int> updatedIds)
		{
			int[] bids = BldIds._map;
			int[] wids = WaveIds._map;
			int[] map = Map._map;
			
			int x1 = int.MaxValue, x2 = int.MinValue, y1 = int.MaxValue, y2 = int.MinValue;
			int w = Map.W;
			
			var count = updatedIds.Count;
 
			if (count == 1)
			{
				var id = updatedIds[0];
				
				for (int i = 0; i < WaveIds.Length; i++)
				{
					var w1 = wids[i];
					var b1 = bids[i];
					
					if (id != w1 && id != b1)
						continue;
					
					wids[i] = 0;
					map[i] = int.MaxValue;
					
					int x = i % w, y = i / w;
					if (x > x2) x2 = x;
					if (x < x1) x1 = x;
					if (y > y2) y2 = y;
					if (y < y1) y1 = y;
				
					if (Battle.Objs.HadWallNear(i))
					{
						for (int yy = -1; yy <= 1; yy++)
						{
							for (int xx = -1; xx <= 1; xx++)
							{
								if (x + xx < 0) continue;
								if (x + xx >= Map.W) continue;
								if (y + yy < 0) continue;
								if (y + yy >= Map.H) continue;
						
								wids[i + xx + yy * w] = 0;
								map[i + xx + yy * w] = int.MaxValue;
							}
						}
					}
				}
			}
			else if (count == 2)
			{
				var id0 = updatedIds[0];
				var id1 = updatedIds[1];
				for (int i = 0; i < WaveIds.Length; i++)
				{
					var w1 = wids[i];
					var b1 = bids[i];
					
					if (id0 != w1 && id0 != b1 && id1 != w1 && id1 != b1)
						continue;
					
					wids[i] = 0;
					map[i] = int.MaxValue;
					
					int x = i % w, y = i / w;
					if (x > x2) x2 = x;
					if (x < x1) x1 = x;
					if (y > y2) y2 = y;
					if (y < y1) y1 = y;
				
					if (Battle.Objs.HadWallNear(i))
					{
						for (int yy = -1; yy <= 1; yy++)
						{
							for (int xx = -1; xx <= 1; xx++)
							{
								if (x + xx < 0) continue;
								if (x + xx >= Map.W) continue;
								if (y + yy < 0) continue;
								if (y + yy >= Map.H) continue;
						
								wids[i + xx + yy * w] = 0;
								map[i + xx + yy * w] = int.MaxValue;
							}
						}
					}
				}
			}
			else
			{
				// _tempInts starts at 256 ids and grows when more updated ids arrive.
				if (updatedIds.Count >= 128)
					DebugLog.Log.Info("count " + updatedIds.Count + ", " + Output.Enumerable(updatedIds));
				
				if (_tempInts.Length < count)
					_tempInts = new int[count];
				updatedIds.CopyTo(_tempInts);
				
				for (int i = 0; i < WaveIds.Length; i++)
				{
					var w1 = wids[i];
					var b1 = bids[i];
					
					// Cells with no ids cannot match any updated id.
					if (w1 == 0 && b1 == 0)
						continue;
					
					for (int j = 0; j < count; j++)
					{
						var id = _tempInts[j];
						if (id != w1 && id != b1)
							continue;
					
						wids[i] = 0;
						map[i] = int.MaxValue;
					
						int x = i % w, y = i / w;
						if (x > x2) x2 = x;
						if (x < x1) x1 = x;
						if (y > y2) y2 = y;
						if (y < y1) y1 = y;
				
						if (Battle.Objs.HadWallNear(i))
						{
							for (int yy = -1; yy <= 1; yy++)
							{
								for (int xx = -1; xx <= 1; xx++)
								{
									if (!Map.InBoundsLocal(x + xx, y + yy))
										continue;
						
									wids[i + xx + yy * w] = 0;
									map[i + xx + yy * w] = int.MaxValue;
								}
							}
						}
                        // One match is enough for a cell, so the remaining ids are not checked.
                        break;
					}
				}
			} 

			// No cell matched: the all-zero rect, which Reinit treats as nothing to do.
			if (x1 == int.MaxValue)
				return Rect.FromCorners(0, 0, 0, 0);

			x1 -= 2; if (x1 < 0) x1 = 0;
			y1 -= 2; if (y1 < 0) y1 = 0;
			x2 += 2; if (x2 >= Map.W) x2 = Map.W - 1;
			y2 += 2; if (y2 >= Map.H) y2 = Map.H - 1;
			
			return Rect.FromCorners(x1, y1, x2, y2);
		}
		
		/// <summary>
		/// Negative entries are returned as their magnitude, so callers get a non-negative id.
		/// </summary>
		public int BldId(FVector v)
		{
			var r = BldIds[v];
			if (r < 0)
				r = -r;
			
			return r;
		}
		
		/// <summary>
		/// Non-wall blockers cost a flat 100000. A wall costs a third of its level weight plus a
		/// part scaled by its current hp over the battle's initial average wall hp, and that part
		/// is cut to a third while the wall is targeted. E.g. bw 200 at average hp, targeted: dw
		/// 66, bbw 66 + 66 = 132. IsThief units pay 132 * 3 / 2 + 100 = 298.
		/// </summary>
		protected int WallWeight(BattleObject b) 
		{
			if (b.Type != BattleObjectType.BldWall)
				return 100000;
			
			var w = (BattleBuilding)b;
			
			// base weight from level
			var bw = _wallK[MathUtils.Clamp(w.Level, 0, _wallK.Length - 1)] * 2;
			
			// dynamic weight after damage
			var dw = (bw * w.HitPoints) / Math.Max(1, Battle.Objs.InitialAverageWallsHp);
			
			if (w.CurrentlyTargeted())
			{
				dw /= 3;
			}
			
			// static summary
			var bbw = bw / 3 + dw;
				
			if (Unit != null && Unit.IsThief())
				bbw = bbw * 3 / 2 + bw / 2;
			
			return bbw;
		}
		
		public void ChangeWall(BattleBuilding b)
		{
		}
		
		/// <summary>
		/// Queues the id and sets the flag, so the next Validate repairs it.
		/// </summary>
		public void Invalidate(int id)
		{
			if (!_invalidList.Contains(id))
				_invalidList.Add(id);
			_invalid = true;
		}

		public void Invalidate(IEnumerable<int> ids)
		{
			foreach (var id in ids)
				Invalidate(id);
		}

		/// <summary>
		/// Queues the id without setting the flag; it is handled only when a later Invalidate or
		/// InvalidateHeavy makes Validate run.
		/// </summary>
		public void InvalidateDeferred(int id)
		{
			if (!_invalidList.Contains(id))
				_invalidList.Add(id);
		}
		
		/// <summary>
		/// Requests a full rebuild; Validate then ignores the queued ids and clears them.
		/// </summary>
		public void InvalidateHeavy()
		{
			_invalid = true;
			_heavy = true;
		}
		
		private static readonly int[] _wallK = new[] { 90, 60, 70, 80, 90, 100, 110, 120, 130, 140, 150, 160, 160, 160, 160 };
		
		/// <summary>
		/// Runs the pending work once: a full Init after InvalidateHeavy, otherwise Reinit on the
		/// queued ids. Returns true only when a rebuild ran.
		/// </summary>
		public bool Validate()
		{
			if (_invalid)
			{
				if (_heavy)
					Init(null, true);
				else
					Reinit(_invalidList);
				
				_invalidList.Clear();
				_invalid = false;
				_heavy = false;
				return true;
			}
			
			return false;
		}
	}
}
