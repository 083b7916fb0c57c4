/*
 * Countdown icon for exploring one PvE map cell, pinned to the cell centre on screen. Init sets
 * the end time and state. Each Update turns the remaining time into a progress value and a cached
 * countdown string for PveIconExploreCell. A click on the icon hands the cell position to the
 * reveal callback.
 */
using System;
using UnityEngine;
using Common.Geometry;
using Unity.Localization;
using Unity.Utils;
using static Unity.Utils.PoolManager;
using Vector = Common.Geometry.Vector;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Pve;

namespace BelriNex.Unity.Game.Components.Pve
{

  public class PveIconExploreCellComponent : UiJointTransformComponent, IDestroyableComponent, IComponent
  {
    public delegate void PveActionAtCell(Vector position);


    private PooledObject _icon;
    private readonly PveActionAtCell _doReveal;
    private readonly Vector _position;
    private readonly PveIconExploreCell _iconSwitcher;
    /// <summary>
    /// Until Init runs this lies in the past, so Update shows the exploration as finished.
    /// </summary>
    private DateTime _endExploreTime = DateTime.MinValue;
    private TimeSpan _fullExploreTimeLength;
    private bool _exclamation;
    private bool _closed;
    private int _lastSeconds;
    private string _lastStr;

    public PveIconExploreCellComponent(Vector position, PooledObject icon, PveActionAtCell doReveal)
      : base(ViewPve.CellCenter2View(position), icon.Model.transform as RectTransform)
    {
      _icon = icon;
      _doReveal = doReveal;
      _position = position;
      _iconSwitcher = icon.Model.GetComponent<PveIconExploreCell>();
      _iconSwitcher.Init(OnIconClick);
      ScaleIconByDistance = PveIconOverModel.PveIconsScale;
    }

    public bool ShowTutorialArrow
    {
      get; set;
    }

    public void Init(TimeSpan left, TimeSpan fullExploreTimeLength, bool exclamation, bool closed)
    {
      _fullExploreTimeLength = fullExploreTimeLength;
      _closed = closed;
      _endExploreTime = DateTime.UtcNow + left;
      _exclamation = exclamation;
      ShowTutorialArrow = false;
    }

    public override void Update()
    {
      var left =  _endExploreTime - DateTime.UtcNow;

      float progress;
      string status;
      if (_closed)
      {
        progress = 0f;
        status = null;
      }
      else if (left <= TimeSpan.Zero)
      {
        progress = 1f;
        status = "";
      }
      else
      {
        var seconds = (int) left.TotalSeconds;
        // The string is rebuilt only when the whole-second value changes, not every frame.
        if (seconds != _lastSeconds)
        {
          _lastSeconds = seconds;
          _lastStr = left.ToUiString();
        }
        status = _lastStr;
        // Fraction of the full time already spent, e.g. 15 s left of 60 s gives 1 - 15/60 = 0.75.
        progress = (float) (1.0 - (double) left.Ticks / _fullExploreTimeLength.Ticks);
      }
      
      _iconSwitcher.UpdateIcon(progress, status, _exclamation, _closed, ShowTutorialArrow);

      base.Update();
    }

    public virtual void Destroy()
    {
      // Acts only while the pooled model still exists; Enabled is then turned off.
      if (_icon.Model != null)
      {
        _icon.Destroy();
        Enabled = false;
      }
    }

    private void OnIconClick()
    {
      _doReveal(_position);
    }
  }
}
