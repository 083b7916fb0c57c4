/*
 * Shows one PvE quest as a Unity button. Set loads the quest icon, hides the info block and
 * refreshes the attention marker and the progress counter. A click toggles the info block, fills
 * its texts and reports the quest id through OnInfoAction. Update polls progress about once a
 * second while the quest has a positive maximum. It also closes the info block when selection
 * leaves the button and block, and replays any animator trigger queued before the animator was
 * ready. OnDisappeared deactivates the object and destroys it once the icon sprite is unloaded.
 */
using System;
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Pve
{
  public class PveQuestButton : MonoBehaviour
  {
    public Image Back;
    public Image Icon;
    public ResourceAmount Reward;
    public TextMeshProUGUI Info;
    public TextMeshProUGUI InfoLong;
    public TextMeshProUGUI Current;
    public GameObject InfoBlock;
    public GameObject InfoButton;
    public GameObject CounterPanel;
    public TextMeshProUGUI CounterText;
    public bool Removed { get; private set; }
    private int _questId = -1;
    /// <summary>
    /// Together with _prevCurrent, this caches the last counter shown, so CounterText is rewritten
    /// only on change; -1 forces the first write.
    /// </summary>
    private int _prevMax = -1;
    private int _prevCurrent = -1;
    public int QuestId
    {
      get { return _questId; }
    }
    public Button QButton;
    public GameObject Exclamation;
    public GameObject Backlight;
    private string _icon;
    public void Awake()
    {
      _animator = GetComponent<Animator>();
    }
    public void Set(int quest, Action onReady = null)
    {
      // Repeating the current id returns at once, so nothing is reloaded.
      if (quest == _questId)
        return;
      // The visitor is created lazily here, so UpdateTexts and UpdateProgressText depend on Set
      // having run first.
      if (_progress == null)
        _progress = new ProgressConditionVisitor(Share.Quests);
      _questId = quest;
      var config = Share.ConfigCity;
      if (config.Quest.HasQuest(quest))
      {
        var questCfg = Share.ConfigCity.Quest[quest];
        if (questCfg != null)
          if (_icon != questCfg.Icon)
            _icon = questCfg.Icon;
        // Turning masking off makes the info block's graphics render regardless of any parent
        // mask.
        foreach (var image in InfoBlock.ComponentInAllChildren<MaskableGraphic>())
          image.maskable = false;
        InfoBlock.SetActive(false);
        // onReady runs once the sprite has loaded, before its borders are placed.
        QuestLinks.LoadButtonSpriteToImage(Icon, _icon, () =>
        {
          if (onReady != null)
            onReady();
          Icon.PlaceSpriteBorders();
        });
        UpdateExclamation();
        UpdateProgressText();
      }
      else
        Debug.LogError("Wrong quest=" + quest);
    }
    private void UpdateExclamation()
    {
      if (Exclamation != null && Backlight != null)
      {
        // The marker shows only for a quest where FirstInSausage is true, outside the tutorial,
        // and only if this quest's button has not been clicked before.
        var exclam = _questId.FirstInSausage() && 
          !QuestsUtils.InTutorial() && 
          !UserLocalData.IsQuestButtonClicked(_questId);
        Exclamation.SetActive(exclam);
        Backlight.SetActive(exclam);
      }
    }
    public void UpdateTexts()
    {
      var prevPve = _questId.PreviousPveList();
      var config = Share.ConfigCity;
      var q = config.Quest[_questId];
      var name = Quest.CutName(q.Name);
      Info.text = Lang.Instance.TryGetText("Quest.Info", name);
      InfoLong.text = Lang.Instance.TryGetText("Quest.InfoLong", name);
      // This uses the full name, not the cut one; with progress 3 of 10, the values fill
      // placeholders 0 and 1.
      var current = Lang.Instance.TryGetText("Quest.Info", q.Name);
      _progress.Set(q);
      if (_progress.Max > 0)
        current = string.Format(current, _progress.Current, _progress.Max);
      // The position is the count of previous PvE quests plus one, so two earlier quests give 3.
      Current.text = string.Format(LangUtils.Lang("Pve.ButtonQuest"), prevPve.Count + 1, current);
      // Only the first non-zero reward resource and its amount are shown.
      Reward.Set(q.Reward.FirstNonZero(), q.Reward[q.Reward.FirstNonZero()]);
    }
    private void UpdateProgressText()
    {
      var q = Share.ConfigCity.Quest[_questId];
      _progress.Set(q);
      if (_progress.Max > 0)
      {
        // Update polls again once more than a second has passed since this timestamp; resetting it
        // to 0 below stops polling.
        _lastCheckProgressTime = Time.realtimeSinceStartup;
        CounterPanel.SetActive(true);
        if (_prevMax != _progress.Max ||
            _prevCurrent != _progress.Current)
        {
          CounterText.text = string.Format("{0}/{1}", _progress.Current, _progress.Max);
          _prevMax = _progress.Max;
          _prevCurrent = _progress.Current;
        }
      }
      else
      {
        CounterPanel.SetActive(false);
        _lastCheckProgressTime = 0;
      }
    }
    public void OnClick()
    {
      // Texts are refreshed only when the block opens, not when it closes.
      var status = !InfoBlock.activeSelf;
      InfoBlock.SetActive(status);
      if (status)
      {
        UpdateTexts();
        OnInfo();
      }
      // Saving the first click keeps the marker off later; this runs on both opening and closing
      // clicks.
      if (_questId.FirstInSausage() &&
        !UserLocalData.IsQuestButtonClicked(_questId))
      {
        UserLocalData.SaveQuestButtonClick(_questId);
        if (Exclamation != null)
          Exclamation.SetActive(false);
        if (Backlight != null)
          Backlight.SetActive(false);
      }
    }
    private ProgressConditionVisitor _progress;
    private void Update()
    {
      if (!string.IsNullOrEmpty(_lastTrigger))
      {
        DoTriggerAnimator(_lastTrigger);
      }
      if (_lastCheckProgressTime > 0 && Time.realtimeSinceStartup > _lastCheckProgressTime + 1)
      {
        UpdateProgressText();
      }
      var current = Share.UiEngine.EventSystem.currentSelectedGameObject;
      // A null selection also counts as outside, so the block closes.
      if (current != gameObject && !Utils.IsInChildren(InfoBlock, current))
        InfoBlock.SetActive(false);
    }
    public Action<int> OnInfoAction;
    public void OnInfo()
    {
      if (OnInfoAction != null)
        OnInfoAction(QuestId);
    }
    private const string TriggerAppear = "Appear";
    private const string TriggerDisappear = "Disappear";
    private const string TriggerAttract = "Attract";
    private const string TriggerDefault = "Default";
    public void AnimateShine()
    {
      DoTriggerAnimator(TriggerAttract);
    }
    public void AnimateFinish()
    {
      // The button is marked removed and made non-interactive before the exit animation starts.
      Removed = true;
      if (QButton != null)
        QButton.interactable = false;
      DoTriggerAnimator(TriggerDisappear);
    }
    public void AnimateCreated()
    {
      DoTriggerAnimator(TriggerAppear);
    }
    public void OnDisappeared()
    {
      gameObject.SetActive(false);
      QuestLinks.UnloadButtonSpriteFromImage(Icon, _icon, () => Destroy(gameObject));
    }
    private Animator _animator;
    private string _lastTrigger;
    private float _lastCheckProgressTime;
    private void DoTriggerAnimator(string trigger)
    {
      // Until the animator is ready, only the latest trigger is kept, and Update retries it every
      // frame.
      if (!_animator.isInitialized)
      {
        _lastTrigger = trigger;
        return;
      }
      _lastTrigger = null;
      _animator.SetTrigger(trigger);
      _animator.enabled = true;
    }
  }
}
