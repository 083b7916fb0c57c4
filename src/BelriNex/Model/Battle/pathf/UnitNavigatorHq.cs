/*
 * Navigator built for one unit description from the config. Its only target is the first generic
 * building whose Id equals the Hq building description id, and it builds its full map at
 * construction.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle.pathf
{
	public sealed class UnitNavigatorHq : UnitNavigatorBase
	{
		internal UnitNavigatorHq(Battle battle) : base(battle.Config.Unit[1], battle)
		{
			Init(null, true);
		}
		
		protected override void TargetBuildings(List<BattleObject> list)
		{
			var list1 = this.Battle.Objs.Objs[(int) BattleObjectType.BldGeneric];
			int descId = Battle.Config.Building[SpecialBuilding.Hq].DescriptionId;
			
			for (int i = 0, n = list1.Count; i < n; i++)
			{
				var obj = list1[i];
				if (obj.Id == descId)
				{
					list.Add(obj);
					break;
				}
			}
		}
	}
}
