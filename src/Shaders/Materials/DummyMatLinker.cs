/*
 * Serializes a material array so the listed materials stay referenced.
 */
using UnityEngine;

namespace Shaders.Materials {
	public class DummyMatLinker : MonoBehaviour {
		public Material[] materials;
	}
}
