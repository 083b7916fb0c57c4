/*
 * A short-lived battle object that appears where a bullet of a given type bursts. Hit adds it to
 * the battle's object list and starts a 250 ms timer, and each Tick counts that timer down by the
 * battle's tick length and removes the object once the timer runs out.
 */
namespace BelriNex.Model.Battle
{
    #region Usings

    using global::Common.Geometry;
    using Config;

    #endregion

    public class Explosion : LiveBattleObject
    {
        #region Constructors and Destructors

        public Explosion(Battle battle, FVector p, FInt radius, BulletType bulletType)
        {
            Battle = battle;
            Position = p;
            Radius = radius;
            BulletType = bulletType;
        }

        #endregion

        #region Properties

        public FInt Radius { get; private set; }

        public override FSize Size
        {
            get { return new FSize(0, 0); }
        }

        public override BattleObjectType Type
        {
            get { return BattleObjectType.Explosion; }
        }

        public BulletType BulletType { get; private set; }

        /// <summary>
        /// Reports alive for its whole lifetime, because the timer, not hit points, decides when it
        /// is removed.
        /// </summary>
        public override bool Alive
        {
            get { return true; }
        }

        public override int MaxHitPoints
        {
            get { return 1; }
        }

        public override BattleSide Side
        {
            get { return BattleSide.None; }
        }

        #endregion

        #region Public methods

        public override void Tick(int tick)
        {
            _timeLeft -= Battle.TickMilliseconds;
            if (_timeLeft <= 0)
            {
                Battle.Objs.Remove(this);
            }
        }

        protected override void Death()
        {
        }

        /// <summary>
        /// Shooter and damage are ignored; the hit is what places the explosion in the battle.
        /// </summary>
        public override void Hit(BattleObject shooter, int damage)
        {
            Battle.Objs.Add(this);
            _timeLeft = 250;
        }

        #endregion

        #region Fields

        private int _timeLeft;

        #endregion
    }
}
