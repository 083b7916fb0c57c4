/*
 * Deactivates one list of GameObjects and activates another after delay seconds, then swaps the
 * lists; with loop set, this repeats every delay seconds without end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalvoRia {

  [System.Serializable]
  public class SwitchAfterDelay {

    #region Fields

    public List<GameObject> toDisable;
    public List<GameObject> toEnable;

    public int delay = 10;
    public bool loop = true;

    #endregion

    public void SwitchEnabled() {
      int count = toDisable.Count;
      for (int i=0; i<count; i++) {
        toDisable[i].SetActive(false);
      }

      count = toEnable.Count;
      for (int i = 0; i<count; i++) {
        toEnable[i].SetActive(true);
      }

      // Swap
      List<GameObject> swap = toDisable;
      // Swapping the references makes calls alternate: with toDisable A and toEnable B, the first
      // call hides A and shows B, and the second shows A and hides B.
      toDisable = toEnable;
      toEnable = swap;
    }

    public IEnumerator SwitchWithDelay() {
      if (loop) {
        while (true) {
          Debug.Log(Time.time);
          yield return new WaitForSeconds(delay);
          Debug.Log(Time.time);
          SwitchEnabled();
        }
      } else {
        Debug.Log(Time.time);
        yield return new WaitForSeconds(delay);
        Debug.Log(Time.time);
        SwitchEnabled();
      }
    }

  }
}
