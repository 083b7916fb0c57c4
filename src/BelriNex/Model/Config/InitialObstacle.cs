/*
 * A description id, a position and an importance; a default value has Unimportant importance.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
	public struct InitialObstacle
	{
		public int Description;
		public FVector Position;
		public ObstacleImportance Importance;
	}
}
