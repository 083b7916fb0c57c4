/*
 * Toggles a prefab instance: the first DoButton call instantiates and activates it, and later
 * calls flip its active state.
 */
using UnityEngine;

namespace WELVALIO.Scripts.Testing {

  [System.Serializable]
  public class TesterDisabler : MonoBehaviour {

    public GameObject Prefab;
    GameObject _sceneObject;


    public void DoButton() {
      // A destroyed instance also compares equal to null in Unity, so it is recreated.
      if (_sceneObject == null) {
        _sceneObject = Instantiate(Prefab);
        _sceneObject.SetActive(true);
      }
      else {
        _sceneObject.SetActive(!_sceneObject.activeSelf);
      }
    }
  }
}
