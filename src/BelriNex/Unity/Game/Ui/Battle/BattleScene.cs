/*
 * Drives the battle screen. It starts searches, attacks, replays and scripted robot raids through
 * the shared battle service, reacts to the service's events by pushing or popping its layers, and
 * builds view containers for battle objects. VictimFound and ReplayReceived lead to InitBattle,
 * and replays also go on to StartFight. BattleStopped shows either the completion layer or the
 * raid outcome. InitBattle must run before StartFight, because it attaches this scene as the
 * battle listener, builds containers, places the camera and requests effect prerendering. Update
 * advances the 50 ms tick clock, feeds ticks to the service while fighting, and runs the robot
 * camera sequence and the search-time measurement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Components.Battle;
using BelriNex.Unity.Game.UserScenes;
using BelriNex.Model;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Screen = UnityEngine.Screen;
using Touch = Unity.GameEngine.Touch;

namespace BelriNex.Unity.Game.Ui.Battle
{
  public class BattleScene : SceneWithBundles, IUserScene, IBattleListener
  {
    private LayeredScene<SearchingVictimLayer> _searchingVictimLayer;
    private LayeredScene<BattleCompleteLayer> _battleCompleteLayer;
    private LayeredScene<LoadingReplayLayer> _loadingReplayLayer;
    private LayeredScene<ReplayBattleCompleteLayer> _replayBattleCompleteLayer;
    private BattleLayer _battleLayer;
    private ReplayLayer _replayLayer;
    private readonly BuildingsGridContainer _buildingsGrid;
    private readonly BattleModelObjectFactory _battleModelObjectFactory;
    private readonly BattleContainers _containers;
    private GameObject _robotsTransporterShip;
    /// <summary>
    /// Time the current search began; DateTime.MinValue (the default) means no search is being
    /// timed, and Update resets it to that after recording one wait.
    /// </summary>
    private DateTime _searchStart;
    /// <summary>
    /// Sum of measured search waits since Prepare, divided by _measuredSearches in StartFight to
    /// report an average.
    /// </summary>
    private TimeSpan _totalWaitForSearch;
    private int _measuredSearches;
    private TimeSpan _maxWaitedForSearch;
    private bool _stopSpawn;
    /// <summary>
    /// Number of extra searches via the next-victim button; reset in OnEnterSceneStack, reported on
    /// exit, and a nonzero value suppresses the start sound in InitBattle.
    /// </summary>
    private int _searches;
    /// <summary>
    /// Taps that passed the fire checks in CreateInputState, reported to statistics for tutorial
    /// battles and reset by Clear.
    /// </summary>
    private int _taps;
    /// <summary>
    /// Position of the last target set by SetLastTarget; a zero vector means none, and the robot
    /// camera then falls back to cell (24, 24).
    /// </summary>
    private FVector _lastTargetPos;
    private bool _fakeOnceReceived;
    /// <summary>
    /// Realtime of the last gold or steam effect per key (building id combined with resource, as in
    /// OnGiveResource), used to throttle effects to one per 0.3 s.
    /// </summary>
    private readonly Dictionary<int, float> _lastGiveResourceEffectTimes = new Dictionary<int, float>();
    /// <summary>
    /// Start-of-battle resource amount per building and resource, keyed the same way as
    /// _lastGiveResourceEffectTimes; filled in InitBattle and cleared by Clear.
    /// </summary>
    private Dictionary<int, int> _buildingsResourcesOnStart = new Dictionary<int, int>();
    /// <summary>
    /// Average starting amount per resource over resource buildings that hold any, used to scale
    /// the collect effect size.
    /// </summary>
    private Dictionary<ResourceId, float> _buildingsResourcesAverages = new Dictionary<ResourceId, float>();
    /// <summary>
    /// Static, so the darkness state is shared by all instances and survives between battles until
    /// SetDarkness changes it.
    /// </summary>
    private static bool _darkLight;
    /// <summary>
    /// Reference time for input and replay delays; OnActivated sets it to 1000 so taps are ignored
    /// until prerendering stamps the real time.
    /// </summary>
    private float _startTime;
    /// <summary>
    /// Index into Battle.Weapons of the unit the player selected; CreateInputState checks it is in
    /// range before firing.
    /// </summary>
    private int _activeUnit;
    /// <summary>
    /// Robot raid camera state: 0 idle, 1 moved to the raid start, 2 moved toward the turret, 3
    /// moved away; advanced by InitRobotsCamera and RobotsCameraActions.
    /// </summary>
    private int _robotsCameraPhase;
    /// <summary>
    /// Frames left before the second InitRobotsCamera call; set to 8 on the first call.
    /// </summary>
    private int _robotsCameraDelayBeforeInit;
    private FVector _robotsStartPos;
    private FVector _buildingsMassCenter;
    private bool _buildingsMassCenterCalculated;

    /// <summary>
    /// Upper bound of the collect-effect particle count; MinResourceParticles is the lower bound,
    /// see OnGiveResource.
    /// </summary>
    private const int MaxResourceParticles = 15;
    private const int MinResourceParticles = 1;

    public bool First { get; private set; }
    public int BattleTutorialLevel { get; private set; }
    protected Client.Net.BattleService Service { get { return Share.BattleService; } }
    public Model.Battle.Battle Battle { get { return Service.Battle; } }
    /// <summary>
    /// The live battle uses the battle layer; any other mode uses the replay layer.
    /// </summary>
    public BattleLayerBase MainLayer { get { return Battle.Mode == BattleMode.Battle ? (BattleLayerBase)_battleLayer : _replayLayer; } }
    public BattleCompleteLayerBase CompleteLayer { get { return Battle.Mode == BattleMode.Battle ? (BattleCompleteLayerBase)_battleCompleteLayer.Layer : _replayBattleCompleteLayer.Layer; } }

    /// <summary>
    /// Subscribes to service events for the life of the scene and builds the grid, containers and
    /// object factory that every battle reuses.
    /// </summary>
    public BattleScene() : base("Battle", BackingSceneMode.Generate)
    {
      Service.VictimFound += VictimFound;
      Service.AttackFailed += AttackFailed;
      Service.ReplayReceived += BattleController_ReplayReceived;
      Service.BattleStopped += OnBattleStopped;

      var back = Share.UiLayerManager.CreateEmptyLayer("BattleIcons", LayerUiMode.Background);
      RegisterLayer(back, true);

      NavigationMap = new CityNavigationMap();
      PeopleAnimation = new PeopleAnimation(CreateSubGameObject("People").transform, this);
      _containers = new BattleContainers();
      // The grid is a battle-specific grid of the configured city size, and its cells resolve to
      // the same component containers the scene keeps.
      _buildingsGrid = new BuildingsGridContainer(new GridForBattle(Share.ConfigCity.Building.CitySize), _containers.AllComponentForCityObject);
      _battleModelObjectFactory = new BattleModelObjectFactory(this, back, _buildingsGrid.NeighborsController);
    }
    
    public Boolean BorderGridVisible
    {
      get { return _buildingsGrid.Border != null && _buildingsGrid.Border.Visible; }
      set { if (_buildingsGrid.Border != null) { _buildingsGrid.Border.Visible = value; } }
    }

    public CampaignLevel PveLevel { get; private set; }
    public CityNavigationMap NavigationMap { get; private set; }
    public PeopleAnimation PeopleAnimation { get; private set; }

    /// <summary>
    /// Creates the layers only on the first call, so listeners are attached once; each call resets
    /// the search wait statistics.
    /// </summary>
    public void Prepare()
    {
      if (_replayLayer == null)
      {
        _replayLayer = InstantiateLayer<ReplayLayer>(Share.UiLayerManager, LayerUiMode.Base);
        _replayLayer.EndBattle += OnEndBattle;

        _battleLayer = InstantiateLayer<BattleLayer>(Share.UiLayerManager, LayerUiMode.Base);
        _battleLayer.NextVictimClicked += OnNextVictim;
        _battleLayer.EndBattle += OnEndBattle;
        _battleLayer.UnitActivated += ActivateUnit;

        _searchingVictimLayer = new LayeredScene<SearchingVictimLayer>(Share.UiLayerManager, "SearchingVictim", BackingSceneMode.Transparent);
        _searchingVictimLayer.Layer.CancelButton.onClick.AddListener(OnCancel);

        _battleCompleteLayer = new LayeredScene<BattleCompleteLayer>(Share.UiLayerManager, "BattleComplete", BackingSceneMode.Transparent);
        _loadingReplayLayer = new LayeredScene<LoadingReplayLayer>(Share.UiLayerManager, "LoadingReplay", BackingSceneMode.Transparent);
        _loadingReplayLayer.Layer.CancelButton.onClick.AddListener(OnCancel);

        _replayBattleCompleteLayer = new LayeredScene<ReplayBattleCompleteLayer>(Share.UiLayerManager, "ReplayBattleComplete", BackingSceneMode.Transparent);
        _buildingsGrid.CreateBorder(Root.transform, Share.PrefabLinks.GridEnemyEmpty, Share.PrefabLinks.GridEnemyBorder);
      }

      _measuredSearches = 0;
      _maxWaitedForSearch = TimeSpan.Zero;
      _totalWaitForSearch = TimeSpan.Zero;
    }

    public void FakeReplay()
    {
      // Clears the previous battle before asking the client for a scripted replay; the returned
      // start position is where the robot camera will fly.
      Share.Statistic.SendEvent("1st_robots_appear", true);
      Clear();
      _robotsStartPos = Share.Client.Battle.FakeReplay();
    }

    /// <summary>
    /// Builds and runs a local scripted battle against the player's city; the bot wrapper's Run
    /// gives the robots' start point for the camera.
    /// </summary>
    public void RobotsAttack(FakeSetting fightSetting, Int32 level = 2, Weapon[] army = null)
    {
      Clear();
      
      // Without an explicit army, five unit weapons are used.
      var weapons = army ?? new[] { new Weapon(WeaponType.Unit, 10, 3, 5), new Weapon(WeaponType.Unit, 12, 2, 3), new Weapon(WeaponType.Unit, 13, 2, 3), new Weapon(WeaponType.Unit, 14, 2, 7), new Weapon(WeaponType.Unit, 15, 3, 3) };
      Model.Battle.Battle battle = Share.Client.Battle.CreateFakeBattle(level, weapons, BattleMode.Battle, fightSetting);
      battle.Init();

      var wrapper = new ClientBotWrapper(battle);
      _robotsStartPos = wrapper.Run();
      Share.Client.Battle.PlayFakeBattle(battle);
    }

    /// <summary>
    /// For level 200 a per-user counter kept in PlayerPrefs is bumped each call: the first call
    /// returns StrongBot and later calls WeakBot; every other level gets None.
    /// </summary>
    private static FakeSetting GetFightSetting(int level)
    {
      if (level == 200)
      {
        var key = string.Format("RobotsAttack {0} for {1}", level, Share.User.Id);
        var value = PlayerPrefs.GetInt(key, 0);
        PlayerPrefs.SetInt(key, value + 1);
        return value == 0 ? FakeSetting.StrongBot : FakeSetting.WeakBot;
      }

      return FakeSetting.None;
    }

    public FVector GetTutorialTurretPosition() { return Share.Client.Battle.GetTutorialTurretPosition(); }

    public FVector GetTutorialRobotsPosition() { return Share.Client.Battle.GetTutorialRobotsPosition(); }

    /// <summary>
    /// Shows the loading layer while the service fetches the replay;
    /// BattleController_ReplayReceived pops it when the replay arrives.
    /// </summary>
    public void Replay(ObjectId battleId)
    {
      Clear();
      Service.Replay(battleId);
      ShareUtils.Push(_loadingReplayLayer);
    }

    public void FindEnemy(Boolean insteadOfCurrent = false) { DoFindEnemy(insteadOfCurrent); }

    /// <summary>
    /// On a failed attack the level-1 freeze is released here, because VictimFound and AttackFailed
    /// are then not expected to clear it.
    /// </summary>
    public void StartClanWar(ObjectId victimId)
    {
      Clear();
      AttackResult result = Service.Attack(true, victimId, true);
      if (result != AttackResult.Success)
      {
        Share.UiEngine.Freezer.Unfreeze(1);
        MessageBoxLayer.ShowCantAttack(result);
      }
    }

    /// <summary>
    /// Same as StartClanWar but passes the message id and false for the third argument.
    /// </summary>
    public void Revenge(ObjectId victimId, Int64 messageId)
    {
      Clear();
      AttackResult result = Service.Attack(true, victimId, false, messageId);
      if (result != AttackResult.Success)
      {
        Share.UiEngine.Freezer.Unfreeze(1);
        MessageBoxLayer.ShowCantAttack(result);
      }
    }

    /// <summary>
    /// Pushes this scene together with the searching layer, then starts timing so Update can record
    /// how long loading took.
    /// </summary>
    public void PrepareForPve(CampaignLevel level = null, Boolean insteadOfCurrentScene = false)
    {
      Share.Scenes.Push2(this, _searchingVictimLayer, insteadOfCurrentScene);
      PveLevel = level;
      Clear();
      _searchStart = DateTime.UtcNow;
    }

    /// <summary>
    /// Pops layers above this scene, then reinitialises and restarts the same battle from the
    /// service.
    /// </summary>
    public void RestartReplay()
    {
      Clear();
      Share.Scenes.PopTill(this);
      InitBattle();
      StartFight();
    }

    /// <summary>
    /// Ignored once fighting has begun, so the player can only skip a victim before placing a unit.
    /// </summary>
    private void OnNextVictim()
    {
      if (!Service.Fighting)
      {
        _searches++;
        DoFindEnemy();
      }
    }

    private void AttackFailed(AttackResult reason)
    {
      DebugLog.Log.Info("Attack failed {0}", reason);

      // A frozen UI while this scene is off the stack means the attack was started from elsewhere,
      // so only a warning is shown there.
      if (Share.UiEngine.Freezer.Freezed(1) && !OnStack)
      {
        MessageBoxLayer.Warning(Lang.Instance.GetOrDefaultKey("AttackFailed", reason.ToString(), "Failed"), true);
        Share.UiEngine.Freezer.Unfreeze(1);
        return;
      }

      if (!OnStack)
      {
        Debug.LogError("somehow attack failed while !OnStack");
        return;
      }

      // Otherwise the scene is showing the search; that layer is popped before closing so it does
      // not stay on top.
      if (_searchingVictimLayer.OnStack)
      {
        Share.Scenes.Pop(_searchingVictimLayer);
      }

      Close();
      MessageBoxLayer.Warning(Lang.Instance.GetOrDefaultKey("AttackFailed", reason.ToString(), "Failed"), true);
    }

    private void VictimFound(Model.Battle.Battle battle, Boolean revenge)
    {
      // Same split as AttackFailed: when started from elsewhere the scene is pushed now, and
      // otherwise the searching layer is removed.
      if (Share.UiEngine.Freezer.Freezed(1) && !OnStack)
      {
        Share.UiEngine.Freezer.Unfreeze(1);
        ShareUtils.Push(this);
      }
      else
      {
        if (!OnStack)
        {
          Debug.LogError("somehow victim found while !OnStack");
          return;
        }

        if (_searchingVictimLayer.OnStack)
        {
          Share.Scenes.Pop(_searchingVictimLayer);
        }
      }

      if (battle == null)
      {
        Close();
        return;
      }

      // Victim selection (next-victim button) is enabled only for ordinary PvP, not for revenge,
      // PvE or war battles.
      _battleLayer.SelectVictimMode(!revenge && !battle.Pve && !battle.War);
      InitBattle();
    }

    /// <summary>
    /// The first Attack call with false checks whether a search can start; only on Success is the
    /// UI shown and the call repeated with true.
    /// </summary>
    private void DoFindEnemy(Boolean insteadOfCurrent = false)
    {
      AttackResult result = Service.Attack(false);
      if (result == AttackResult.Success)
      {
        _searchStart = DateTime.UtcNow;
        Clear();
        // When already on the stack only the searching layer is pushed over it; otherwise both are
        // pushed, optionally replacing the current scene.
        if (OnStack)
        {
          ShareUtils.Push(_searchingVictimLayer);
        }
        else
        {
          Share.Scenes.Push2(this, _searchingVictimLayer, insteadOfCurrent);
        }
        Service.Attack(true);
      }
      else
      {
        MessageBoxLayer.ShowCantAttack(result);
      }
    }

    private void OnEndBattle()
    {
      // A finished, missing or replayed battle is closed directly; a running live battle is
      // instead stopped through the service.
      if (Battle == null || Battle.Stopped || (Battle.Mode == BattleMode.Replay))
      {
        int fake = 0;
        BattleDamage damage = new BattleDamage();
        // Fake level and damage are captured now because the close action may run later, after the
        // service has finished closing.
        if (Battle != null && Battle.FakeLevel > 1)
        {
          fake = Battle.FakeLevel;
          damage = Battle.MakeDamage();
        }

        if (Battle != null && MainLayer != null && MainLayer.TimeLeft != null)
        {
          // Clears the countdown's zero callback so it cannot fire while the battle is being
          // closed.
          MainLayer.TimeLeft.ActionOnZero(null);
        }
        TryCloseBattle(() =>
        {
          Close();
          if (fake > 0)
          {
            FakeBattleStopped(fake, 3, damage);
          }
        });
      }
      else
      {
        Service.Stop();
      }
    }

    /// <summary>
    /// Two-step start: the first call restores the home camera and arms an 8-frame delay, and
    /// RobotsCameraActions calls again so the second call moves the camera to the robots.
    /// </summary>
    private void InitRobotsCamera()
    {
      if (_robotsCameraPhase == 0)
      {
        _robotsCameraPhase = 1;
        Share.Graphics.Camera3D.SetCameraState(Share.PrimaryScenes.HomeScene.HomeCameraState);
        _robotsCameraDelayBeforeInit = 8;
      }
      else if (_robotsCameraPhase == 1)
      {
        if (QuestsUtils.InTutorial())
        {
          Share.PrimaryScenes.ShowDialog(QuestEventType.Taken, QuestsUtils.TutorialQuest());
          Vector3 turretPos = View.Model2View(GetTutorialTurretPosition());
          Vector3 robotsPos = View.Model2View(GetTutorialRobotsPosition());
          AddRobotsTransporterShip(turretPos, robotsPos);
          Share.Graphics.Camera3D.MoveToTutorialRobots(turretPos, robotsPos, 0.5f);
        }
        else
        {
          Share.Graphics.Camera3D.MoveToEx(_robotsStartPos, 0.5f, 2);
        }
      }
    }

    /// <summary>
    /// Places the tutorial transport ship 4 units behind the robots on the line away from the
    /// turret, turned 45° about the up axis. Example: turret (10,0,0) and robots (0,0,0) give
    /// direction (1,0,0) and a ship at (-4,0,0).
    /// </summary>
    private void AddRobotsTransporterShip(Vector3 turretPos, Vector3 robotsPos)
    {
      // Unity's overloaded equality makes a destroyed object compare equal to null, so after Clear
      // destroys the ship a new one is instantiated here.
      if (_robotsTransporterShip == null)
      {
        _robotsTransporterShip = Object.Instantiate(Share.PrefabLinks.UnitLinks.TutorialEnemyTransporterShip);
      }

      Vector3 robots2Turret = turretPos - robotsPos;
      robots2Turret.Normalize();
      var transform = _robotsTransporterShip.transform;
      transform.position = robotsPos - robots2Turret*4f;
      transform.localRotation = Quaternion.LookRotation(Quaternion.AngleAxis(45f, Vector3.up)*robots2Turret);
      transform.parent = Root.transform;
    }

    private void BattleController_ReplayReceived(Model.Battle.Battle battle)
    {
      // A fake replay is handled only once per Clear; repeats are dropped. The first one copies
      // the home scene's obstacles, pushes this scene and starts the robot camera.
      if (battle != null && battle.Fake)
      {
        if (_fakeOnceReceived)
        {
          return;
        }
        _fakeOnceReceived = true;
        
        GetObstaclesFromHomeScene();

        if (!OnStack)
        {
          ShareUtils.Push(this);
        }
        InitRobotsCamera();
      }

      if (!OnStack)
      {
        Debug.LogError("Somehow here when not on stack");
        return;
      }

      // Removes the loading layer pushed by Replay before the battle view starts.
      if (_loadingReplayLayer != null && _loadingReplayLayer.OnStack)
      {
        Share.Scenes.Pop(_loadingReplayLayer);
      }
      
      if (battle == null)
      {
        Close();
        return;
      }

      InitBattle();
      StartFight();
    }

    /// <summary>
    /// Fake level, stars and damage are read before Clear so the raid result can still be shown
    /// after the view is reset.
    /// </summary>
    protected void OnBattleStopped()
    {
      int fakeLevel = Battle.FakeLevel;
      int stars = Battle.Summary.Stars;
      BattleDamage damage = Battle.MakeDamage();

      Clear();
      // A robot raid on the player's own city returns straight to the previous scene and shows the
      // raid outcome there; other battles show the completion layer.
      if (QuestsUtils.IsRobotsAttackUs())
      {
        if (QuestsUtils.InTutorial())
        {
          Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest());
        }
        Share.Scenes.Pop(this);
        if (fakeLevel > 1)
        {
          FakeBattleStopped(fakeLevel, stars, damage);
        }
      }
      else
      {
        if (QuestsUtils.InTutorial())
        {
          StatisticUtils.BattleEndTutorial(Battle, _taps, BattleTutorialLevel);
        }
        if (Battle.Mode == BattleMode.Battle)
        {
          StatisticUtils.BattleEnd(Battle);
        }
        if (MainLayer != null)
        {
          MainLayer.BattleStopped();
        }
        BattleCompleteLayerBase complete = CompleteLayer;
        complete.Setup(Battle);
        ShareUtils.Push(complete.Scene);
        MessageBoxLayer.CloseIfActive();
        if (QuestsUtils.InTutorial())
        {
          Share.Statistic.SendEvent("wnd_victory_open"+BattleTutorialLevel, true);
        }
      }
    }

    /// <summary>
    /// Zero stars lead to the success dialog and then the reward; otherwise the fail dialog is
    /// shown if configured. Either way the home scene marks destroyed buildings.
    /// </summary>
    private void FakeBattleStopped(int fakeLevel, int stars, BattleDamage damage)
    {
      int lvl = fakeLevel;
      RoboWave roboWave = Share.ConfigCity.Raid.RoboWave(lvl);
      if (stars == 0)
      {
        if (roboWave != null && roboWave.SuccessDialog.Items != null)
        {
          // The reward layer opens from the dialog's callback, so it appears after the dialog;
          // without dialog items it opens at once.
          Share.PrimaryScenes.QuestDialog.Show(roboWave.SuccessDialog, () => RewardForRobots(lvl), 4f, false);
        }
        else
        {
          RewardForRobots(lvl);
        }
      }
      else
      {
        if (roboWave != null && roboWave.FailDialog.Items != null)
        {
          Share.PrimaryScenes.QuestDialog.Show(roboWave.FailDialog, null, 4f, false);
        }
      }
      StatisticUtils.ZorgsAttack(fakeLevel, stars);
      Share.PrimaryScenes.HomeScene.ShowDestroyedBuildings(damage);
      Share.PrimaryScenes.HomeScene.Layer.NeedUpdateVisibility();
    }

    void RewardForRobots(int lvl)
    {
      // The reward is granted to the city only from the layer's callback, after the player
      // confirms it.
      GetResourcesLayer.Show(LangUtils.Lang("HomeScene.RoboWaveReward"), Share.ConfigCity.Raid.RoboWave(lvl).Reward, () =>
        {
          Share.Client.City.GiveRobotsReward(lvl, true);
          Share.PrimaryScenes.HomeScene.Layer.NeedUpdateVisibility();
        });
    }

    public void OnStar()
    {
      if (Battle.FakeLevel > 2)
      {
        _replayLayer.ZorgsDomination();
      }
    }

    /// <summary>
    /// Back is ignored during a running live battle and during a fake replay; other cases close the
    /// scene.
    /// </summary>
    protected override void BackButtonPressed()
    {
      if (Battle == null || Battle.Stopped || (Battle.Mode == BattleMode.Replay && !Battle.Fake))
      {
        Close();
      }
    }

    /// <summary>
    /// Returns false only while the tutorial robot raid shows an active quest dialog, holding the
    /// camera until the dialog is dismissed.
    /// </summary>
    public Boolean CanMoveFakeReplayCamera()
    {
      if (!QuestsUtils.IsTutorialRobotsAttackUs())
      {
        return true;
      }

      if (Share.PrimaryScenes.QuestDialog.Active)
      {
        return false;
      }

      return true;
    }

    public override void Update()
    {
      base.Update();
      Share.Graphics.Fps.Frame();
      // Nothing below runs until asset bundles are ready, and later not while the iPhone prerender
      // coroutine is still running.
      if (!CheckBundlesReady())
      {
        return;
      }

      // Prerendering is requested by InitBattle and done here once; _startTime then marks when
      // input and replay playback may begin.
      if (_needPrerenderEffects)
      {
        _needPrerenderEffects = false;
        PrerenderBattlePool();
        _startTime = Time.realtimeSinceStartup;
      }

      if (_waitPreRenderEffects)
      {
        return;
      }

      if (Service.Battle != null)
      {
        if (QuestsUtils.IsTutorialRobotsAttackUs() && Share.PrimaryScenes.QuestDialog.Active)
        {
          // With the quest dialog open, the tutorial raid plays its first 30 ticks and then holds
          // until the dialog closes.
          Share.Tick.Pause = Service.Battle.CurrentTick > 30;
        }
        else
        {
          if (Service.Battle.Mode == BattleMode.Replay)
          {
            if (Service.Fighting)
            {
              // A replay stays paused for 2 s after _startTime; fake replays unpause at once.
              if ((Share.Tick.Pause && _startTime + 2f < Time.realtimeSinceStartup) || Battle.Fake)
              {
                Share.Tick.Pause = false;
                PeopleAnimation.StartFlighting();
              }
            }
          }
          else
          {
            Share.Tick.Pause = false;
          }
        }
      }
      else
      {
        Share.Tick.Pause = false;
      }

      Boolean repeat = false;
      Int32 maxTicks = 0;
      // Drains all pending clock ticks, but the service simulates at most two per frame at normal
      // speed. Example: 5 pending ticks at speed 1 run Service.Tick twice and discard three.
      while (Share.Tick.UpdateCurentTick())
      {
        if (Service.Fighting)
        {
          if ((maxTicks++ < 2) || Share.Tick.SpeedUp > 1)
          {
            Service.Tick();
          }
        }
        repeat = true;
      }

      // Containers tick once per frame that had any clock tick, not once per tick.
      if (repeat)
      {
        _containers.Tick();
      }

      if (!OnStack)
      {
        return;
      }

      if (Service.Fighting)
      {
        if (_useWeaponAfterStartFight)
        {
          // Counts down from the 2 set in UseWeapon: frames see 2 and then 1 and skip, and the
          // third frame fires, which gives StartFight time to take effect.
          if (_useWeaponAfterStartFightFrameCount-- <= 0)
          {
            _useWeaponAfterStartFight = false;
            UseWeapon(_useWeaponAfterStartFightIndex, _useWeaponAfterStartFightPoint);
          }
          else if (_needUnloadUnusedBundles)
          {
            UnloadUnusedBundles();
          }
        }

        if (MainLayer != null)
        {
          MainLayer.TimeLeft.UpdateTime(TimeTillEnd());
        }
      }

      _containers.Update();
      _buildingsGrid.Update();
      PeopleAnimation.Update();
      RobotsCameraActions();

      // Records the wait from search start to the first frame reaching this point, once per
      // search, for the averages sent in StartFight.
      if (_searchStart != DateTime.MinValue)
      {
        var waited = DateTime.UtcNow - _searchStart;
        _totalWaitForSearch += waited;
        _measuredSearches++;

        if (waited > _maxWaitedForSearch)
        {
          _maxWaitedForSearch = waited;
        }
        _searchStart = DateTime.MinValue;
      }
    }

    /// <summary>
    /// Drives the robot camera after InitRobotsCamera: counts down its delay, then moves to the
    /// turret (phase 2) once the turret exists, and away from it (phase 3) once that move has
    /// finished.
    /// </summary>
    private void RobotsCameraActions()
    {
      if (_robotsCameraDelayBeforeInit > 0)
      {
        _robotsCameraDelayBeforeInit--;
        if (_robotsCameraDelayBeforeInit == 0)
        {
          InitRobotsCamera(); // дать возможность уже получить трансф
        }
      }
      else
      {
        if (_robotsCameraPhase != 0)
        {
          if (Battle != null)
          {
            if (_robotsCameraPhase == 1 && CanMoveFakeReplayCamera())
            {
              FVector? enemyBuilding = _containers.FindDefenderBuildingPos(SpecialBuilding.TurretCannon);
              if (enemyBuilding != null)
              {
                _robotsCameraPhase = 2;

                if (QuestsUtils.InTutorial())
                {
                  Share.Graphics.Camera3D.MoveToTutorialRobots(View.Model2View((FVector)enemyBuilding), View.Model2View(_robotsStartPos), 1f);
                }
                else
                {
                  Share.Graphics.Camera3D.MoveToEx(_robotsStartPos, 0.5f, 2);  
                }
              }
            }
            else if (_robotsCameraPhase == 2 && !Share.Graphics.Camera3D.Moving)
            {
              FVector? enemyBuilding = _containers.FindDefenderBuildingPos(SpecialBuilding.TurretCannon);
              if (enemyBuilding != null)
              {
                _robotsCameraPhase = 3;

                if (QuestsUtils.InTutorial())
                {
                  Share.Graphics.Camera3D.MoveFromTutorialRobots(View.Model2View((FVector)enemyBuilding), View.Model2View(_robotsStartPos), 0.7f);
                }
                else
                {
                  // Outside the tutorial the camera goes to the last target, or to cell (24, 24)
                  // when none was set.
                  Share.Graphics.Camera3D.MoveToEx(_lastTargetPos != new FVector() ? _lastTargetPos : new FVector(24, 24), 0.5f, 0.5f);
                }
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Each tick lasts 50 ms, matching RestartTicks(50) in StartFight. Example: 1200 ticks left
    /// gives 60 s.
    /// </summary>
    private TimeSpan TimeTillEnd()
    {
      return TimeSpan.FromMilliseconds(Battle.TicksLeft * 50);
    }

    protected override void Init()
    {
      HotkeysUtils.AddArrowsCameraMove(this);
    }

    /// <summary>
    /// Cancel works only before fighting; it releases the level-3 freeze that TryCloseBattle may
    /// have set.
    /// </summary>
    protected void OnCancel()
    {
      if (!Service.Fighting)
      {
        Share.Scenes.PopTill(this, true);
        WaitDownloadBundles = false;
        if (Share.UiEngine.Freezer.Freezed(3))
        {
          Share.UiEngine.Freezer.Unfreeze(3);
        }
      }
    }

    /// <summary>
    /// The mass center cache is invalidated so BuildingsMassCenter recomputes it for the new
    /// battle.
    /// </summary>
    protected override void OnActivated()
    {
      base.OnActivated();

      Share.Graphics.ResetCamera();
      _buildingsMassCenterCalculated = false;
      Share.SoundManager.PlayEnvironmentSounds(Battle == null || !Battle.Pve ? Share.PrefabLinks.AudioLinks.BattleScenePreset : Share.PrefabLinks.AudioLinks.PveBattleScenePreset, false);
      Share.SoundManager.OnChangeSoundSet(SoundSet.BattleScene, true);
      Share.SoundManager.PauseAllSounds(Name, false);
      // A far future time blocks taps in CreateInputState until prerendering in Update sets the
      // real start time.
      _startTime = 1000f;
    }

    /// <summary>
    /// Plays the start sound 0.7 s later and only if the battle still exists and the scene is still
    /// active.
    /// </summary>
    protected IEnumerator StartSoundCoroutine()
    {
      yield return new WaitForSeconds(0.7f);
      if (Battle != null && Active)
      {
        AudioSoundExt.PlayEffect(!Battle.Pve ? AudioSounds.PvpStart : AudioSounds.PveStart , true);
      }
    }

    protected override void OnDeactivated()
    {
      Share.Graphics.Fps.Pause();
      Share.SoundManager.PauseAllSounds(Name, true);
      base.OnDeactivated();
    }

    protected override void OnEnterSceneStack()
    {
      base.OnEnterSceneStack();
      _searches = 0;
    }

    /// <summary>
    /// Order matters: darkness and camera state are saved while the battle view still exists; then
    /// the view is cleared, pools are emptied and the service battle is closed last.
    /// </summary>
    protected override void OnExitSceneStack()
    {
      if (_darkLight)
      {
        SetDarkness(false);
      }
      base.OnExitSceneStack();

      string poolStatistic = Share.Pools.BattlePool.LoggerStatistics();
      if (poolStatistic != null)
      {
        Debug.Log("Battle pool statistics (one any effect using in prerender): " + poolStatistic);
      }

      if (_robotsCameraPhase != 0) // завершение боя в начале np камера не повернута
      {
        Share.PrimaryScenes.HomeScene.HomeCameraState = Share.Graphics.Camera3D.GetCameraState();
      }
      if (Battle != null && !Battle.Pve)
      {
        StatisticUtils.PvpBattleClosed(_searches, Battle.Summary);
      } 
      
      Share.SoundManager.StopAllSounds();
      MaterialWarmUp.Clear();
      Clear();
      _battleModelObjectFactory.Exit();
      Share.Pools.BattlePool.Clear(true);
      _waitPreRenderEffects = false;
      TryCloseBattle();
    }

    /// <summary>
    /// Switches the background lighting only on a real change, fading over 3 s; the 0/1 arguments
    /// are swapped between dark and light.
    /// </summary>
    private static void SetDarkness(Boolean dark)
    {
      if (dark != _darkLight)
      {
        _darkLight = dark;
        Share.Graphics.SwitchBackgroundLightTo(BackgroundEnvironment.BackgroundType.PveBattle, _darkLight ? 0 : 1, _darkLight ? 1 : 0, 3f);
      }
    }

    private void TryCloseBattle(Action closeAction = null) // if closeAction == null then ignored
    {
      // When the service closes asynchronously (returns true), input is frozen at level 3 until
      // its callback unfreezes it and runs closeAction; otherwise closeAction runs immediately.
      if (Service.Close(() =>
        {
          Share.UiEngine.Freezer.Unfreeze(3);
          if (closeAction != null) closeAction();
        }))
      {
        Share.UiEngine.Freezer.Freeze(3);
      }
      else
      {
        if (closeAction != null) closeAction();
      }
    }

    public T GetComponent<T>(Int32 id) where T : class { return _containers.GetComponent<T>(id); }

    public Boolean AddComponent(Int32 id, IComponent component) { return _containers.AddComponent(id, component); }

    /// <summary>
    /// Each battle object gets at most one container; a repeat id is logged and ignored, and a null
    /// container from the factory is not stored.
    /// </summary>
    private void MakeContainerForObject(BattleObject obj)
    {
      if (_containers.Contains(obj.Id))
      {
        Debug.LogError("BattleScene already have BattleObject id=" + obj.Id + " " + obj);
        return;
      }

      var container = _battleModelObjectFactory.CreateContainer(obj);
      if (container != null)
      {
        _containers.ContainerAdd(obj.Id, container);
      }
    }

    public void OnExplosion(ShooterDescription desc, FVector position)
    {
      BulletType bulletType = desc.BulletType;
      _battleModelObjectFactory.AddExplosion(bulletType, position, desc.ModelSplashRange);
    }

    /// <summary>
    /// Called by the battle model as listener; unit counts on the layer are refreshed after each
    /// added object.
    /// </summary>
    public void OnBattleObjectAdded(BattleObject obj) { MakeContainerForObject(obj); if (MainLayer != null) { MainLayer.UpdateUnitCounts(); } }

    /// <summary>
    /// Shows a collect effect for gold or steam only, at most once per 0.3 s for each building and
    /// resource. On the first call lastTime defaults to 0, so it passes.
    /// </summary>
    public void OnGiveResource(BattleObject from, ResourceId res)
    {
      if (Share.Pools != null && Share.Pools.BattlePool != null)
      {
        if (res == ResourceId.Gold || res == ResourceId.Steam)
        {
          var effect = (res == ResourceId.Gold) ? BattlePoolManager.Effect.GoldCollecting : BattlePoolManager.Effect.SteamCollecting;
          float now = Time.realtimeSinceStartup;
          float lastTime;
          // Shift binds tighter than |, so the resource goes into the top byte above the id.
          // Example: id 5 with a resource value of 2 gives 5 | 33554432 = 33554437.
          int hash = from.Id | (int)res << 24;  
          _lastGiveResourceEffectTimes.TryGetValue(hash, out lastTime);
          if (now - lastTime > 0.3f)
          {
            GameObject go = Share.Pools.BattlePool.GetEffect(effect, 8);
            float average;
            _buildingsResourcesAverages.TryGetValue(res, out average); 
            int giveFromBuilding;
            _buildingsResourcesOnStart.TryGetValue(hash, out giveFromBuilding);
            // Particle count is the clamped ratio of the building's start amount to 1.5 times the
            // average, scaled to 1..15. Example: a clamped ratio of 0.5 gives (int)(0.5*14 + 1) =
            // 8.
            go.GetComponent<ParticleSystemController>().MaxParticles = (int)(MathUtils.Clamp(giveFromBuilding / (1.5f * average)) * (MaxResourceParticles - 1) + MinResourceParticles);
            go.transform.position = View.Model2View(from.Position);
            _lastGiveResourceEffectTimes[hash] = now;
          }
        }
      }
    }

    public void OnBattleObjectRemoved(BattleObject obj)
    {
      if (!_containers.OnBattleObjectRemoved(obj))
      {
        Debug.LogError("[Tick=" + Battle.CurrentTick + "] Unknown object removed=" + obj);
      }
    }

    /// <summary>
    /// Resets per-battle view and input state but leaves the service's battle untouched; layers are
    /// deactivated only after Prepare has created them.
    /// </summary>
    protected void Clear()
    {
      _containers.Clear();
      _robotsCameraPhase = 0;
      _lastTargetPos = new FVector();
      _taps = 0;
      _useWeaponAfterStartFight = false;
      _fakeOnceReceived = false;
      if (_battleLayer != null)
      {
        _battleLayer.Active = false;
        _replayLayer.Active = false;
      }
      if (_buildingsGrid.Border != null)
      {
        _buildingsGrid.Border.ShowHideAnim(true, 0f);
      }
      _battleModelObjectFactory.Clear();
      Share.Pools.BattlePool.SkipMassEffect.Clear();
      if (_robotsTransporterShip != null)
      {
        Object.Destroy(_robotsTransporterShip);
      }
      _buildingsResourcesOnStart.Clear();
      _buildingsResourcesAverages.Clear();
      PeopleAnimation.Clear();
    }

    /// <summary>
    /// Listener is detached during Battle.Init so setup does not reach this scene; containers are
    /// then built from the objects present once Init is done.
    /// </summary>
    protected void InitBattle()
    {
      Battle.Listener = null;
      Battle.Init();
      BackgroundEnvironment.BackgroundType back;
      if (Battle.Fake)
      {
        back = BackgroundEnvironment.BackgroundType.Base;
      }
      else if (Battle.Pve)
      {
        back = BackgroundEnvironment.BackgroundType.PveBattle;
      }
      else
      {
        back = Battle.War ? BackgroundEnvironment.BackgroundType.ClanWar : BackgroundEnvironment.BackgroundType.PvpBattle;
      }
      Share.Graphics.SwitchBackgroundTo(back);
      if (Battle.Fake)
      {
        SetDarkness(true);
      }

      // Marks whether this counts as the player's first battle of its kind, from the user
      // statistics.
      if (Battle.Pve)
      {
        First = Share.User.Statistics[StatisticId.PveAttackVictories] == 2;
      }
      else
      {
        First = Share.User.Statistics[StatisticId.AttackVictories] + Share.User.Statistics[StatisticId.AttackLooses] == 0;
      }

      // The scene becomes the listener only now, after Init, so later object additions and
      // removals create and drop containers.
      Battle.Listener = this;
      _activeUnit = 0;
      if (MainLayer != null)
      {
        MainLayer.Active = true;
        MainLayer.Init(Battle, PveLevel);
        if (!Battle.Fake && _searches == 0)
        {
          MainLayer.StartCoroutine(StartSoundCoroutine());
        }
      }

      // In low-memory mode marks bundles unused before containers are built, so only bundles used
      // by this battle survive the later unload.
      BundlesResetUsed();
      ((GridForBattle)_buildingsGrid.Grid).Battle = Battle;  

      foreach (BattleObject obj in Battle.Objs.IterateAll())
      {
        MakeContainerForObject(obj);
      }

      // collect statistic for effect-size-hack 
      ResourceId[] resources = new[] { ResourceId.Gold, ResourceId.Steam };
      // Gathers start amounts from resource buildings with a positive amount, using the same keys
      // as OnGiveResource, and averages them per resource.
      int resourcesCount = resources.Length;
      {
        int[] countResources = new int[resourcesCount];
        int[] sumResources = new int[resourcesCount];
        foreach (BattleObject obj in Battle.Objs.IterateAll())
        {
          if (obj is BattleBuilding && obj.Type == BattleObjectType.BldResource)
          {
            var resources2 = ((BattleBuilding)obj).Resources;
            for (int i = 0; i < resourcesCount; i++)
            {
              ResourceId res = resources[i];
              int count = resources2[res];
              if (count > 0)
              {
                _buildingsResourcesOnStart.Add(obj.Id | (int) res << 24, count);
                countResources[i]++;
                sumResources[i] += count;
              }
            }
          }
        }
        for (int i = 0; i < resourcesCount; i++)
        {
          _buildingsResourcesAverages.Add(resources[i], sumResources[i] / (float)countResources[i]);
        }
      }
      ObstaclesBatcher.BatchObstacles();
      BattleTutorialLevel = QuestsUtils.TutorialBattleLevel();
      // Camera setup is skipped while the robot camera sequence owns the camera.
      if (_robotsCameraPhase == 0)
      {
        int tutor = QuestsUtils.TutorialBattleLevel();
        if (tutor != 0) // для роботов сброс камеры и спрайт ручки делается в OnActivated
        {
          // Tutorial battles center on the configured hand point, shifted 6 cells left and 2 up.
          FVector to = ConfigTutorial.TutorialBattleHand[tutor - 1];
          to.X -= 6; // cell
          to.Y += 2; // cell
          Share.Graphics.ResetCamera(to, Share.ConfigCity.Building.CitySize);

          // The move scales with screen height: 720 px gives 0.01 * 720 = 7.2, 1080 px gives about
          // 0.00775 * 1080 = 8.37, and 1600 px gives 0.0045 * 1600 = 7.2, passed negated.
          Share.Graphics.Camera3D.UserMoveCamera(0, 0, -Screen.height * Mathf.Lerp(0.01f, 0.0045f, Mathf.InverseLerp(720f, 1600, Screen.height)), 0, 0, false);
          if (tutor == 1)
          {
            Share.Statistic.SendEvent("start_battle_" + tutor, true);
          }
          else 
          {
            Share.Statistic.SendEvent("start_battle_" + tutor, new Dictionary<string, string>
            {
              { "n_army", Battle.Weapons.Length.ToString() },
              { "n_fighter_total", Battle.Weapons.Sum(w => w.Count).ToString() }
            }, true);
          }
        }
        else
        {
          var from = DefenderUtils.MassCenter(Battle.Defender.Buildings, Battle.Config);
          // Only a PvP or war battle for a user with HQ level 4 or more gets the 0.8 camera
          // argument.
          if (Battle.Pve || Battle.Fake || Share.User == null || Share.User.HqLevel < 4)
          {
            Share.Graphics.ResetCamera(from, Battle.Config.Building.CitySize);
          }
          else 
          {
            Share.Graphics.ResetCamera(from, Battle.Config.Building.CitySize, 0.8f);
          }
          
        }
      }
      _battleModelObjectFactory.PreparePool(Battle, _containers);
      NavigationMap.Init(Battle.Defender, Battle.Config, Battle.Pve);
      PeopleAnimation.Init(Battle);
      if (_buildingsGrid.Border != null)
      {
        _buildingsGrid.Border.Recreate();
        _buildingsGrid.Border.ShowHideAnim(false);
      }
      CheckBundlesLoaded();
      // Update sees this flag and prerenders the battle pool before play or input begins.
      _needPrerenderEffects = true;
    }

    /// <summary>
    /// Requires InitBattle first. It restarts the 50 ms tick clock, starts the service and the
    /// countdown (red in the last 30 s), and reports search wait statistics for live battles.
    /// </summary>
    internal void StartFight()
    {
      if (MainLayer != null)
      {
        MainLayer.FightMode();
      }
      _battleModelObjectFactory.StartBattle(Battle, _containers);
      Share.Tick.RestartTicks(50);
      Service.Start();
      if (MainLayer != null)
      {
        if (Battle.War && MainLayer.TimeLeftBlock != null)
        {
          MainLayer.TimeLeftBlock.SetActive(true);
        }
        MainLayer.TimeLeftTitle.text = LangUtils.Lang("Battle.EndsIn");
        MainLayer.TimeLeft.InitTime(TimeTillEnd()).RedSeconds(30);
      }
      
      if (Battle.Mode == BattleMode.Battle)
      {
        // Waits are reported in tenths of a second. Example: a 2.35 s longest wait is sent as 23,
        // and the average divides by at least 1 to avoid dividing by zero.
        StatisticUtils.BattleStart((int)(_maxWaitedForSearch.TotalSeconds * 10), (int)(_totalWaitForSearch.TotalSeconds * 10 / Math.Max(1, _measuredSearches)), Battle.ClanWarPoints);
        PeopleAnimation.StartFlighting();
      }
      else if (Battle.Mode == BattleMode.Replay)
      {
        // Replays start paused and Update unpauses them 2 s after _startTime; if prerendering is
        // still pending, Update sets _startTime instead.
        Share.Tick.Pause = true;
        _containers.Tick();
        if (!_needPrerenderEffects)
        {
          _startTime = Time.realtimeSinceStartup;
        }
      }
    }

    /// <summary>
    /// Returns no input handler without a battle or at fake level 1. A single real or
    /// first-mouse-button touch with a valid unit, more than 0.3 s after _startTime, becomes a fire
    /// gesture; anything else only moves the camera.
    /// </summary>
    protected override IInputState CreateInputState(IList<Touch> touches)
    {
      if (Battle == null || Battle.FakeLevel == 1)
      {
        return null;
      }

      Share.Graphics.Camera3D.StopMove();
      if (touches.Count == 1 && (!touches[0].ItsMouse || (touches[0].Finger == 0)) && ((_activeUnit >= 0) && (_activeUnit < Battle.Weapons.Length)) && (Time.realtimeSinceStartup > _startTime + 0.3f)) // "- time" hack for Android EnterSceneStack touch
      {
        _taps++;
      }
      else
      {
        return new InputStateSwitcher(this, null, Share.Graphics.MakeCameraMover(null, QuestsUtils.InTutorial()), null, 0.3f);
      }

      var weapon = Battle.Weapons[_activeUnit];
      // Only a spell with description id 2 is passed as draggable.
      bool isCanDrag = weapon.Type == WeaponType.Spell && weapon.DescriptionId == 2;

      // No delay before firing on other platforms, in the tutorial or after a first shot;
      // otherwise 0.5 s on web, standalone or editor.
      var timeBeforeFire = !Platform.Web && !Platform.Standalone && !Platform.Editor || QuestsUtils.InTutorial() || _weaponUsed ? 0f : 0.5f;

      var fireWeapon = new FireWeapon(_activeUnit, weapon.Type, weapon.DescriptionId, UseWeapon, timeBeforeFire, isCanDrag);
      return new InputStateSwitcher(this, fireWeapon.Fire, Share.Graphics.MakeCameraMover(fireWeapon.Fire, QuestsUtils.InTutorial()), fireWeapon.WrapSingleFinger(), 0.3f);
    }

    internal void StopSpawn(bool v) { _stopSpawn = v; }

    public override void Scroll(Single scroll)
    {
      Share.Graphics.Scroll(scroll);
    }

    /// <summary>
    /// An out-of-range index is logged but still stored; CreateInputState's range check then stops
    /// firing.
    /// </summary>
    private void ActivateUnit(Int32 index)
    {
      if (index >= Battle.Weapons.Length) { Debug.LogError("Wrong ActivateUnit index=" + index); }
      _activeUnit = index;
    }

    /// <summary>
    /// Returns false only when one spawn was blocked by StopSpawn, which also clears the block.
    /// Otherwise it places the weapon in a live battle and shows the matching alerts, border and
    /// sound.
    /// </summary>
    private Boolean UseWeapon(Int32 index, Vector2 point)
    {
      if (_stopSpawn) { _stopSpawn = false; return false; }

      if (index >= 0 && (Battle != null) && (Battle.Mode == BattleMode.Battle))
      {
        bool isUseWeapon = true;
        var modelPos = Share.Graphics.Camera3D.ScreenToModel(point);
        // Before fighting, a call with false as last argument that succeeds starts the fight, and
        // the real placement is deferred to Update's countdown.
        if (!Service.Fighting && Battle.UseWeapon(index, modelPos, false) == BattleActionResult.Success)
        {
          StartFight();
          _useWeaponAfterStartFight = true;
          _useWeaponAfterStartFightFrameCount = 2;
          _useWeaponAfterStartFightIndex = index;
          _useWeaponAfterStartFightPoint = point;
          _weaponUsed = true;
          return true;
        }
        BattleActionResult result = Battle.UseWeapon(index, modelPos, true);

        if (QuestsUtils.TutorialBattleLevel() == 1 && result == BattleActionResult.Success)
        {
          // In tutorial battle 1 the event records how many units of the first weapon are used and
          // whether the tap fell inside a 10×10 area around the hand point. Example: 3 left gives
          // a name ending in 2.
          Share.Statistic.SendEvent("battle_1_fighter_" + (5 - Battle.Weapons[0].Count), "suggest_place", (!FRect.FromCenterAndSize(ConfigTutorial.TutorialBattleHand[0], new FSize(10, 10)).Contains(modelPos)) ? "0" : "1", true);
        }
        
        if ((result == BattleActionResult.InsideBuilding) || (result == BattleActionResult.InvalidPosition))
        {
          _battleLayer.ShowAlert(result != BattleActionResult.InvalidPosition ? LangUtils.Lang("Battle.ErrorInsideRedZone") : LangUtils.Lang("Battle.ErrorOutside"));
        }
        else if (result == BattleActionResult.OutOfStock)
        {
          // Tells the player to pick another unit if any weapon still has stock, otherwise that
          // none are left.
          string error = null;
          for (Int32 i = 0; i < Battle.Weapons.Length; i++)
          {
            if (Battle.Weapons[i].Count > 0)
            {
              error = LangUtils.Lang("Battle.ErrorSelectAnotherUnit");
              break;
            }
          }
          _battleLayer.ShowAlert(error ?? LangUtils.Lang("Battle.ErrorNoMoreUnits"));
        }
        else
        {
          _battleLayer.HideAlert();
          // A successful spell does not flash the border grid; units and failed attempts do.
          if ((result == BattleActionResult.Success) && (Battle.Weapons[index].Type == WeaponType.Spell))
          {
            isUseWeapon = false;
          }
        }

        if (isUseWeapon && _buildingsGrid.Border != null)
        {
          if (Service.Fighting)
          {
            _buildingsGrid.Border.ShowThenHideForBattle();
          }
          else
          {
            _buildingsGrid.Border.ShowHideAnim(false);
          }
        }

        if (result == BattleActionResult.Success)
        {
          Share.SoundManager.PlayUnitLaunchSound(Battle.Weapons[index].DescriptionId);
        }
      }

      return true;
    }

    /// <summary>
    /// Yields a rectangle per building, skipping traps and level-0 clan bunkers.
    /// </summary>
    public IEnumerable<FRect> RectsAllBuildings(List<BattleObject>[] objs)
    {
      for (Int32 i = 0; i < objs.Length; i++)
      {
        foreach (var building in objs[i].OfType<BattleBuilding>())
        {
          if (building.Description.SpecialType != SpecialBuilding.Trap &&
            (building.Description.SpecialType != SpecialBuilding.ClanBunker || building.Level > 0))
          {
            yield return FRect.FromCenterAndSize(building.Position, building.Size);
          }
        }
      }
    }

    /// <summary>
    /// Computed once per activation; OnActivated clears the cached flag.
    /// </summary>
    public FVector BuildingsMassCenter()
    {
      if (!_buildingsMassCenterCalculated)
      {
        _buildingsMassCenter = DefenderUtils.MassCenter(Battle.Defender.Buildings, Battle.Config);
        _buildingsMassCenterCalculated = true;
      }
      return _buildingsMassCenter;
    }

    public Boolean TeslaVisibleOnStart() { return false; }

    public override Boolean NoWarnings(Boolean red) { return !red; }

    /// <summary>
    /// Copies the home scene's obstacle models into one container under a fixed id, so Clear
    /// removes it with the other containers.
    /// </summary>
    private void GetObstaclesFromHomeScene()
    {
      Transform original = Share.PrimaryScenes.HomeScene.GetAllObstacleModels();
      Container<IComponent> container = _battleModelObjectFactory.CreateAllObstacles(original);
      if (container != null)
      {
        _containers.ContainerAdd(-9996664, container);
      }
    }

    /// <summary>
    /// Collects materials from every battle pool prefab. On iPhone (with editor) they warm up in
    /// blocks through a coroutine that holds Update; elsewhere in one synchronous call.
    /// </summary>
    private void PrerenderBattlePool()
    {
      foreach (GameObject go in Share.Pools.BattlePool.AllPrefabs())
      {
        MaterialWarmUp.CollectMaterialsFromObject(go);
      }

      if (Platform.IPhoneWithEditor)
      {
        MonoBehaviourEvents.Instance.StartCoroutine(_RenderBlocks());
      }
      else
      {
        MaterialWarmUp.WarmUp();
      }
    }

    /// <summary>
    /// While this runs, Update returns early; when it ends, _startTime is stamped so input and
    /// replay delays count from here.
    /// </summary>
    private IEnumerator _RenderBlocks()
    {
      _waitPreRenderEffects = true;
      yield return MaterialWarmUp.WarmUpBlocks(Share.IsDebug || Share.IsPre, 20);
      _waitPreRenderEffects = false;
      _startTime = Time.realtimeSinceStartup;
    }

    public void SetLastTarget(Int32 id)
    {
      LiveBattleObject obj = Battle.Objs.Find(id);
      if (obj != null)
      {
        _lastTargetPos = obj.Position;
      }
    }

    /// <summary>
    /// Deferred shot after StartFight: index, frame countdown and screen point, consumed by Update.
    /// </summary>
    private Boolean _useWeaponAfterStartFight;
    private Int32 _useWeaponAfterStartFightIndex;
    private Int32 _useWeaponAfterStartFightFrameCount;
    private Vector2 _useWeaponAfterStartFightPoint;
    private Boolean _needPrerenderEffects;
    private Boolean _waitPreRenderEffects;
    /// <summary>
    /// Set once a weapon has started the fight; CreateInputState then fires without delay.
    /// </summary>
    private Boolean _weaponUsed;
    private Boolean _needUnloadUnusedBundles;
    
    /// <summary>
    /// Only on low-memory platforms: clears used marks on building and unit bundles and flags an
    /// unload for the deferred-shot frames in Update.
    /// </summary>
    private void BundlesResetUsed()
    {
      if (!Platform.HasLowMemory) { return; }
      Share.PrefabLinks.Buildings.BundleObjectsList.ResetUsedBundles();
      Share.PrefabLinks.UnitLinks.BundleObjectsList.ResetUsedBundles();
      _needUnloadUnusedBundles = true;
    }

    private void UnloadUnusedBundles()
    {
      if (_needUnloadUnusedBundles)
      {
        _needUnloadUnusedBundles = false;
        Share.PrefabLinks.Buildings.ClearUnused();
        Share.PrefabLinks.UnitLinks.BundleObjectsList.UnloadUnusedBundles();
      }
    }
  }
}
