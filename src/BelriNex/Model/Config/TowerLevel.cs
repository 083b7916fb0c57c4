/*
 * Tower building level whose Complete turns the configured ranges into squared model ranges
 * measured from the tower's centre.
 */
using Common.Geometry;

namespace BelriNex.Model.Config
{
    public class TowerLevel : BuildingLevel
    {
        public FInt Range;
        public FInt MinRange;
        public ShooterDescription ShooterDesc;

        public FInt ModelSRange { get; private set; }
        public FInt ModelSMinRange { get; private set; }

        public const int XBowRangePlus = 3;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void Complete(BuildingDescription description)
        {
            // Half the larger footprint side is added to each range before squaring. A 4 by 2
            // tower with Range 5 gets 7, so ModelSRange is 49.
            var blockRange = (FInt.Max(description.Width, description.Height)) / 2;
            var modelRange = Range + blockRange;
            ModelSRange = modelRange * modelRange;

            modelRange = MinRange + blockRange;
            ModelSMinRange = modelRange * modelRange;
        }
    }
}
