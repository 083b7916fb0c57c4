/*
 * Extension helpers for boostable buildings: reading a building's boost config, with the default
 * value when it is not IBoostable, and testing whether any boost time is left.
 */
using System;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public static class BoostableUtils
    {
        public static BoostConfig BoostConfig(this Building building)
        {
            var boost = building as IBoostable;
            return boost != null ? boost.Config : default(BoostConfig);
        }

        public static bool Reuse(this IBoostable boostable)
        {
            return boostable.BoostLeft != TimeSpan.Zero;
        }
    }
}
