/*
 * Second concrete PrefabSaverBase component, also adding no members.
 */
namespace Unity.Utils {
	public class PrefabWithParamsSaver : PrefabSaverBase {
	}
}
