/*
 * Empty asset type that can be created from the Project/PveDebugMapLinks asset menu.
 */
namespace BelriNex.Unity.Game.Ui.Pve
{
	using UnityEngine;

	[CreateAssetMenu(menuName = "Project/PveDebugMapLinks", fileName = "PveDebugMapLinks")]
	public class PveDebugMapLinks2 : ScriptableObject { }
}
