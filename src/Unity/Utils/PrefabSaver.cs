/*
 * Concrete PrefabSaverBase component that adds no members of its own.
 */
namespace Unity.Utils {
	public class PrefabSaver : PrefabSaverBase {
	}
}
