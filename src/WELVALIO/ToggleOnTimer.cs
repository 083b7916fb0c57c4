/*
 * After each TimeDelay seconds of accumulated frame time, flips the active state of every object
 * in Objects.
 */
using UnityEngine;

namespace WELVALIO {

  public class ToggleOnTimer : MonoBehaviour {
    [System.NonSerialized]
    float _counter = 0;

    public float TimeDelay = 1f;
    public GameObject[] Objects = new GameObject[0];


    void SwitchEnabled(GameObject obj) {
      obj.SetActive(!obj.activeInHierarchy);
    }

    void SwitchEnabled(GameObject[] obj) {
      int length = obj.Length;
      for (int i=0; i<length; i++) {
        SwitchEnabled(obj[i]);
      }
    }

    public void Update() {
      _counter += Time.deltaTime;
      if (_counter < TimeDelay) { return; }

      SwitchEnabled(Objects);
      // Subtracting keeps the remainder: with delay 1 and counter 1.03, the next toggle comes 0.97
      // s later.
      _counter -= TimeDelay;
    }
  }
}
