/*
 * Runs defensive towers: each tick it drops a dead or out-of-range target, picks the aim-list unit
 * with the lowest distance-plus-turn score, and attacks through the shared timing in
 * TargetingBehaviour. A Tesla tower starts hidden and is revealed by its first target or once
 * battle damage reaches 70; revealing invalidates the heavy navigation data. In fake battles the
 * damage of each shot is rescaled by bot strength.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;

namespace BelriNex.Model.Battle
{
	internal class TowerBehaviour : TargetingBuildingBehaviour // Targeting & attack
	{
		readonly BattleBuilding _building;
		readonly TowerLevel _level;
		/// <summary>
		/// Position of the latest target, used by PickupDistance to favour units along the
		/// direction the tower already faces.
		/// </summary>
		FVector _lastTargetPoint;

		/// <summary>
		/// True for a TurretXBow in a nonzero mode: range grows by 3 and the tower deals only
		/// ground damage.
		/// </summary>
		bool _highRange;

	    bool _visible = true;
	    public bool Visible
	    {
	        get { return _visible; }
	        private set
	        {
	            if (value != _visible)
	            {
	                _visible = value;
                    if (_visible)
                        _building.Battle.Nav.InvalidateHeavy();
	            }
	        }
	    }

        public TowerBehaviour(BattleBuilding building) : base(building, ((TowerLevel)building.LevelDescription).ShooterDesc)
		{
			_building = building;
			_level = (TowerLevel)building.LevelDescription;

			_highRange = building.Description.SpecialType == SpecialBuilding.TurretXBow && building.Mode > 0;
			building.AttackBits = !_highRange ? _level.ShooterDesc.DamageBits : DamageBits.Ground;
            Visible = building.Description.SpecialType != SpecialBuilding.TurretTesla;
		}

		/// <summary>
		/// Left empty so a target switch keeps StartAttack and BeltShot, letting a windup or belt
		/// carry on to the new target.
		/// </summary>
		protected override void TargetChanged()
		{
		}

		/// <summary>
		/// Example with dmg 100: any stars give 125; with more than one melee attacker it is 60 for
		/// four or more healers, and 30 or 40 for two, 40 or 50 for three, 25 or 30 for at most one
		/// (piranha first); otherwise 80 for a piranha, else 100. The casts need every
		/// attacker-list object to be a BattleUnit.
		/// </summary>
		int CalcStrongBotDamage(LiveBattleObject target, int dmg)
		{
			var battle = Object.Battle;
			if (battle.Stars > 0)
				return dmg * 5 / 4;
			bool piranha = (target as BattleUnit)?.Description.IsPiranha() ?? false;
			if (battle.Objs.Objs[(int)BattleObjectType.AttackerUnit].Count(o => ((BattleUnit) o).Description.IsMelee()) > 1)
			{
				int healers = battle.Objs.Objs[(int)BattleObjectType.AttackerUnit].Count(o => ((BattleUnit) o).Description.IsHealer());
				if (healers >= 4)
					return dmg * 3 / 5;
				if (healers == 2)
					return piranha ? dmg * 3 / 10 : dmg * 2 / 5;
				if (healers <= 1)
					return piranha ? dmg / 4 : dmg * 3 / 10;
				return piranha ? dmg * 2 / 5 : dmg / 2;
			}
			return piranha ? dmg * 4 / 5 : dmg;
		}

		static int CalcWeakBotDamage(LiveBattleObject target, int dmg)
		{
			bool piranha = (target as BattleUnit)?.Description.IsPiranha() ?? false;
			return piranha ? dmg * 2 : dmg * 5 / 4;
		}

		protected override int CalcDamage(LiveBattleObject target, Shooter shooter)
		{
			var dmg = base.CalcDamage(target, shooter);
			var battle = Object.Battle;
			if (battle.Fake)
			{
				if (battle.FakeSetting == FakeSetting.StrongBot)
					return CalcStrongBotDamage(target, dmg);
				if (battle.FakeSetting == FakeSetting.WeakBot)
					return CalcWeakBotDamage(target, dmg);
			}

            return dmg;
		}

		public override bool TargetInRange(LiveBattleObject target)
		{
			// Squared distance in 256 units against the squared raw range and the raw squared
			// minimum range.
			int sdist = target.Position.SDistanceTo256(_building.Position);
			return (sdist <= Range().RawValue * Range().RawValue && sdist >= _level.ModelSMinRange.RawValue);
		}

		public override IEnumerable<BattleObject> AimTargets()
		{
			return _aimsHead.GetEnumerator().Cast<BattleObject>();
		}

		public override IEnumerable<BattleObject> DamageTargets()
		{
			return AimTargets();
		}

		public override void Tick(int tick)
		{
			CheckTarget();

			if (Target == null)
			{
				SetTarget(PickupTarget_Towers());
			}

			if (Target != null)
			{
                _lastTargetPoint = Target.Position;
			    if (!Visible)
			        Visible = true;

				AttackTarget(tick);
			}
            else if (!Visible && _building.Battle.Summary.Damage >= 70)
            {
                Visible = true;
            }
		}

		internal override FInt PickupMinRange()
		{
			return _level.MinRange;
		}

		internal FInt Range()
		{
			return !_highRange ? _level.Range : _level.Range + 3;
		}

		internal override FInt PickupRange()
		{
			return Range();
		}

		protected override int PickupDistance(LiveBattleObject victim, FInt sdist)
		{
			var me = Object.Position;
			var dv = victim.Position - me;
			// Example: two units at equal distance, one on the line to the last target and one 40
			// angle units off it; the second scores 20 more, so the tower prefers turning less.
			return dv.Magnitude256Bad() + AngMath.Dif((_lastTargetPoint - me).Ang, dv.Ang)/2;
		}
	}
}
