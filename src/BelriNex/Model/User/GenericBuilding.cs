/*
 * Building with no special behaviour: its fill is always Empty, setting the fill throws
 * NotSupportedException, and visitors are not called for it.
 */
using Common.Geometry;
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
    public class GenericBuilding : Building
    {
        public GenericBuilding()
        {
        }
        
        public override BuildingFill Fill
        {
            get { return BuildingFill.Empty; }
            set {throw new System.NotSupportedException(); }
        }
        
        public override void Accept(IBuildingVisitor visitor)
        {
        }
    }
}
