/*
 * Presents one NPC's dialog line in a speech bubble, with an optional tip, reward line, and
 * continue, approve and decline buttons whose callbacks fire once. Show fills in everything but
 * keeps the bubble hidden until OnEndAnimation reveals it, unless an earlier animation already
 * ended. The continue prompt then waits DelayBeforeBlink seconds and blinks by ping-ponging an
 * alpha tween in Update, and SetClickEnabled may fade it in first. Hide clears the callbacks and
 * animation state and moves the NPC image off screen.
 */
using System;
using UnityEngine;
using System.Collections;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Config;
using TMPro;
using Unity.GameEngine;
using Unity.Utils;
using BelriNex.Unity.Game.Audio;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Pve {
  public class QuestDialogLayerElement : MonoBehaviour {
    public TextMeshProUGUI Text;
    public TextMeshProUGUI Continue;
    public GameObject ContinueContainer;
    public GameObject Bubble;

    public RectTransform NpcImage;
    public AudioSounds NpcSound = AudioSounds.QuestNpcGirlAppearance;

    public bool PictureSeparated;
    public Image Image;

    public Image Image1;
    public Image Image2;

    public Image Bg;

    public GameObject TipPanel;
    public Image TipIcon;
    public TextMeshProUGUI TipText;
    public GameObject TipIconBorder;
    public GameObject NewQuestTip;
    public GameObject DialogButtonsPanel;
    public GameObject DialogContinueButton;
    public GameObject DialogApproveButton;
    public GameObject DialogDeclineButton;
    public TextMeshProUGUI NewQuestTipText;

    public Image TipIconWithBorder;

    public GameObject RewardBlock;
    public TextMeshProUGUI RewardText;

    public GameObject TutorialArrow;

    /// <summary>
    /// Anchored position where Hide parks the NPC image.
    /// </summary>
    private readonly Vector2 _invisiblePosition = new Vector2(-1300f, 0f);

    /// <summary>
    /// A _startWaitTime above 0 means the wait before blinking is running; once it ends, _blinking
    /// takes over in Update.
    /// </summary>
    private float _waitPeriod = 4f;
    private CanvasGroup _bubbleCanvasGroup;
    private bool _end;
    private float _startWaitTime;
    private const float AnimationPeriod = 0.6f;
    private TweenFloat _alphaTween;
    private bool _blinking;
    private bool _inverse;
    private LayoutElement _continueElement;
    private Action _onContinue;
    private Action _onApprove;
    private Action _onDecline;

    /// <summary>
    /// Each button shows only when its callback is non-null, and the panel shows only when at least
    /// one button does. A missing button leaves its callback unchanged.
    /// </summary>
    public QuestDialogLayerElement SetActions(Action onContinue, Action onApprove, Action onDecline) {
      bool show = false;
      if (DialogButtonsPanel != null) {
        if (DialogContinueButton != null) {
          _onContinue = onContinue;
          DialogContinueButton.SetActive(_onContinue != null);
          show = DialogContinueButton.activeSelf;
        }
        if (DialogApproveButton != null) {
          _onApprove = onApprove;
          DialogApproveButton.SetActive(_onApprove != null);
          show = show || DialogApproveButton.activeSelf;
        }
        if (DialogDeclineButton != null) {
          _onDecline = onDecline;
          DialogDeclineButton.SetActive(_onDecline != null);
          show = show || DialogDeclineButton.activeSelf;
        }
        DialogButtonsPanel.SetActive(show);
      }
      return this;
    }

    /// <summary>
    /// The panel appears for non-empty text or an icon. With a border the icon goes into the
    /// bordered image and the plain image is hidden; without one it is the reverse.
    /// </summary>
    public QuestDialogLayerElement SetTip(string tipText = null, Sprite tipIcon = null, bool showIconBorder = true) {
      if (TipPanel != null) {
        TipPanel.SetActive(!string.IsNullOrEmpty(tipText) || tipIcon != null);
        if (TipPanel.activeSelf) {
          if (TipText != null) {
            TipText.text = tipText;
          }
          if (TipIconBorder != null) {
            TipIconBorder.SetActive(showIconBorder);
          }
          if (showIconBorder) {
            if (TipIconWithBorder != null) {
              TipIconWithBorder.sprite = tipIcon;
            }
            if (TipIcon != null) {
              TipIcon.gameObject.SetActive(false);
            }
          } else {
            if (TipIconWithBorder != null) {
              TipIconWithBorder.sprite = null;
            }
            if (TipIcon != null) {
              TipIcon.gameObject.SetActive(true);
              TipIcon.sprite = tipIcon;
            }
          }
        }
      }
      return this;
    }

    /// <summary>
    /// A null or empty reward hides the block.
    /// </summary>
    public QuestDialogLayerElement SetReward(string reward) {
      if (RewardBlock != null && RewardText != null) {
        RewardText.text = reward;
        RewardBlock.SetActive(!string.IsNullOrEmpty(reward));
      }
      return this;
    }

    public bool ContainsPicture {
      get {
        return Image != null || Image1 != null || Image2 != null;
      }
    }

    /// <summary>
    /// If this panel's entrance already ended and it has not been hidden since, the bubble returns
    /// at full alpha at once instead of waiting for the animation.
    /// </summary>
    public QuestDialogLayerElement Show(DialogParameters data) {
      if (TutorialArrow != null) {
        TutorialArrow.SetActive(false);
      }
      if (_bubbleCanvasGroup == null) {
        _bubbleCanvasGroup = Bubble.GetComponent<CanvasGroup>();
      }
      _waitPeriod = data.DelayBeforeBlink;
      _bubbleCanvasGroup.alpha = 0;
      Bubble.SetActive(false);
      Text.text = data.Text;
      if (_end) {
        _bubbleCanvasGroup.alpha = 1;
        OnEndAnimation();
      }

      SetTip(data.TipText, data.TipIcon, data.ShowTipIconBorder);
      SetReward(data.Reward);

      SetActions(data.OnContinue, data.OnApprove, data.OnDecline);

      gameObject.SetActive(true);
      return this;
    }

    /// <summary>
    /// Returns the reward text's left edge at mid-height, or the panel's centre when there is no
    /// reward text, in the 3D camera's viewport coordinates.
    /// </summary>
    public Vector3 GetRewardTextViewPortPosition() {
      if (RewardText == null) {
        return Share.Graphics.Camera3D.CameraRaw.ScreenToViewportPoint(this.RectTransform().ScreenRect().center);
      }
      Rect rewardRect = RewardText.RectTransform().ScreenRect();
      return Share.Graphics.Camera3D.CameraRaw.ScreenToViewportPoint(new Vector3(rewardRect.xMin, rewardRect.yMin + rewardRect.height * 0.5f));
    }

    /// <summary>
    /// Returns the panel to its pre-entrance state, so the next Show waits for the animation again.
    /// </summary>
    public void Hide() {
      ClearActions();

      if (Bubble) {
        Bubble.SetActive(false);
      }
      if (gameObject) {
        gameObject.SetActive(false);
      }

      NpcImage.anchoredPosition = _invisiblePosition;
      _end = false;
      _startWaitTime = 0;
      _blinking = false;
    }

    public void ShowTutorialArrowIfCan() {
      if (DialogContinueButton != null && DialogContinueButton.activeSelf && TutorialArrow != null && QuestsUtils.IsTutorialIntro()) {
        TutorialArrow.SetActive(true);
      }
    }

    /// <summary>
    /// Runs in two phases: wait until DelayBeforeBlink has passed, then blink, flipping the tween's
    /// direction each time it finishes so alpha swings back and forth every 0.6 s.
    /// </summary>
    public void Update() {
      if (_startWaitTime > 0) {
        if (Time.time > _startWaitTime + _waitPeriod) {
          _startWaitTime = 0;
          StartAnimateContinueText();
        }
      } else if (_blinking) {
        _alphaTween.Update();
        Continue.alpha = _alphaTween.Value;
        if (_alphaTween.Finished) {
          _alphaTween.Finished = false;
          _inverse = !_inverse;
          _alphaTween.StartTween(AnimationPeriod, _inverse);
        }
      }
    }

    private void StartAnimateContinueText() {
      if (_alphaTween == null) {
        _alphaTween = new TweenFloat(1f, 0.1f);
      }
      _blinking = true;
      _alphaTween.StartTween(AnimationPeriod);
    }

    public void OnStartAnimation() {
      AudioSoundExt.Play(NpcSound);
    }

    /// <summary>
    /// Reveals the bubble; the wait before blinking only starts if the continue text is active.
    /// </summary>
    public void OnEndAnimation() {
      _end = true;
      Bubble.SetActive(true);
      AudioSounds.QuestNpcDialogBubble.Play();
      if (Continue.IsActive()) {
        InitContinue();
      }
    }

    public void OnContinueButtonClick() {
      DoAction(_onContinue);
    }

    public void OnApproveButtonClick() {
      DoAction(_onApprove);
    }

    public void OnDeclineButtonClick() {
      DoAction(_onDecline);
    }

    /// <summary>
    /// All callbacks are cleared before invoking, so a second press on any button does nothing.
    /// </summary>
    private void DoAction(Action action) {
      var act = action;
      ClearActions();
      if (act != null) {
        act();
      }
    }

    public void ClearActions() {
      _onContinue = null;
      _onApprove = null;
      _onDecline = null;
    }

    /// <summary>
    /// Restores full alpha and height, stops blinking and restarts the wait.
    /// </summary>
    private void InitContinue() {
      Continue.alpha = 1f;
      if (_continueElement != null) {
        _continueElement.preferredHeight = 30f;
      }
      _blinking = false;
      _startWaitTime = Continue.IsActive() ? Time.time : 0;
    }

    /// <summary>
    /// Before the bubble is visible the prompt is only reset; once the bubble is visible,
    /// ShowContinue fades the prompt in.
    /// </summary>
    public void SetClickEnabled(bool enable) {
      if (_continueElement == null) {
        _continueElement = Continue.GetComponent<LayoutElement>();
      }
      Continue.gameObject.SetActive(enable);
      if (enable) {
        if (!Bubble.activeSelf) {
          InitContinue();
        } else if (_continueElement != null) {
          StartCoroutine(ShowContinue());
        }
      }
    }

    /// <summary>
    /// t grows by twice the frame time, so alpha goes from 0 to 1 and height from 0 to 30 in about
    /// half a second before the wait restarts.
    /// </summary>
    private IEnumerator ShowContinue() {
      Continue.alpha = 0f;
      _continueElement.preferredHeight = 0f;
      for (float t = 0f; t <= 1f; t += Time.deltaTime * 2) {
        Continue.alpha = Mathf.Lerp(0, 1, t);
        _continueElement.preferredHeight = Mathf.Lerp(0, 30, t);
        yield return null;
      }
      InitContinue();
    }
  }
}
