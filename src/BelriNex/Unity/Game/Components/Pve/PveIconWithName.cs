/*
 * Icon over a model that, when clicked, passes a stored string and the icon's world position to a
 * callback. When the prefab has no PveIcon, the error is logged and the arrow and exclamation
 * calls do nothing.
 */
using UnityEngine;
using static Unity.Utils.PoolManager;
using BelriNex.Unity.Game.Ui.Pve;

namespace BelriNex.Unity.Game.Components.Pve
{

  public class PveIconWithName : PveIconOverModel
  {
    public delegate void PveActionString(string name, Vector3 worldPosition);

    private readonly PveIcon _pveIcon;

    private string _param;
    private PveActionString _doActionString;

    public PveIconWithName(GameObject model, Vector3 worldPosition, PooledObject icon)
      : base(model, worldPosition, icon)
    {
      _pveIcon = icon.Model.GetComponent<PveIcon>();
      if (_pveIcon != null)
      {
        _pveIcon.Init(OnClickButton);
      }
      else
      {
        Debug.LogError("Undefined PveIcon at " + icon.Model);
      }
    }

    public bool ShowTutorialArrow
    {
      get { return _pveIcon != null && _pveIcon.ShowTutorialArrow; }
      set { if (_pveIcon != null) { _pveIcon.ShowTutorialArrow = value; }}
    }

    public void UpdateParam(bool exclamation, string onClickStringParam, PveActionString doActionString)
    {
      if (_pveIcon != null)
      {
        _pveIcon.UpdateExclamation(exclamation);
        // Every parameter update hides the tutorial arrow, so callers must set it again
        // afterwards.
        _pveIcon.ShowTutorialArrow = false;
      }
      _doActionString = doActionString;
      _param = onClickStringParam;
    }

    public void OnClickButton()
    {
      // Clicks before UpdateParam supplies a callback are ignored.
      if (_doActionString != null)
      {
        _doActionString(_param, WorldPosition);
      }
    }
  }
}
