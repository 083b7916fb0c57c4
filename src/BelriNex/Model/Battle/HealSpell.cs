/*
 * An area spell that heals. Every other tick it applies negative damage to objects from one of the
 * battle's object lists within its radius, and it removes itself once its level's duration runs
 * out.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using global::Common.Geometry;
    using Config;

    #endregion

    public class HealSpell : BattleSpell
    {
        #region Constructors and Destructors

        public HealSpell(Battle battle, int description, int level, FVector pos) : base(battle, description, level, pos)
        {
            _timeLeft = (int) Description.Level(level).Duration.TotalMilliseconds;
            _period = 0;
        }

        #endregion

        #region Public methods

        public override void Tick(int tick)
        {
            // _period starts at 0, so the first tick pulses. Subtracting 50 per tick and adding
            // 100 per pulse gives a pulse every second tick.
            _period -= 50;
            if (_period < 0)
            {
                _period += 100;
                Battle.Explode(this, null, Battle.Objs.Objs[2], Position, Description.Radius,
                    (o, s) =>
                    {
                        SpellLevel lv = Description.Level(Level);
                        // Damage 1000 over 5 seconds gives 1000/50 = 20 per pulse, returned as
                        // -20.
                        return -(int) (lv.Damage/(lv.Duration.TotalSeconds*10)); // 10 times per second 
                    }, 0, Shooter.Main, false);
            }
            _timeLeft -= Battle.TickMilliseconds;
            if (_timeLeft <= 0)
            {
                Battle.Objs.Remove(this);
            }
        }

        #endregion

        #region Fields

        private int _timeLeft;

        private int _period;

        #endregion
    }
}
