/*
 * Shows direction handles around a selected wall and turns clicks or rays on them into directions.
 * A flags value decides which of the four containers are active. A clicked collider maps back to a
 * single side, and SideToDelta turns any combination of sides into a unit grid step. Ray checks
 * only consider active containers that have a collider.
 */
using System;
using Common.Geometry;
using BelriNex.Unity.Game.Ui.Home;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Home
{
  public class SelectedWallEditorAnimator : SelectedBuildingArrowAnimator
  {
    /// <summary>
    /// Flags let sides combine, for example Left | Up = 5.
    /// </summary>
    [Flags]
    public enum WallSide
    {
      None = 0,
      Left = 1,
      Right = 2,
      Up = 4,
      Down = 8,
    }

    public GameObject LeftWallContainer;
    public GameObject RightWallContainer;
    public GameObject ForwardWallContainer;
    public GameObject BackWallContainer;

    public void UpdatePosition(Vector3 center, WallSide sides, bool startFirstAnimation)
    {
      // With no side selected, the base arrow animator is marked disabled.
      Disabled = sides == WallSide.None;
      LeftWallContainer.SetActive((sides & WallSide.Left) == WallSide.Left);
      RightWallContainer.SetActive((sides & WallSide.Right) == WallSide.Right);
      ForwardWallContainer.SetActive((sides & WallSide.Up) == WallSide.Up);
      BackWallContainer.SetActive((sides & WallSide.Down) == WallSide.Down);

      // The bounds span 1.5 model units on each side of the centre, passed through
      // View.Model2View.
      var delta = View.Model2View(1.5f, 1.5f);
      UpdatePosition(center, center - delta, center + delta, startFirstAnimation);
    }

    public WallSide IsClickToArrow(Collider cl)
    {
      if (cl != null)
      {
        var go = cl.gameObject;
        if (go == LeftWallContainer)
          return WallSide.Left;
        if (go == RightWallContainer)
          return WallSide.Right;
        if (go == ForwardWallContainer)
          return WallSide.Up;
        if (go == BackWallContainer)
          return WallSide.Down;
      }
      return WallSide.None;
    }

    /// <summary>
    /// Opposite sides cancel: Left | Right gives dx 0, while Left | Up gives (-1, 1). Up raises y
    /// and Down lowers it.
    /// </summary>
    public static FVector SideToDelta(WallSide side)
    {
      var dx = 0;
      var dy = 0;
      if ((side & WallSide.Left) == WallSide.Left)
        dx--;
      if ((side & WallSide.Right) == WallSide.Right)
        dx++;
      if ((side & WallSide.Up) == WallSide.Up)
        dy++;
      if ((side & WallSide.Down) == WallSide.Down)
        dy--;
      return new FVector(dx, dy);
    }

    /// <summary>
    /// Stops at the first active container whose collider the ray hits.
    /// </summary>
    public bool IsRayToLineCollider(Ray ray)
    {
      return RayToObject(ray, LeftWallContainer) || RayToObject(ray, RightWallContainer) ||
        RayToObject(ray, ForwardWallContainer) || RayToObject(ray, BackWallContainer);
    }

    static bool RayToObject(Ray ray, GameObject obj)
    {
      if (obj != null && obj.activeSelf)
      {
        RaycastHit hit;
        var collider = obj.GetComponent<Collider>();
        // Only the object's own Collider is tested, at unlimited distance, and the hit details are
        // discarded.
        return collider != null && collider.Raycast(ray, out hit, float.MaxValue);
      }
      return false;
    }
  }
}
