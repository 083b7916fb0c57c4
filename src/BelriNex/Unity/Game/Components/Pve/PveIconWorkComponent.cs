/*
 * Work-start icon for one map point that polls the PvE service to show whether work can start
 * there. Update rechecks every three seconds or whenever the path position changes. A click starts
 * work through the callback and forces a recheck on the next frame.
 */
using UnityEngine;
using Common.Geometry;
using BelriNex.Unity.Game.Ui.Pve;
using static Unity.Utils.PoolManager;
using BelriNex.Client.Net;
using BelriNex.Model.Pve;
using BelriNex.Model.User;


namespace BelriNex.Unity.Game.Components.Pve
{
  public class PveIconWorkComponent : PveIconOverModel
  {

    public delegate void PveStartWork(Vector workPoint);


    private readonly Vector _workPoint;
    private readonly PveStartWork _doStartWork;

    private float _nextCheckTime;
    private const float CheckPeriod = 3f;
    private readonly PveIconWork _pveSwitchIcon;
    private Vector _lastPosition;
    private bool _exclamation;

    public PveIconWorkComponent(GameObject model, Vector3 worldPosition, PooledObject icon, 
      Vector workPoint, PveStartWork doStartWork) : base(model, worldPosition, icon)
    {
      _workPoint = workPoint;
      _doStartWork = doStartWork;
      _pveSwitchIcon = icon.Model.GetComponent<PveIconWork>();
      _pveSwitchIcon.Init(OnClickButtonStart);
    }

    public PveService Service
    {
      get { return Share.Client.Pve; }
    }

    public PvePath Path
    {
      get { return Share.User.Pve.Map.Path; }
    }

    public void UpdateParam(bool exclamation)
    {
      if (_exclamation != exclamation)
      {
        _exclamation = exclamation;
        // Zero forces CheckStatus on the next Update so the new exclamation shows at once.
        _nextCheckTime = 0;
      }
    }

    public void OnClickButtonStart()
    {
      _doStartWork(_workPoint);
      _nextCheckTime = 0;
    }

    public override void Update()
    {
      // Either condition triggers a check; the position comparison catches a moved ship before the
      // three-second timer runs out.
      if (_nextCheckTime < Time.time || _lastPosition != Path.Position)
      {
        _nextCheckTime = Time.time + CheckPeriod; 
        _lastPosition = Path.Position;
        CheckStatus();
      }
      
      base.Update();
    }

    private void CheckStatus()
    {
      var reply = Service.Work(_workPoint, false);

      bool active;
      switch (reply) // игнорируем Service.CheckTooFar
      {
        case PveReply.Success:
        case PveReply.TooFar:
        case PveReply.Sailing:
          // Too far or sailing still counts as active.
          active = true;
          break;
        default:
          active = false;
          break;
      }
      _pveSwitchIcon.UpdateIcon(active, _exclamation);
    }
  }
}
