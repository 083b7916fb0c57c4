/*
 * Shows a localized warning label at a PvE cell by borrowing a UI object from a pool. Init takes
 * one pooled object on first use and reuses it on later calls, so repeated calls only move the
 * label and change its text. A null key hides the label without touching the pool. Destroy returns
 * the object and clears the reference, so the next Init takes a new object from the pool.
 */
namespace BelriNex.Unity.Game.Components.Pve {
  using global::Unity.Localization;
  using global::Unity.Utils;
  using BelriNex.Unity.Game.Ui;
  using TMPro;
  using UnityEngine;


  public class PveWarningComponent : UiJointTransformComponent, IDestroyableComponent {
    private readonly PoolManager.PoolOne _pool;
    private TextMeshProUGUI _text;
    private GameObject _icon;


    public PveWarningComponent(PoolManager.PoolOne pool) : base(Vector3.zero, null) {
      _pool = pool;
      this.Enabled = false;
      this.ScaleIconByDistance = PveIconOverModel.PveIconsScale;
    }


    public void Init(string langKey, global::Common.Geometry.Vector pos) {
      if (langKey == null) {
        this.Enabled = false;
        return;
      }

      if (this._icon == null) {
        this._icon = this._pool.GetFromPool(1);
        this._text = this._icon.GetComponentInChildren<TextMeshProUGUI>();
        this.UiComponent = this._icon.transform as RectTransform;
      }

      this.Enabled = true;
      this.WorldPosition = ViewPve.CellCenter2View(pos);
      this._text.text = Lang.Instance[langKey];
      // Moving the label to the last sibling draws it above the other UI elements under the same
      // parent.
      this.UiComponent.transform.SetAsLastSibling();
    }


    public virtual void Destroy() {
      if (this._icon != null) {
        this._pool.ReturnToPool(this._icon, true);
        this._icon = null;
        this.Enabled = false;
      }
    }
  }
}
