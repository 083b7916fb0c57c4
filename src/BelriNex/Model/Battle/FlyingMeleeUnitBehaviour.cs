/*
 * Moves flying melee units. For a building target the unit flies to a random point near the
 * building rather than its center, and it attacks once inside a radius taken from the building's
 * width. Unit targets use the shared chase from the base class. Move first handles pushes, target
 * checks and navigation changes.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using global::Common.Geometry;
    using global::Common.Nexus;
    using Config;

    #endregion

    internal class FlyingMeleeUnitBehaviour : FlyingUnitBehaviourBase
    {
        #region Constructors and Destructors

        public FlyingMeleeUnitBehaviour(BattleUnit unit) : base(unit)
        {
        }

        #endregion

        #region Public methods

        public override void SetTarget(LiveBattleObject target)
        {
            base.SetTarget(target);
            if (target != null)
            {
                // The spread around the target grows with its width: a raw width of 1024 gives 512
                // minus 256, a radius of 256, clamped to 0..400.
                Destpoint = Target.Position.Rand(FInt.FromRaw((target.Size.Width.RawValue/2 - 256).Clamp(0, 400)),
                    Unit.Battle.Random);
            }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override void Move(int tick)
        {
            if (PushedMove())
            {
                return;
            }
            if (CheckTarget())
            {
                Paralize = RandomUtils.Next(Unit.Battle.Random, 0, 750);
                return;
            }
            if (Target == null || Unit.Battle.Nav.Mod != NavMod || InvalidTarget)
            {
                SetTarget(PickupTarget(false));
                InvalidTarget = false;
            }
            var unit = Target as BattleUnit;
            if (unit != null)
            {
                UnitTargetMove(tick);
            }
            else if (Target != null)
            {
                int sdist = Unit.Position.SDistanceTo256(Destpoint);
                // The attack radius is half the raw width minus 256, clamped to 128..512. The test
                // compares squared distances, so no square root is taken.
                int attackr = (Target.Size.Width.RawValue/2 - 256).Clamp(128, 512);
                if (sdist > attackr*attackr)
                {
                    ApproachTarget(Destpoint, 0);
                }
                else
                {
                    // Inside the attack radius the unit keeps closing in until it is within 50 raw
                    // (2500 squared), and it attacks on the same tick.
                    if (sdist > 2500)
                    {
                        ApproachTarget(Destpoint, 0);
                    }
                    InAttackPoint(tick);
                }
            }
        }

        /// <summary>
        /// Measures from the random destination point rather than the target's position, and
        /// reports the attack radius as the shot distance.
        /// </summary>
        protected override bool UnitTargetFar(out int shotDist256)
        {
            int sdist = Unit.Position.SDistanceTo256(Destpoint);
            int attackr = (Target.Size.Width.RawValue/2 - 256).Clamp(128, 512);
            shotDist256 = attackr;
            return sdist > attackr*attackr;
        }

        #endregion
    }
}
