/*
 * Mine building level holding the produced resource, production and capacity amounts, and boost
 * settings. Accept dispatches to the visitor's MineLevel overload.
 */
namespace BelriNex.Model.Config
{
    using global::Common.Geometry;

    using BelriNex.Model.Types;

    public class MineLevel : BuildingLevel
    {
        public ResourceId ProductionResource;
        public int Production;
        public int Capacity;
        public BoostConfig Boost;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
