/*
 * Base for battle objects with hit points. Damage is clamped to the range 0 to MaxHitPoints, and
 * the hit that reaches zero records the killer and calls Death. Ticking is delegated to an
 * optional behaviour, and effect changes are forwarded to subscribers.
 */
using System;
using System.Text;
using Common.Geometry;
using Common.Nexus;

namespace BelriNex.Model.Battle
{
    public abstract class LiveBattleObject : BattleObject
    {
        public abstract int MaxHitPoints { get; }
        public BattleObject Killer;

        protected LiveBattleObject()
        {
        }

        public int HitPoints { get; protected set; }

        public override bool Alive
        {
            get { return HitPoints > 0; }
        }

        public IBattleBehaviour Behaviour { get; protected set; }

        public override void Hit(BattleObject shooter, int value)
        {
            // Dead objects ignore hits, so Death runs only on the hit that reaches zero. For
            // example, 50 hit points and a hit of 80 clamp to 0 and kill, while a negative value
            // heals up to MaxHitPoints.
            if (!Alive)
            {
                return;
            }

            HitPoints = (HitPoints - value).Clamp(0, MaxHitPoints);
            if (!Alive)
            {
                Killer = shooter;
                Death();
            }
        }

        public override bool Ticking
        {
            // Objects without a Behaviour are not ticked; Tick assumes one is set.
            get { return Behaviour != null; }
        }

        public override void Tick(int tick)
        {
            Behaviour.Tick(tick);
        }

        protected override void AppendFields(StringBuilder builder)
        {
            base.AppendFields(builder);
            builder.Append(",hp=").Append(HitPoints);
        }

        protected abstract void Death();

        public event Action<BattleModelEffects> OnEffect;

        public void ChangeEffect(BattleModelEffects effects)
        {
            if (OnEffect != null)
            {
                OnEffect(effects);
            }
        }
    }
}
