using System.Text;
using BelriNex.Model.Types;
using BelriNex.Model.Config;

namespace BelriNex.Model.User {

  /// <summary> Class for instances of any trap-building </summary>
  public class TrapBuilding: Building {
		public TrapBuilding() {}

		/// <summary>
		/// Reports 2 through the base ExtraBlock override.
		/// </summary>
		public override int ExtraBlock { get { return 2; } }
    public TrapLevel TrapLevelDescription { get { return (TrapLevel)LevelDescription; } }
    /// <summary>
    /// Traps show no fill; setting it throws.
    /// </summary>
    public override BuildingFill Fill { get { return BuildingFill.Empty; } set { throw new System.NotSupportedException(); } }

    public override void Accept(IBuildingVisitor visitor) {
      visitor.Visit(this);
    }

    protected override void AppendFields(StringBuilder builder) {
      base.AppendFields(builder);
      // Disarmed is included in the text form for diagnostics.
      builder.Append(",Disarmed=").Append(Disarmed);
    }

    /// <summary> If building is armed trap and activated by one of attackers,
    ///           Disarmed value changes from false to true, otherwise unchanged. </summary>
    public bool Disarmed;
  }
}
