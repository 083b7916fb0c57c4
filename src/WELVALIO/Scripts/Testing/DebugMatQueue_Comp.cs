/*
 * Empty MonoBehaviour listed under Testing in the component menu.
 */
using UnityEngine;

namespace WELVALIO.Scripts.Testing {

  [AddComponentMenu("Testing/Debug Render Queue")]
  [System.Serializable]
  public class DebugMatQueue_Comp : MonoBehaviour {
  }
}
