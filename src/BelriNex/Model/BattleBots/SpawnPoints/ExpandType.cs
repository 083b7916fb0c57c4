/*
 * Five implicit values from None 0 to FarSameTarget 4; None is the default.
 */
namespace BelriNex.Model.BattleBots.SpawnPoints {
	public enum ExpandType {
		None,
		Wide,
		Shifted,
		Far,
		FarSameTarget
	}
}
