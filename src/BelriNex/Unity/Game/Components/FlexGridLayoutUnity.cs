/*
 * Exposes FlexGridLayout in Unity's Add Component menu under Layout without changing its behavior.
 */
using Unity.Utils;

namespace BelriNex.Unity.Game.Components
{
	[UnityEngine.AddComponentMenu("Layout/Flex Grid Layout Group", 200)]
	public class FlexGridLayoutUnity : FlexGridLayout
	{
	}
}
