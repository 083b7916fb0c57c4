/*
 * A building with a rotation mode and no fill state. Setting Fill throws NotSupportedException.
 */
using BelriNex.Model.Types;

namespace BelriNex.Model.User {
  public class TowerBuilding: Building, IBuildingWithMode {
		public TowerBuilding() {}

		public const int RotateDirectionsNum = 8;

    public override BuildingFill Fill { get { return BuildingFill.Empty; } set { throw new System.NotSupportedException(); } }
    public int Mode { get; internal set; }

    public int RotatedDirectionInMode() { return RotatedDirectionInMode(Mode); }
    /// <summary>
    /// Adds one and wraps within 8 directions: 3 gives 4 and 7 gives 0.
    /// </summary>
    public static int RotatedDirectionInMode(int mode) { return (mode + 1) % RotateDirectionsNum; }

    public override void Accept(IBuildingVisitor visitor) {
      visitor.Visit(this);
    }

    public override int ExtraBlock { get { return 2; } }
  }
}
