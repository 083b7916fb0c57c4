/*
 * Waits delay seconds in a coroutine, logging Time.time before and after, then assigns one
 * material as the sharedMaterial of every listed MeshRenderer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalvoRia {

  [System.Serializable]
  public class ApplyMaterialAfterDelay {

    public Material material;
    public List<MeshRenderer> applyTo;

    /// <summary>
    /// Seconds; converted to float for WaitForSeconds.
    /// </summary>
    public int delay = 10;

    public void ChangeMaterials() {
      int count = applyTo.Count;
      for (int i = 0; i < count; i++) {
        applyTo[i].sharedMaterial = material;
      }
    }

    public IEnumerator ChangeMaterialsAfterDelay() {
      Debug.Log(Time.time);
      yield return new WaitForSeconds(delay);
      Debug.Log(Time.time);
      ChangeMaterials();
    }
  }
}
