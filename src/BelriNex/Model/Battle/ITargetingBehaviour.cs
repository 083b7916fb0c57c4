/*
 * Exposes the current LiveBattleObject target and add and remove methods for a callback that takes
 * an int, a LiveBattleObject and a BulletType.
 */
using BelriNex.Model.Config;
using System;

namespace BelriNex.Model.Battle
{
	public interface ITargetingBehaviour
	{
		LiveBattleObject Target { get; }
		void AddEventOnPrepareToAttack(Action<int, LiveBattleObject, BulletType> action);
		void RemoveEventOnPrepareToAttack(Action<int, LiveBattleObject, BulletType> action);
	}
}
