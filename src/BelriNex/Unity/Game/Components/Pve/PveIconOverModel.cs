/*
 * Icon hovering above a model's rendered mesh, with a shared distance-based scale for PvE icons.
 */
using UnityEngine;
using static Unity.Utils.PoolManager;
using BelriNex.Unity.Game.Ui;

namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveIconOverModel : UiOverModel
  {
    /// <summary>
    /// Icons scale from 1.1 at distance 30 down to 0.7 at distance 100.
    /// </summary>
    public static readonly ScaleByDistance PveIconsScale = new ScaleByDistance { MinDistance = 30, ScaleOnMinDistance = 1.1f, MaxDistance = 100, ScaleOnMaxDistance = 0.7f };


    public PveIconOverModel(GameObject model, Vector3 worldPosition, PooledObject icon) : base(model, icon)
    {
      OffsetFromCamera = 0;
      WorldPosition = worldPosition;
      ScaleIconByDistance = PveIconsScale;

      Enabled = true;
    }

    public void UpdateModel(GameObject model)
    {
      OwnerTransform = model != null ? model.transform : null;
      NeedUpdateOffsetPosition();
    }

    protected override bool CalcLocalOffsetPosition()
    {
      // An inactive owner is dropped for good, and the icon falls back to WorldPosition with no
      // offset.
      if (OwnerTransform != null && !OwnerTransform.gameObject.activeSelf)
      {
        OwnerTransform = null;
      }
      if (OwnerTransform != null)
      {
        var b = global::Unity.Utils.Utils.CalcBigBoundOnlyMeshRender(OwnerTransform.gameObject);
        var newOffset = b.center;
        newOffset.y = b.max.y;
        // Offset to the top centre of the combined mesh bounds, measured from the owner's
        // position.
        GlobalOffsetPosition = newOffset - OwnerTransform.position;
      }
      else
      {
        GlobalOffsetPosition = Vector3.zero;
      }
      return true;
    }
  }
}
