/*
 * Extension helpers for battle objects: a tile rectangle built from fixed-point position and size,
 * and forwarding of prepare-to-attack handlers to the object's behaviour.
 */
using System;
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
	public static class BattleObjectUtils
	{
		/// <summary>
		/// The cells the object covers, as BuildingExtensions.RectTiles gives for city objects.
		/// </summary>
		public static Rect RectTiles(this BattleObject obj)
		{
			return Rect.FromCenterAndSize(obj.Position.ToVector(), obj.Size.ToSize());
		}

		/// <summary>
		/// A behaviour that is not an ITargetingBehaviour makes the cast throw.
		/// </summary>
		public static void AddEventOnPrepareToAttack(this LiveBattleObject obj, Action<int, LiveBattleObject, BulletType> action)
		{
			((ITargetingBehaviour)obj.Behaviour).AddEventOnPrepareToAttack(action);
		}

		public static void RemoveEventOnPrepareToAttack(this LiveBattleObject obj, Action<int, LiveBattleObject, BulletType> action)
		{
			((ITargetingBehaviour)obj.Behaviour).RemoveEventOnPrepareToAttack(action);
		}
	}
}
