/*
 * Building level for the clan bunker: unit capacity and per-resource capacities, dispatched to
 * visitors through Accept.
 */
using Common.Nexus;

namespace BelriNex.Model.Config
{
    public class ClanBunkerLevel : BuildingLevel
    {
        public int UnitCapacity;
        public ResourceCapacity[] Capacities;

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
