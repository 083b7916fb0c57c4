/*
 * Steps through an array of Behaviours, enabling them one after another with an all-off step
 * between rounds.
 */
using UnityEngine;

namespace WELVALIO.Scripts.Testing {
  [AddComponentMenu("Testing/Loop-Enable Components")]
  [System.Serializable]
  public class LoopEnable_Components : MonoBehaviour {

    public Behaviour[] Components;
    public int Current = -1;


    public void DisableAll() {
      int length = Components.Length;
      for (int i = 0; i < length; i++) {
        Components[i].enabled = false;
      }
    }


    public void NextComponent() {
      int length = Components.Length;
      if (length < 1) { return; }

      // With three components Current goes -1, 0, 1, 2, then back to -1 with all disabled; values
      // at or past the last index also reset.
      if (Current >= length-1) {
        DisableAll();
        Current = -1;

      } else if (Current < 0) {
        DisableAll();
        Current = 0;
        Components[0].enabled = true;

      } else {
        Components[Current].enabled = false;
        Current++;
        Components[Current].enabled = true;
      }
    }
  }
}
