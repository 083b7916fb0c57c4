/*
 * Ship status icon that hovers over the ship model. It shows, from the user's PvE map, either the
 * unloading state or the progress of the current work, sail, return or fight step. Each Update
 * decides visibility and feeds PveShipIcon, and the icon is hidden while a PvE animation plays.
 */
using System;
using UnityEngine;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Pve;
using static Unity.Utils.PoolManager;
using BelriNex.Model.Pve;

namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveIconShipProgressComponent : UiOverModel
  {
    private readonly PveShipIcon _shipIcons;

    public PveIconShipProgressComponent(GameObject shipModel, PooledObject icon, Action doUnloadHold) : base(shipModel, icon)
    {
      _shipIcons = icon.Model.GetComponent<PveShipIcon>();
      _shipIcons.Init(doUnloadHold);
      ScaleIconByDistance = PveIconOverModel.PveIconsScale;
      LocalOffsetBoundsScale = 2;
    }

    public void SetShip(GameObject shipModel)
    {
      // Recomputes the offset right away for the new model.
      OwnerTransform = shipModel.transform;            
      CalcLocalOffsetPosition();
    }

    public override void Update()
    {
      if (Share.PveAnimator.InAnimation)
      {
        Enabled = false;
      }
      else
      {
        var map = Share.User.Pve.Map;
        var path = map.Path;
        var work = path.Status == Model.Config.PveStatus.Work;
        var fight = path.Status == Model.Config.PveStatus.Fight;
        var hold = map.Ship.Hold;
        // Unloading applies only when the ship is at home, not sailing, and carries something.
        var unload = path.AtHome && !path.Sailing && hold != Model.Types.Resources.Empty;

        Enabled = unload || work || path.Status == Model.Config.PveStatus.Sail || path.Status == Model.Config.PveStatus.Return || fight;
        if (Enabled)
        {
          if (unload)
          {
            var unloaded = true;
            for (var i = 0; i < Model.Types.Resources.All.Length; i++)
            {
              var rid = Model.Types.Resources.All[i];
              // Reports not unloaded while any carried resource still has room in city storage
              // (filled below 1).
              if (hold[rid] > 0 && Share.City.ResourceCapacityFilled(rid) < 1f)
              {
                unloaded = false;
                break;
              }
            }
            _shipIcons.SetUnload(unloaded);
          }
          else
          {
            TimeSpan left = path.StepTimeLeft;
            if (left > TimeSpan.Zero)
            {
              var timeOveral = path.StepTimeStop - path.Start;
              // E.g. a step from Start to StepTimeStop of 100 s with 25 s left gives 1 - 25/100 =
              // 0.75.
              var progress = 1.0 - (double)left.Ticks / (double)timeOveral.Ticks;
              if (work)
              {
                _shipIcons.SetWork((float)progress, left);
              }
              else
              {
                _shipIcons.SetProgress((float)progress, left);
              }
            }
            else
            {
              // A step whose time has run out hides the icon.
              Enabled = false;
            }
          }
        }
      }

      base.Update();
    }

    protected override bool CalcLocalOffsetPosition()
    {
      bool newValue = base.CalcLocalOffsetPosition();
      // Keeps the icon at least 2 units above the ship's origin.
      if (newValue && GlobalOffsetPosition.y < 2f)
      {
        GlobalOffsetPosition.y = 2f;
      }
      return newValue;
    }
  }
}
