using BelriNex.Model.Config;

namespace BelriNex.Unity.Game.Ui
{
    /// <summary>
    /// What a shooter can hit, as the DamageBits its description holds.
    /// </summary>
    public static class BattleTargetType
    {
        public const DamageBits SurfaceShootTarget = DamageBits.Ground;
        public const DamageBits AirShootTarget = DamageBits.Air;
    }
}
