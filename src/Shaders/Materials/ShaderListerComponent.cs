/*
 * Empty component, usable only as a marker under its menu entry.
 */
using UnityEngine;


namespace Shaders.Materials {
    [AddComponentMenu("Shader Scripts/Materials/Lister - Shader")]
    public class ShaderListerComponent : MonoBehaviour {
    }
}
