/*
 * Building level with no data of its own; Accept dispatches to the visitor's GenericLevel
 * overload.
 */
namespace BelriNex.Model.Config {
    public class GenericLevel : BuildingLevel {
        public override void Accept(IBuildingLevelVisitor visitor) {
            visitor.Visit(this);
        }
    }
}
