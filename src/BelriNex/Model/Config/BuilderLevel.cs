/*
 * Building level that cannot be upgraded and needs no worker; it dispatches itself to the
 * visitor's BuilderLevel overload.
 */
namespace BelriNex.Model.Config
{
    public class BuilderLevel : BuildingLevel
    {
        public BuilderLevel()
        { }

        public override bool Upgradable { get { return false; } }

        public override bool RequiresWorker { get { return false; } }

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
