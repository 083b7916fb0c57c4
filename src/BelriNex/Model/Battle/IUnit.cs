/*
 * Position is the only member with a setter; everything else is read-only. WayPoints is typed as a
 * mutable List<FVector>.
 */
using Common.Geometry;
using BelriNex.Model.Config;
using System.Collections.Generic;

namespace BelriNex.Model.Battle
{
	public interface IUnit
	{
		UnitDescription Description { get; }
		int Level { get; }
		FVector PrevPosition { get; }
		FVector Position { get; set; }
		FVector TargetPoint { get; }
		List<FVector> WayPoints { get; }
		int CurrentWayPoint { get; }
		bool NearTarget { get; }
	}
}
