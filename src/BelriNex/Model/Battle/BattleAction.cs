/*
 * BattleActionResult makes OK an alias of Success, both 0, so InvalidIndex continues at 1 and
 * Exception ends at 7.
 */
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{ 
	public enum BattleAction
	{
		UseUnit,
		Stop,
		Idle
	}
	public enum BattleActionResult
	{
		Success,
		OK = Success,
		InvalidIndex,
        OutOfStock,
		InvalidPosition,
		InsideBuilding,
        UnknownAction,
		AlreadyStopped,
		Exception
	}
}
