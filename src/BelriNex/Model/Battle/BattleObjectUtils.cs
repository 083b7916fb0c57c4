using System;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
	public static class BattleObjectUtils
	{
		/// <summary>
		/// Subscribes only when the behaviour supports targeting; otherwise the call does nothing.
		/// </summary>
		public static void AddEventOnPrepareToAttack(this LiveBattleObject obj, Action<int, LiveBattleObject, BulletType> action)
		{
			var tb = obj.Behaviour as ITargetingBehaviour;
			if (tb!=null)
			{
				tb.AddEventOnPrepareToAttack(action);
			}
		}

		public static void RemoveEventOnPrepareToAttack(this LiveBattleObject obj, Action<int, LiveBattleObject, BulletType> action)
		{
			var tb = obj.Behaviour as ITargetingBehaviour;
            if (tb!=null)
            {
				tb.RemoveEventOnPrepareToAttack(action); 
			}
		}
	}
}
