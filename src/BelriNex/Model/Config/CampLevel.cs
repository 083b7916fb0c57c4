/*
 * Building level variant carrying a capacity value, dispatched to visitors through Accept.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class CampLevel : BuildingLevel
    {
        public int Capacity;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
