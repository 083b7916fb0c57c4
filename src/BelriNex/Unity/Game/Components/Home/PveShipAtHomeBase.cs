/*
 * Keeps a ship model for the given level under this object and plays a two-second rise from below
 * when the ship returns to base. UpdateShowShip creates or swaps the model and toggles it.
 * StartAnimationReturnToBase stamps a start time that Update reads every frame.
 */
using Common.Geometry;
using BelriNex.Model.User;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
  public class PveShipAtHomeBase : MonoBehaviour
  {
    GameObject _model;
    int _lastLevel;
    const float AnimationDuration = 2f;
    float _startTime;
    const float FlyFromDepth = -7f;

    public void UpdateShowShip(bool showShipModel, int level)
    {
      var isShown = _model != null && _model.activeSelf;
      // Nothing happens when visibility already matches, so a level change with unchanged
      // visibility waits until the next toggle.
      if (isShown == showShipModel)
        return;

      if (_model == null || _lastLevel != level)
      {
        _lastLevel = level;
        if (_model != null)
          Destroy(_model);

        // Without prefab links the method returns before creating or toggling a ship.
        if (Share.PrefabLinks.PveLinks == null)
          return;

        _model = Instantiate(Share.PrefabLinks.PveLinks.GetShip(level));
        _model.transform.SetParent(transform, false);
        _model.transform.localPosition = Vector3.zero;
        _model.transform.localRotation = Quaternion.identity;
      }

      _model.SetActive(showShipModel);
    }

    public void StartAnimationReturnToBase()
    {
      _startTime = Time.time;
    }

    public void Update()
    {
      // A zero start time means no animation is running.
      if (_startTime == 0 || _model == null)
        return;

      // x is the elapsed fraction of the two seconds, so 1 second in gives 0.5. Once x reaches 1
      // it is clamped so the ship lands exactly at the local origin, and the start time is reset
      // to stop the animation.
      var x = (Time.time - _startTime)/AnimationDuration;
      if (x >= 1.0f)
      {
        x = 1.0f;
        _startTime = 0;
      }
      var fromPos = new Vector3(0, FlyFromDepth, 0);
      _model.transform.localPosition = Vector3.Lerp(
        fromPos, Vector3.zero, EaseFuctions.EaseOutCubic(x));
    }
  }
}
