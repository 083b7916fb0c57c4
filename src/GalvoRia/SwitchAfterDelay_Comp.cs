/*
 * MonoBehaviour host that starts the SwitchAfterDelay coroutine once, in Start.
 */
using UnityEngine;

namespace GalvoRia {
  public class SwitchAfterDelay_Comp : MonoBehaviour {

    public SwitchAfterDelay switchAfterDelay;

    public void Start() {
      StartCoroutine(switchAfterDelay.SwitchWithDelay());
    }

  }
}
