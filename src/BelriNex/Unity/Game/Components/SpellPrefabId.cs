/*
 * Holds a spell's description id and level; GetPrefabId joins them, so 12 and 3 give "spell_12_3".
 */
using Unity.Bundles;
using Unity.Utils.Animations;

namespace BelriNex.Unity.Game.Components {
	public class SpellPrefabId : PrefabIdForBundle {
		public int DescriptionId;
		public int Level;

		public static string GetPrefabId(int descriptionId, int level) {
			return "spell_" + descriptionId + "_" + level;
		}
	}
}
