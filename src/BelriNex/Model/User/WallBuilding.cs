/*
 * Building subtype that always reports an empty fill, throws on any attempt to set one, and
 * dispatches to the visitor's own overload.
 */
using BelriNex.Model.Config;

namespace BelriNex.Model.User
{
  public class WallBuilding : Building
  {
    public WallBuilding() { }

    public override BuildingFill Fill { get { return BuildingFill.Empty; } set { throw new System.NotSupportedException(); } }

    public override void Accept(IBuildingVisitor visitor)
    {
      visitor.Visit(this);
    }
  }
}
