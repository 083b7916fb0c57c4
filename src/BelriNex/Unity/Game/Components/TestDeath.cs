/*
 * Empty MonoBehaviour with no fields or methods, so it adds no behavior.
 */
using UnityEngine;

namespace BelriNex.Unity.Game.Components {
	public class TestDeath : MonoBehaviour {
	}
}
