/*
 * A building whose level description is read as a ShipLevel and handed to visitors.
 */
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
  public class ShipBuilding: Building {
		public ShipBuilding() {}

		public ShipLevel ShipLevel { get { return (ShipLevel)LevelDescription; } }

    public override void Accept(IBuildingVisitor visitor) {
      visitor.Visit(this);
    }
  }
}
