/*
 * Hero description with levels, tied to a unit description id. Each level holds a super shot, a
 * repair time and a super shot range; CreateLevel supplies empty levels for the reader to fill.
 */
using System;
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class HeroLevel {
        public ShooterDescription SuperShot;
        public TimeSpan RepairTime;
        public FInt SuperShotRange;
    }

    public class HeroDescription : DescriptionWithLevels<HeroLevel> {
        public int UnitDescription;
        public bool PreferTarget;

        public override HeroLevel CreateLevel() {
            return new HeroLevel();
        }
    }
}
