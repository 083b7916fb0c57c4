/*
 * Copies an obstacle's description, index, parent, position and rotation into a city object and
 * adds the model speed and radius given by the caller. The copy is a snapshot, so later moves of
 * the obstacle are not reflected. PrevPosition, Size and TargetPoint start at their defaults.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Components
{
	public class UnitObstacleAtHome : ICityObject
	{
		public UnitObstacleAtHome(Obstacle obstacle, FInt modelSpeed, FInt radius)
		{
			Owner = obstacle;
			ModelSpeed = modelSpeed;
			Description = obstacle.Description;
			Index = obstacle.Index;
			Parent = obstacle.Parent;
			Position = obstacle.Position;
			Rotation = obstacle.Rotation;
			Radius = radius;
		}

		public Obstacles Parent { get; internal set; }

		public Obstacle Owner { get; internal set; }

		public ObstacleDescription Description { get; internal set; }

		public FVector PrevPosition { get; set; }

		public FVector Position { get; set; }

		public Rotation Rotation { get; set; }

		public FSize Size { get; set; }

		public FVector TargetPoint { get; set; }

		public FInt ModelSpeed { get; internal set; }

		public FInt Radius { get; internal set; }

		public int Index;
	}
}
