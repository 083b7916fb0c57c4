/*
 * A spell that waits for its description's HitTime, then deals its level's damage once to the
 * visible defenders around its position and removes itself.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using System.Collections.Generic;
    using global::Common.Geometry;
    using Config;

    #endregion

    public class ExplosionSpell : BattleSpell
    {
        #region Constructors and Destructors

        public ExplosionSpell(Battle battle, int description, int level, FVector pos) : base(battle, description, level, pos)
        {
            _prepareLeft = Description.HitTime;
        }

        #endregion

        #region Public methods

        public override void Tick(int tick)
        {
            // Counts down 50 per tick, so a HitTime of 500 fires on the tenth tick.
            _prepareLeft -= 50;
            if (_prepareLeft <= 0)
            {
                // A fresh list of visible defenders is built when the spell fires and handed to
                // Explode together with the spell's position and radius.
                var buffer = new List<BattleObject>();
                Battle.Objs.AppendVisibleDefenders(buffer);
                Battle.Explode(this, null, buffer, Position, Description.Radius,
                    (o, s) => Description.Level(Level).Damage, 0, Shooter.Main, false);
                Battle.Objs.Remove(this);
            }
        }

        #endregion

        #region Fields

        private int _prepareLeft;

        #endregion
    }
}
