/*
 * Hero checks: ids 19 to 24 inclusive are heroes, and a weapon is a hero only when it is a unit.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public static class WeaponUtils
    {
        public static bool IsHeroId(int id)
        {
            return id >= 19 && id <= 24;
        }

        public static bool IsHero(this Weapon w)
        {
            return w.Type == WeaponType.Unit && IsHeroId(w.DescriptionId);
        }
    }
}
