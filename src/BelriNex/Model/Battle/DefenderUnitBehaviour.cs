/*
 * Moves and fights for defender units. A move either finishes a kamikadzee attack or checks the
 * target first. It picks a new target when the old one is invalid, or when 40 ticks have passed
 * with no attack under way. It then walks around buildings toward a far target, attacks, and tells
 * the victim's behaviour who struck it. With no target, a kamikadzee flies off and destroys
 * itself, and any other unit pauses for a random time. On death, a clan defender adds one to the
 * battle's killed count for its slot.
 */
using System;
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Model.Battle.pathf;
using BelriNex.Model.Config;
using BelriNex.Model.User;

namespace BelriNex.Model.Battle
{
	internal class DefenderUnitBehaviour : UnitBehaviour
	{
		bool _invalidTarget;
		int _lastSearch;
		public DefenderUnitBehaviour(BattleUnit unit)
			: base(unit)
        {
			// Navigation data for the unit is invalidated when it appears, and again whenever it
			// moves into another map slot.
			unit.Battle.Nav.Invalidate(unit);
			_invalidTarget = true;
		}

		protected override void Move(int tick)
		{
			if (Unit.IsKamikadzeee && StartAttack > 0)
			{
				AttackTarget(tick);
				// StartAttack dropping to 0 means the attack just landed, and the kamikadzee then
				// gives itself a hit far above any hit points.
				if (StartAttack == 0)
					Object.Hit(Unit, 1000000); // Kamikadzee suiside A-A-A-A-A!!!  
				return;
			}

			// When CheckTarget reports true, the unit pauses for a random 100–400 ticks and
			// searches for a target afterwards.
			if (CheckTarget())
			{
				Paralize = RandomUtils.Next(Unit.Battle.Random, 100, 400);
				_invalidTarget = true;
				return;
			}

			if (_invalidTarget || (StartAttack == 0 && (tick - _lastSearch) > 40))
			{
				_lastSearch = tick;
				_invalidTarget = false;
				var t = PickupTarget(false);
				
				SetTarget(t);
			}
			if (Target == null)
			{
				if (Unit.IsKamikadzeee)
				{
					DoFlyAway();
					// ClanIndex is cleared before the self-hit, so Death does not add this unit to
					// KilledDefenders.
					Unit.ClanIndex = -1;
					Object.Hit(Unit, 1000000); // Kamikadzee suiside A-A-A-A-A!!!  
				}
				else
				{
					Paralize = RandomUtils.Next(Unit.Battle.Random, 100, 200);
					_invalidTarget = true;
				}
				return;
			}

			if (Target != null)
			{
				var far = false;
				int approach;
				if (UnitTargetFar(out approach))
				{
					far = true;
					var wasSlot = PFMap.FVector2Local(Unit.Position.X, Unit.Position.Y);
					// The unit approaches to three quarters of the reported distance: an approach
					// of 40 moves it to 30.
					ApproachTargetAroundBuildings(Target.Position, approach * 3 / 4);
					if (wasSlot != PFMap.FVector2Local(Unit.Position.X, Unit.Position.Y))
						Unit.Battle.Nav.Invalidate(Unit);
				}
				if (TryAttackUnit(tick, far))
				{
					var targetUnit = (UnitBehaviour)Target.Behaviour;
					targetUnit.AttackedByUnit(Unit);
				}
			}
		}

		/// <summary>
		/// Snaps v to speed or its inverse. At or above half speed it gives speed, and at or below
		/// half the inverse it gives the inverse. In between, a coin flip from the battle's random
		/// source decides.
		/// </summary>
		protected FInt DirRandomator(FInt v, FInt speed)
		{
			if (v >= speed / 2)
				return speed;
			if (v <= speed.Inverse / 2)
				return speed.Inverse;
			return (RandomUtils.Next(Unit.Battle.Random, 2) == 0) ? speed : speed.Inverse;
		}

		public override IEnumerable<BattleObject> AimTargets()
		{
			// Both target methods refill the shared TempTargetList, so a sequence returned earlier
			// changes on the next call to either one.
			TempTargetList.Clear();
			UnitBehaviourUtils.DamageTargetsForDefenders(Unit.Description, Unit.Battle, TempTargetList);
			return TempTargetList;
		}

		protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
		{
			return	UnitBehaviourUtils.RandomizedPickupDistance(victim, Object);
		}

		public override void Death()
		{
			base.Death();
			if (Unit.ClanIndex >= 0)
			{
				Object.Battle.KilledDefenders[Unit.ClanIndex]++;
			}
		}

		public override IEnumerable<BattleObject> DamageTargets()
		{
			TempTargetList.Clear();
			UnitBehaviourUtils.DamageTargetsForDefenders(Unit.Description, Unit.Battle, TempTargetList);
			return TempTargetList;
		}
	}
}
