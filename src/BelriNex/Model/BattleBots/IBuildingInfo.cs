/*
 * Both interfaces have no access modifier, so they are internal. IBuildingSet hands out
 * IBuildingInfo by id and exposes an Empty instance. Each info reports its kind and next kind as
 * SpecialBuilding.
 */
using BelriNex.Model.Config;
using Common.Geometry;

namespace BelriNex.Model.BattleBots {
	interface IBuildingSet {
		IBuildingInfo Empty { get; }
		IBuildingInfo GetBuildingInfo(int id);
	}

	interface IBuildingInfo {
		int Id { get; }
		int HitPoints { get; }
		SpecialBuilding Building { get; }
        SpecialBuilding NextBuildingType { get; }
		FVector Position { get;}
		FSize Size { get;}
	}
}
