/*
 * Producer building level: the weapon type it produces, its queue length and its boost settings.
 */
namespace BelriNex.Model.Config
{
    using BelriNex.Model.Types;

    public class ProducerLevel : BuildingLevel
    {
        public WeaponType ProduceType;
        public int QueueLength;
        public BoostConfig Boost;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
