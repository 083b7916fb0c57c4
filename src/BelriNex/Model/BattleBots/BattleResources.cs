/*
 * Builds the building set for resource buildings, wrapping each building and its nearest neighbour
 * in a ResourceInfo; the config argument is not read.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.BattleBots
{
	class BattleResources : BattleBuildingSet
	{
		public BattleResources(BuildingConfig config, List<BattleObject> resources)
			: base(resources)
		{
		}

		public override IBuildingInfo Empty { get { return ResourceInfo.Empty; } }
		protected override IBuildingInfo GetBuildingInfo(BattleBuilding bld, BattleBuilding nextBld)
		{ return new ResourceInfo(bld, nextBld); }
	}
}
