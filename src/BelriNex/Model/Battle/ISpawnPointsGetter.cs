/*
 * SpawnPointInfo holds a position, a building int and a weight. The getter returns
 * PointsCollection sets, and CheckPos maps a Vector to an int.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.BattleBots.SpawnPoints;

namespace BelriNex.Model.Battle {
	public struct SpawnPointInfo {
		public Vector Pos;
		public int Bld;
		public int Weight;
	}

	public interface ISpawnPointsGetter {
		/// <summary>
		/// The default of 4 is compiled into each call site, so changing it affects only callers
		/// that are recompiled.
		/// </summary>
		PointsCollection TowerDestroyersPoints(int maxPtsForBuilding = 4);
		PointsCollection AirPoints();
		PointsCollection ResourcesAttackPoints(bool ignoreWalls);
		PointsCollection HqAttackPoints();
		int CheckPos(Vector pos);
	}
}
