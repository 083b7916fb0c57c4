/*
 * Uses the base class targets, walls and weights unchanged, and builds the full map at
 * construction.
 */
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle.pathf
{
	using static DebugLog;
	
	public sealed class UnitNavigatorTargeted : UnitNavigatorBase
	{
		internal UnitNavigatorTargeted(UnitDescription unit, Battle battle) : base(unit, battle)
		{
			Init(null, true);
		}
	}
}
