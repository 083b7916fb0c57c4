/*
 * MonoBehaviour host that starts the delayed material change as a coroutine once, in Start.
 */
using UnityEngine;

namespace GalvoRia {
  public class ApplyMaterialAfterDelay_Comp : MonoBehaviour {

    public ApplyMaterialAfterDelay applyMaterialAfterDelay;

    public void Start() {
      StartCoroutine(applyMaterialAfterDelay.ChangeMaterialsAfterDelay());
    }

  }
}
