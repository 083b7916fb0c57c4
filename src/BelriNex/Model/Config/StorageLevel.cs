/*
 * Storage building level listing its capacity for each resource.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.Config
{
    public class StorageLevel : BuildingLevel
    {
        public ResourceCapacity[] Capacities;

        /// <summary>
        /// Returns the capacity of the first entry for the resource, or 0 when the level stores
        /// none of it.
        /// </summary>
        public int ResourceCapacity(ResourceId resource)
        {
            for (int i = 0; i != Capacities.Length; ++i)
            {
                if (Capacities[i].Resource == resource)
                    return Capacities[i].Capacity;
            }

            return 0;
        }

        public override void Accept(IBuildingLevelVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
