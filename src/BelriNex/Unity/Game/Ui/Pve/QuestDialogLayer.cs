/*
 * Drives the quest dialog overlay. It picks a Dialog (a quest's start, end or extra dialogue, a
 * caller-supplied one, or a single custom line) and steps through its Items one click at a time.
 * ShowPosition turns the current item into the shared DialogParameters, patches the text, decides
 * clickability and hands the result to the QuestDialogLayerElement panel for that NPC; Panel
 * instantiates each panel once and caches it. Clicks come from OnClick or the Escape, Space and
 * Return hotkeys, and CanClick gates them behind a per-line delay that Update ends. When the last
 * line appears the one-shot last callback fires, and the closing click plays reward effects for
 * completed quests and runs the done callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using static Common.Nexus.DebugLog;
using BelriNex.Model;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Common;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using BelriNex.Unity.Game.Components;
using BelriNex.Unity.Game.Audio;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve {
  public class QuestDialogLayer : UiLayerBase {
    public GameObject Dark;
    public GameObject DarkSettings;

    private Dialog _dialog;

    /// <summary>
    /// Index into _dialog.Items of the line on screen; ShowPosition reads it and NextPosition
    /// increments it, so it has to stay inside the list.
    /// </summary>
    private int _position;

    /// <summary>
    /// One-shot callbacks: _lastAction runs when the last line is reached, and _doneAction runs
    /// after a closing click. LastAction and DoneAction clear each one before invoking it.
    /// </summary>
    private Action _lastAction;
    private Action _doneAction;

    /// <summary>
    /// When set, the last line has click-through disabled (except for tutorial duplicate quests),
    /// so the player cannot click past it.
    /// </summary>
    private bool _holdOnLast;

    private readonly Dictionary<string, GameObject> _panels = new Dictionary<string, GameObject>();
    private readonly List<GameObject> _panelsList = new List<GameObject>();

    private QuestDialogLayerElement _active;

    public int Quest { get; private set; }
    public bool Extra { get; private set; }

    /// <summary>
    /// Realtime at which clicks start being accepted, where 0 means no pending delay; Update clears
    /// it once reached and re-applies _lastClickable.
    /// </summary>
    private float _nextTimeClickCanBeHandled;
    private float _lastDeactivateTime;
    /// <summary>
    /// The clickability last requested through SetClickEnabled, kept so it can be re-applied after
    /// the delay.
    /// </summary>
    private bool _lastClickable;

    /// <summary>
    /// Static counter bumped by each panel show; an asynchronous sprite load only shows its panel
    /// if no newer show happened in the meantime.
    /// </summary>
    private static int _showId;

    /// <summary>
    /// The layer's raycast graphic; its enabled flag is what SetClickEnabled toggles and CanClick
    /// checks.
    /// </summary>
    private NonDrawingGraphic _graphic;

    private bool _complete;
    private bool _start;
    private bool _noContinue;

    /// <summary>
    /// Seconds before the continue prompt starts blinking, passed on as DelayBeforeBlink. _prevNpc
    /// selects the shorter click delay when consecutive lines share an NPC.
    /// </summary>
    private float _waitTillBlink;
    private string _prevNpc;

    /// <summary>
    /// _custom marks a single ShowCustom line, which makes IsLastPosition false and makes a click
    /// close the layer. _waitCameraMoving postpones a line until the 3D camera stops moving.
    /// </summary>
    private bool _custom;
    private bool _waitCameraMoving;

    private DialogParameters _dialogParameters;

    #region Lifecycle

    /// <summary>
    /// Must run before use, because SetClickEnabled and CanClick dereference the cached graphic. It
    /// also puts the layer first among its siblings, starts it hidden and restores the intro choice
    /// from local data.
    /// </summary>
    public QuestDialogLayer Init() {
      _graphic = gameObject.GetComponent<NonDrawingGraphic>();
      gameObject.transform.SetAsFirstSibling();
      gameObject.SetActive(false);
      IntroJamesApproved = UserLocalData.Has(PrefKeys.IntroChoice);
      return this;
    }

    /// <summary>
    /// Hotkey handler that returns true whether or not the click was accepted.
    /// </summary>
    private bool OnKeys(KeyCode key) {
      if (CanClick) {
        OnClick();
      }
      return true;
    }

    protected override bool HaveCloseAnimation {
      get {
        return false;
      }
    }

    /// <summary>
    /// Hotkeys are registered per layer object on activation and all removed on deactivation.
    /// Deactivation also hides every panel and stamps the time that ShowPosition uses for the
    /// longer first-line delay.
    /// </summary>
    protected override void ActiveChanged(bool value) {
      base.ActiveChanged(value);
      if (value) {
        Share.Hotkeys.AddListenerKeyDown(KeyCode.Escape, OnKeys, gameObject);
        Share.Hotkeys.AddListenerKeyDown(KeyCode.Space, OnKeys, gameObject);
        Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnKeys, gameObject);
      } else {
        HideAll();
        _lastDeactivateTime = Time.realtimeSinceStartup;
        Share.Hotkeys.RemoveAllForLayer(gameObject);
      }
    }
    #endregion

    #region Panels

    /// <summary>
    /// Returns the cached panel for an NPC, or instantiates its prefab under this layer and caches
    /// it in both the dictionary and the list that HideAll walks. Empty names and NPCs without a
    /// prefab give null.
    /// </summary>
    private GameObject Panel(string npc) {
      if (string.IsNullOrEmpty(npc)) {
        return null;
      }
      if (_panels.ContainsKey(npc)) {
        return _panels[npc];
      }
      GameObject prefab = Share.PrefabLinks.UiLinks.Npcs.Get(npc);
      if (prefab != null) {
        GameObject instance = Instantiate(prefab);
        _panels.Add(npc, instance);
        _panelsList.Add(instance);
        instance.transform.SetParent(transform, false);
        return instance;
      }
      return null;
    }

    /// <summary>
    /// NPCs listed here get the enemies background loaded behind their picture.
    /// </summary>
    private static bool Enemy(string npc) {
      switch (npc) {
      case "robot1":
      case "robot2":
      case "robot3":
      case "bender":
        return true;
      }
      return false;
    }

    /// <summary>
    /// Hides the other panels when switching NPC, then shows this one; a panel with a picture is
    /// only shown from the sprite-load callback. Example: npc "intro_helpersmall" loads the
    /// "helper" sprite after the three Replace calls.
    /// </summary>
    private QuestDialogLayerElement Show(DialogParameters data) {
      var panel = Panel(data.Npc);
      var el = panel.GetComponent<QuestDialogLayerElement>();
      if (_active == null || el != _active) {
        HideAll();
      }

      // Captured id: if another Show runs before this load completes, _showId has moved on and the
      // stale callback does nothing.
      var showId = ++_showId;
      if (el.ContainsPicture) {
        Action load = () => {
          if (showId == _showId) {
            el.Show(data);
          }
        };
        var npcPicName = data.Npc.Replace("helpersmall", "helper").Replace("helperlow", "helper").Replace("intro_", string.Empty);
        if (el.PictureSeparated) {
          Share.ImageManager.LoadNpcSprite(npcPicName, el.Image1, el.Image2, load);
        } else {
          Share.ImageManager.LoadNpcSprite(npcPicName, el.Image, load);
        }

        if (data.Background) {
          Share.ImageManager.LoadEnemiesBgSprite(el.Bg);
        }
      } else {
        el.Show(data);
      }
      _active = el;

      // Hidden on every show; ShowPosition turns it back on only for a new quest's first line.
      if (el.NewQuestTip != null) {
        el.NewQuestTip.SetActive(false);
      }
      return el;
    }
    #endregion

    /// <summary>
    /// Chooses a quest's dialog: the extra dialog when extra is set, otherwise the start dialogue
    /// for Taken and the end dialogue for Complete. Other types, or a missing quest (which also
    /// logs), give a new empty Dialog.
    /// </summary>
    public static Dialog Dialog(QuestEventType type, int quest, bool extra = false) {
      Model.Config.Config cfg = Share.ConfigCity;
      Quest q = cfg.Quest[quest];
      if (q == null) {
        Log.Warn("no quest {0}", quest);
      }
      if (extra) {
        return q.ExtraDialog;
      }
      Dialog result = new Dialog();
      if (q == null) {
        Debug.LogError("Wrong quest=" + quest);
      } else if (type == QuestEventType.Taken) {
        result = q.StartDialogue;
      } else if (type == QuestEventType.Complete) {
        result = q.EndDialogue;
      }

      return result;
    }

    /// <summary>
    /// Checks only the non-extra dialog and returns true when its Items list is non-null.
    /// </summary>
    public static bool HasDialog(QuestEventType type, int quest) {
      Dialog dlg = Dialog(type, quest);
      return dlg.Items != null;
    }

    #region Show/close

    /// <summary>
    /// Starts a quest's start or end dialog at its first line. Every field is reset here because
    /// the layer is reused for all dialog kinds, and ShowPosition runs before activation.
    /// </summary>
    public void Show(QuestEventType type, int quest, bool holdOnLast = false, Action last = null, Action done = null) {
      Quest = quest;
      _complete = type == QuestEventType.Complete;
      _start = type == QuestEventType.Taken;
      _noContinue = false;
      _waitTillBlink = 4f;

      _holdOnLast = holdOnLast;
      _dialog = Dialog(type, quest);
      _position = 0;
      _lastAction = last;
      _doneAction = done;
      Extra = false;

      ShowPosition();
      Active = true;
    }

    public bool IntroJamesApproved { get; private set; }

    /// <summary>
    /// Shows one standalone line without a Dialog; _custom makes the next accepted click close the
    /// layer and run onClick. Clickability is set directly rather than by ShowPosition's rules.
    /// </summary>
    public void ShowCustom(string npc, string text, bool dark = true, bool clickable = true, Action onClick = null) {
      Quest = 0;
      _waitTillBlink = 4f;
      _custom = true;
      _noContinue = false;

      _complete = false;
      _start = false;
      _doneAction = onClick;
      if (Dark != null) {
        Dark.SetActive(dark);
      }

      _dialogParameters.Reset();
      _dialogParameters.Npc = npc;
      _dialogParameters.Text = ReplaceUsername(text);
      _dialogParameters.DelayBeforeBlink = _waitTillBlink;
      Show(_dialogParameters);

      SetClickEnabled(clickable);

      Active = true;
    }
    /// <summary>
    /// Shows the quest's extra dialog with hold-on-last set, so its last line cannot be clicked
    /// past and there is no done callback.
    /// </summary>
    public void ShowExtra(QuestEventType type, int quest, Action last = null) {
      Quest = quest;
      _waitTillBlink = 4f;
      _complete = type == QuestEventType.Complete;
      _start = type == QuestEventType.Taken;
      _noContinue = false;
      Extra = true;
      _holdOnLast = true;
      _dialog = Dialog(type, quest, true);
      _position = 0;
      _lastAction = last;
      _doneAction = null;

      Active = true;

      ShowPosition();
    }

    /// <summary>
    /// Plays a caller-supplied dialog that is not tied to a quest. With _complete and _start
    /// cleared, no reward line or new-quest tip appears; noContinue hides the continue prompt while
    /// clicks still work.
    /// </summary>
    public void Show(Dialog dialog, Action onClick = null, float waitTillBlink = 4f, bool noContinue = false) {
      Quest = 0;
      _waitTillBlink = waitTillBlink;
      _complete = false;
      _noContinue = noContinue;
      _start = false;
      Extra = false;
      _holdOnLast = false;
      _dialog = dialog;
      _position = 0;
      _lastAction = null;
      _doneAction = onClick;

      Active = true;

      ShowPosition();
    }

    /// <summary>
    /// Jumps straight to the last line with hold-on-last set, so _lastAction fires at once from
    /// ShowPosition.
    /// </summary>
    public void ShowLast(QuestEventType type, int quest, Action last = null, bool extra = false) {
      Quest = quest;
      _waitTillBlink = 4f;
      _complete = type == QuestEventType.Complete;
      _start = type == QuestEventType.Taken;
      Extra = extra;
      _noContinue = false;
      _holdOnLast = true;
      _dialog = Dialog(type, quest, extra);
      _position = _dialog.Items.Count - 1;
      _lastAction = last;
      _doneAction = null;

      Active = true;

      ShowPosition();
    }

    /// <summary>
    /// Replaces the pending last callback; if the last line has already fired the old one, an
    /// action set here runs on the closing click.
    /// </summary>
    public void SetLastAction(Action action) {
      _lastAction = action;
    }

    /// <summary>
    /// Clears the mode flags and deactivates the layer, which through ActiveChanged hides every
    /// panel and drops the hotkeys.
    /// </summary>
    public void Close() {
      _complete = false;
      _start = false;
      _custom = false;
      Active = false;
    }

    public void Reset() {
      Quest = 0;
      Active = false;
    }
    #endregion

    /// <summary>
    /// Custom lines never count as last, so OnClick takes the custom branch for them.
    /// </summary>
    public bool IsLastPosition() {
      if (_custom) {
        return false;
      }
      return _position >= _dialog.Items.Count - 1;
    }

    #region IsStartedNewSausage

    /// <summary>
    /// Returns the localized info text for the quest's cut name only for a start dialog of a PvE
    /// quest that QuestsUtils reports as first in its sausage; otherwise returns null.
    /// </summary>
    private string IsStartNewSausage() {
      if (!_start) {
        return null;
      }

      Quest quest = Share.ConfigCity.Quest[Quest];
      if (quest == null || !quest.IsPve()) {
        return null;
      }

      if (!QuestsUtils.FirstInSausage(Quest)) {
        return null;
      }

      string name = Model.Config.Quest.CutName(quest.Name);
      return Lang.Instance.TryGetText("Quest.Info", name);
    }
    #endregion

    public void OnSettings()
    {
      Share.PrimaryScenes.ShowSettingsScene();
    }

    public void ShowTutorialArrowIfCan() {
      if (_active != null) {
        _active.ShowTutorialArrowIfCan();
      }
    }

    /// <summary>
    /// Builds and shows the current item in order: reset and fill the parameters, show the panel,
    /// then set clickability and its delay on the now-active panel. The last-line callback runs at
    /// the very end.
    /// </summary>
    private void ShowPosition() {
      _custom = false;
      _dialogParameters.Reset();
      _dialogParameters.DelayBeforeBlink = _waitTillBlink;
      var item = _dialog.Items[_position];

      if (!string.IsNullOrEmpty(item.StatId)) {
        StatisticUtils.Dialog(item.StatId);
      }

      _dialogParameters.Npc = item.Npc;
      if (Dark != null) {
        Dark.SetActive(item.Dark == 1);
      }
      if (DarkSettings != null) {
        DarkSettings.SetActive(Share.IsDebug && !QuestsUtils.IsTutorialIntro());
      }
      // The helper_6 line switches to an alternate key when the intro choice was declined; the key
      // itself is the fallback when no translation exists.
      string text = item.Text == "t_tutorial1_helper_6" && !IntroJamesApproved ? "t_tutorial1_helper_6_alt" : item.Text;
      string txt = Lang.Instance.GetOrDefault("Dialog", text, text);
      _dialogParameters.Text = PatchText(item, txt, out _dialogParameters.TipText, out _dialogParameters.TipIcon, out _dialogParameters.ShowTipIconBorder);
      var lastPos = IsLastPosition();

      _waitCameraMoving = false;
      // This line waits for the camera: while it moves, the panels are hidden and Update re-runs
      // ShowPosition later. Otherwise the rotation primer is shown, and only the continue button
      // advances, removing the primer first.
      if (item.Text == "t_tutorial1_helper_2") {
        if (Share.Graphics.Camera3D.AnimatorMoving) {
          _waitCameraMoving = true;
          HideAll();
          return;
        }
        Share.PrimaryScenes.HomeScene.Layer.ShowRotationPrimer();
        _dialogParameters.OnContinue = () => {
          Share.PrimaryScenes.HomeScene.Layer.RemoveRotationPrimer();
          if (lastPos) {
            LastAction();
          } else {
            NextPosition();
          }
        };
      } else if (item.Text == "intro_james") {
        // Approve and decline store the choice both in memory and in local data, then advance like
        // a normal click.
        _dialogParameters.OnApprove = () => {
          IntroJamesApproved = true;
          UserLocalData.Set(PrefKeys.IntroChoice);
          OnClick();
        };
        _dialogParameters.OnDecline = () => {
          IntroJamesApproved = false;
          UserLocalData.Clear(PrefKeys.IntroChoice);
          OnClick();
        };
      }

      // The reward line is shown only on the last line of a completed quest outside the tutorial,
      // and GetRewardString may still return null.
      if (lastPos && _complete && !QuestsUtils.InTutorial()) {
        _dialogParameters.Reward = GetRewardString(Quest);
      }
      _dialogParameters.Background = Enemy(item.Npc);

      var el = Show(_dialogParameters);

      // Click-through is off whenever a continue button handles advancing, and on the held last
      // line unless the quest is a tutorial duplicate.
      var needClkble = (!_holdOnLast || !lastPos || QuestsUtils.IsTutorialDup(Quest)) && _dialogParameters.OnContinue == null;

      // Click delay is 1.2 s for a clickable first line after the layer was inactive for over a
      // second; otherwise it is 0.3 s if the NPC repeats and 0.8 s if not. Example: a second line
      // by the same NPC accepts clicks 0.3 s after it shows.
      _nextTimeClickCanBeHandled = Time.realtimeSinceStartup + (needClkble && _position == 0 && Time.realtimeSinceStartup - _lastDeactivateTime > 1f ? 1.2f : _prevNpc == item.Npc ? 0.3f : 0.8f);
      _prevNpc = item.Npc;
      SetClickEnabled(needClkble);

      // The new-quest tip is only considered on the first line, outside the tutorial, and when the
      // panel has both tip objects.
      if (!QuestsUtils.InTutorial() && el.NewQuestTip != null && el.NewQuestTipText != null && _position == 0) {
        string newQuestStartedShownSausageName = IsStartNewSausage();
        if (newQuestStartedShownSausageName != null) {
          el.NewQuestTip.SetActive(true);
          el.NewQuestTipText.text = LangUtils.Lang("NewQuest", newQuestStartedShownSausageName);
        }
      }

      // The last callback fires as soon as the last line appears, not on its click; LastAction
      // clears it so OnClick does not repeat it.
      if (lastPos) {
        LastAction();
      }
    }

    /// <summary>
    /// Substitutes the username, splits a trailing %Tip. marker into tip text and icon, and
    /// randomizes a literal 86%. Example: "Go%Tip.Build.Ship" leaves "Go", with hint name
    /// "Tip.Build.Ship", type "ship", and tip text looked up under "Dialog.Tip.Build.Ship".
    /// </summary>
    private string PatchText(DialogItem dlgItem, string txt, out string tipText, out Sprite tipIcon, out bool needBorder) {
      txt = ReplaceUsername(txt);
      tipText = null;
      tipIcon = null;
      needBorder = false;
      var hint = txt.LastIndexOf("%Tip.", StringComparison.InvariantCultureIgnoreCase);
      if (hint >= 0) {
        string hintName = txt.Substring(hint + 1);
        txt = txt.Substring(0, hint);

        var hintType = string.Empty;
        var pointInd = hintName.LastIndexOf('.');
        // A hint name with no dot, or one ending in a dot, has no type; it logs and leaves
        // hintType empty.
        if (pointInd < 0 || pointInd > hintName.Length - 2) {
          Debug.LogErrorFormat("Wrong hint name in quest dialog {0}", dlgItem.Text);
        } else {
          hintType = hintName.Substring(pointInd + 1).ToLower();
        }

        tipText = Lang.Instance.TryGetText("Dialog." + hintName);
        tipIcon = QuestLinks.GetHintSprite(hintType);
        // The border flag is only looked up when an icon exists for the type.
        if (tipIcon != null) {
          needBorder = QuestLinks.DoesHintIconNeedBorder(hintType);
        }
      }
      // Each show draws a fresh random percentage for this literal.
      if (txt.Contains("86%")) {
        txt = txt.Replace("86%", global::Common.Nexus.Random.Next(76, 89) + "%");
      }
      return txt;
    }

    private static string ReplaceUsername(string txt) {
      return txt.Contains("%username") ? txt.Replace("%username", Share.User.Name) : txt;
    }

    /// <summary>
    /// Only the Ship and Base reward types produce a line, matching the reward effects in OnClick.
    /// </summary>
    private string GetRewardString(int quest) {
      Quest q = Share.ConfigCity.Quest[quest];
      if (q != null) {
        if (q.RewardType == RewardType.Ship || q.RewardType == RewardType.Base) {
          return q.Reward.ToResourcesStringWithSpace();
        }
      }
      return null;
    }

    /// <summary>
    /// Clears the field before invoking, so a callback that sets a new last action keeps it and
    /// this one never runs twice; DoneAction follows the same rule.
    /// </summary>
    private void LastAction() {
      if (_lastAction != null) {
        var action = _lastAction;
        _lastAction = null;
        action.Invoke();
      }
    }

    private void DoneAction() {
      if (_doneAction != null) {
        var action = _doneAction;
        _doneAction = null;
        action.Invoke();
      }
    }

    /// <summary>
    /// The requested state drives the raycast graphic and the continue container immediately. While
    /// a click delay is pending, the panel's own click stays off until Update re-applies the
    /// request.
    /// </summary>
    public void SetClickEnabled(bool enable) {
      _lastClickable = enable;
      _graphic.enabled = _lastClickable;
      if (enable && _nextTimeClickCanBeHandled > 0f) {
        enable = false;
      }
      if (_active != null) {
        _active.ContinueContainer.SetActive(_lastClickable && !_noContinue);
        _active.SetClickEnabled(enable);
      }
    }

    /// <summary>
    /// Hides every panel but keeps sprites loaded for helper, helpersmall and, during the tutorial,
    /// robot1; other panels with pictures have their sprites unloaded.
    /// </summary>
    private void HideAll() {
      var inTutotial = QuestsUtils.InTutorial();
      foreach (var el in _panelsList) {
        if (el != null) {
          var qel = el.GetComponent<QuestDialogLayerElement>();
          if (qel != null) {
            qel.Hide();
            if (!Is(el, "helper") && !Is(el, "helpersmall") && (!inTutotial || !Is(el, "robot1"))) {
              if (qel.ContainsPicture) {
                Share.ImageManager.UnloadSpritesFromImages(qel.Image, qel.Image1, qel.Image2, qel.Bg);
              }
            }
          } else {
            el.SetActive(false);
          }
        }
      }
    }

    /// <summary>
    /// True when the panel is the cached instance for that NPC name; unknown names give false.
    /// </summary>
    private bool Is(GameObject panel, string npc) {
      GameObject helper;
      _panels.TryGetValue(npc, out helper);
      return helper != null && helper == panel;
    }

    #region Unity 

    /// <summary>
    /// Ends the click delay once realtime passes it, and resumes a line that was waiting for the
    /// camera.
    /// </summary>
    public void Update() {
      if (_nextTimeClickCanBeHandled > 0f && Time.realtimeSinceStartup >= _nextTimeClickCanBeHandled) {
        _nextTimeClickCanBeHandled = 0;
        SetClickEnabled(_lastClickable);
      }
      if (_waitCameraMoving && !Share.Graphics.Camera3D.AnimatorMoving) {
        _waitCameraMoving = false;
        ShowPosition();
      }
    }

    /// <summary>
    /// A custom line closes and runs the done callback. On the last line, tutorial duplicates
    /// report a tap close and rewards animate; Close then runs before the callbacks, so a callback
    /// that opens another dialog is not deactivated by it.
    /// </summary>
    public void OnClick() {
      if (!CanClick) {
        return;
      }

      Share.PrimaryScenes.HomeScene.Layer.NeedUpdateVisibility();
      if (_custom) {
        Close();
        DoneAction();
      } else if (IsLastPosition()) {
        if (QuestsUtils.IsTutorialDup(Quest)) {
          Share.Client.Pve.TapClose(QuestsUtils.TutorialQuest());
        }
        // Reward effects play only for completed quests outside the tutorial with Ship or Base
        // reward type, matching the reward line shown in ShowPosition.
        if (_complete && !QuestsUtils.InTutorial()) {
          Quest quest = Share.ConfigCity.Quest[Quest];
          if (quest != null) {
            if (quest.RewardType == RewardType.Ship || quest.RewardType == RewardType.Base) {
              ShowCollectReward(quest.Reward);
            }
          }
        }
        Close();
        LastAction();
        DoneAction();
      } else {
        NextPosition();
      }
    }

    private void NextPosition() {
      _position++;
      ShowPosition();
    }

    /// <summary>
    /// Effects start at the reward text's viewport position, placed 2 units past the camera's near
    /// plane and converted to world space; without an active panel they start at the origin. Each
    /// resource with a positive amount plays its effect in the active home or PvE scene, along with
    /// its sound.
    /// </summary>
    private void ShowCollectReward(Model.Types.Resources reward) {
      Vector3 point = Vector3.zero;
      if (_active != null) {
        Camera camera = Share.Graphics.Camera3D.CameraRaw;
        var rewardText = _active.GetComponent<QuestDialogLayerElement>();
        if (rewardText != null) {
          point = rewardText.GetRewardTextViewPortPosition();
          point.z = camera.nearClipPlane + 2f;
          point = camera.ViewportToWorldPoint(point);
        }
      }

      foreach (ResourceId resourceId in Model.Types.Resources.All) {
        if (reward[resourceId] > 0) {
          if (Share.PrimaryScenes.HomeScene.Active) {
            Share.PrimaryScenes.HomeScene.Layer.ShowResourceCollectEffect2D(resourceId, reward[resourceId], point);
          } else if (Share.PrimaryScenes.PveSceneMade() && Share.PrimaryScenes.PveScene.Active)
          {
            Share.PrimaryScenes.PveScene.Layer.ShowResourceCollectEffect2D(resourceId, reward[resourceId], point);
          }
          ResourceCollectingUtils.PlayResourceSound(resourceId);
        }
      }
    }
    #endregion

    #region Private members

    /// <summary>
    /// A click counts only while the layer is active, raycast-enabled, past the delay and not
    /// waiting for the camera.
    /// </summary>
    private bool CanClick {
      get {
        return Active && _graphic.enabled && _nextTimeClickCanBeHandled <= 0 && !_waitCameraMoving;
      }
    }
    #endregion
  }
}
