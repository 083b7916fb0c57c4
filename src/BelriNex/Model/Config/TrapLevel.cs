/*
 * Trap building level with a reload cost, a shooter and an activation range. Complete stores the
 * activation range squared.
 */
using BelriNex.Model.Types;
using Common.Geometry;

namespace BelriNex.Model.Config
{
    public class TrapLevel : BuildingLevel
    {
        public Cost ReloadCost;
        public FInt ActivationRange;
        public ShooterDescription ShooterDesc;

        public FInt ActivationSRange { get; private set; }

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override void Complete(BuildingDescription description)
        {
            // Base completion runs first, then the squared range is cached.
            base.Complete(description);
            ActivationSRange = ActivationRange * ActivationRange;
        }
    }
}
