/*
 * Building level that adds a maximum hero level and a range, and dispatches to its own visitor
 * overload.
 */
using Common.Geometry;

namespace BelriNex.Model.Config {
    public class HeroPlaceLevel : BuildingLevel {
        public int MaxHeroLevel;
        public FInt Range;

        public override void Accept(IBuildingLevelVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
