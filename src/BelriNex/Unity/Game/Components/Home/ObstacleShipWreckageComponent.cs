/*
 * Shows or hides three wreckage parts on the home view according to which wreckage obstacles are
 * still in the city. The animator is looked up under the model root on first use and then cached.
 * Each model update drops that cache and applies visibility again. Collect animations go to the
 * same animator and are skipped when none is found.
 */
using BelriNex.Model.User;
using System;
using UnityEngine;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Home
{
  public class ObstacleShipWreckageComponent : IComponent
  {
    public readonly City UserCity; 
    readonly ObjectComponent _model;
    ObstacleShipWreckageAnimator _animator;

    public ObstacleShipWreckageComponent(City city, global::Unity.Utils.ObjectComponent model)
    {
      UserCity = city;
      _model = model;
      _model.ModelUpdated += OnModelUpdated;
    }
    public void AnimateCollect(int partIndex, ObstacleShipWreckagePart obj, Action onDone)
    {
      var animator = GetAnimator();
      if (animator != null)
        animator.AnimateCollect(partIndex, obj, onDone);
    }
    public void UpdateModel()
    {
      var animator = GetAnimator();
      if (animator == null) return;

      // Parts 0, 1 and 2 map to blue, red and green. A part is visible only when no obstacle of
      // its colour remains, so removing the red obstacle shows part 1.
      animator.SetPartVisible(0, UserCity.Obstacles.GetFirst(ObstacleType.OBSTACLE_WRECKAGE_BLUE) == null);
      animator.SetPartVisible(1, UserCity.Obstacles.GetFirst(ObstacleType.OBSTACLE_WRECKAGE_RED) == null);
      animator.SetPartVisible(2, UserCity.Obstacles.GetFirst(ObstacleType.OBSTACLE_WRECKAGE_GREEN) == null);
    }
    void OnModelUpdated()
    {
      // The cached animator belongs to the replaced model, so it must be cleared before
      // UpdateModel looks it up again.
      _animator = null;
      UpdateModel();
    }
    ObstacleShipWreckageAnimator GetAnimator()
    {
      if (_animator == null && _model != null && _model.Root != null)
        _animator = _model.Root.GetComponentInChildren<ObstacleShipWreckageAnimator>();
      return _animator;
    }
  }
}
