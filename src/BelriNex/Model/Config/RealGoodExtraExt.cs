/*
 * Interprets a purchase's extra bonus: whether it is an HQ level or a builder, the HQ number of an
 * HQ extra, and the special building it grants. IsHq and Hq depend on the enum declaring Hq4
 * through Hq10 as one contiguous ascending run.
 */
namespace BelriNex.Model.Config
{
    public static class RealGoodExtraExt
    {
        public static bool IsHq(this RealGoodExtra extra)
        {
            return extra >= RealGoodExtra.Hq4 && extra <= RealGoodExtra.Hq10;
        }

        public static bool IsBuilder(this RealGoodExtra extra)
        {
            return extra == RealGoodExtra.Builder || extra == RealGoodExtra.Builder2;
        }

        public static int Hq(this RealGoodExtra extra)
        {
            // The HQ number is the underlying enum value plus one; extras that are not HQ give 0.
            return extra.IsHq() ? (int)extra + 1 : 0;
        }

        /// <summary>
        /// Hq9 and Hq10 share a building, as do the two builder values. Any other value maps to
        /// None.
        /// </summary>
        public static SpecialBuilding ExtraBuilding(this RealGoodExtra extra)
        {
            switch (extra)
            {
                case RealGoodExtra.Builder:
                case RealGoodExtra.Builder2:
                    return SpecialBuilding.Builder;
                case RealGoodExtra.Hq4:
                    return SpecialBuilding.TurretAir;
                case RealGoodExtra.Hq5:
                    return SpecialBuilding.TurretSungun;
                case RealGoodExtra.Hq6:
                    return SpecialBuilding.TurretAirSweeper;
                case RealGoodExtra.Hq7:
                    return SpecialBuilding.TurretTesla;
                case RealGoodExtra.Hq8:
                    return SpecialBuilding.TurretBomber;
                case RealGoodExtra.Hq9:
                case RealGoodExtra.Hq10:
                    return SpecialBuilding.TurretXBow;
                default:
                    return SpecialBuilding.None;
            }
        }
    }
}
