/*
 * Wall building level that adds nothing to its base except visitor dispatch.
 */
namespace BelriNex.Model.Config
{
    public class WallLevel : BuildingLevel
    {
        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
