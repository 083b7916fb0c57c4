/*
 * Shows the screen that chooses between PVP and PVE. Init stores the three callbacks and captures
 * the image and background colors that StopWaitAnimation later restores. StartWaitAnimation
 * activates the layer, hides the content and runs a fade coroutine, and while Waiting every click
 * handler returns early. Each activation refreshes the rating, match cost, shield, explored
 * percentage and tutorial arrows.
 */
using System; using System.Collections;
using UnityEngine; using UnityEngine.UI; using TMPro;
using BelriNex.Model.Config;
using BelriNex.Model.User; using BelriNex.Model.Clan; using BelriNex.Model.Types;
using Unity.GameEngine; 
namespace BelriNex.Unity.Game.Ui.Pve {
public class PveSelectLayer : UiLayerBase {
    #region variables
    public Image BlackBackground;
    public RawImage Image;
    public GameObject Content;
    public TextMeshProUGUI Rating;
    public TextMeshProUGUI PveProgress;
    public ResourceAmount MatchCost;
    public ShieldLayoutController Shield;
    public Button PvpButton;
    public WindowHeader Header;
    public GameObject TutorialArrowPve;
    public GameObject TutorialArrowPvp;

    private Action _onChoisePve;
    private Action _onChoisePvp;
    private Action _onGoHome;
    private Color _baseBgColor;
    private Color _baseImageColor;

    /// <summary>
    /// Arrow requests from ShowNoobsArrows; cleared on deactivation, so they must be requested
    /// again for the next showing.
    /// </summary>
    protected Boolean ArrowPve;
    protected Boolean ArrowPvp;
    #endregion

    #region Properties
    public Boolean Waiting { get; private set; }
    #endregion

    #region Public Members
    public void Init(Action onChoisePvp, Action onChoisePve, Action onGoHome)  {
        _onChoisePvp = onChoisePvp;
        _onChoisePve = onChoisePve;
        _onGoHome = onGoHome;
        if (Header != null) Header.SetClose(OnClose);
        _baseImageColor = Image.color;
        if (BlackBackground != null)  {
            _baseBgColor = BlackBackground.color;
            BlackBackground.enabled = false;
        }
    }

    public void StartWaitAnimation()  {
        Active = true;
        Waiting = true;
        if (Content != null) Content.SetActive(false);
        StartCoroutine(DoAnimate());
    }

    /// <summary>
    /// Restores the visuals that DoAnimate changed, and stops it partway if it is still running.
    /// </summary>
    public void StopWaitAnimation()  {
        Waiting = false;
        if (BlackBackground != null) BlackBackground.enabled = false;
        Image.enabled = true;
        Image.color = _baseImageColor;
        if (Content != null) Content.SetActive(true);
        StopAllCoroutines();
    }

    public void OnClose()  {
        if (Waiting) return;
        // Home is unavailable during the tutorial.
        if (!QuestsUtils.InTutorial()) _onGoHome();
    }

    public void OnPvp()  {
        if (Waiting) return;
        _onChoisePvp();
    }

    public virtual void OnPve()  {
        if (Waiting) return;
        StatisticUtils.ExploreSky();
        if (_onChoisePve != null) _onChoisePve();
    }
    #endregion
    #region Scene
    protected override void ActiveChanged(bool value) 
    {
        base.ActiveChanged(value);
        if (value)
        {
            var inTutorial = QuestsUtils.InTutorial();
            // PVP stays disabled during the tutorial.
            PvpButton.interactable = !inTutorial;

            UpdateArrows();

            if (Rating != null) Rating.text = Share.User.Rating.ToString();

            this.MatchCost.SetAmount(
                Share.ConfigCity.Raid.AttackCost(BuildingsUtils.HqLevel(Share.City.Buildings)).Value);

            if (Shield != null) 
            {
                // The shield is hidden once its expiry time is not later than the city's current
                // time.
                if (Share.User.Shield <= Share.City.Now) {
                    Shield.gameObject.SetActive(false);
                }
                else {
                    Shield.gameObject.SetActive(true);
                    Shield.Set();
                }
            }

            var revealed = PveUtils.RevealedPercent();
            if (PveProgress != null) {
                PveProgress.text = revealed + "%";
            }
        }
        else {
            ArrowPve = false;
            ArrowPvp = false;
        }
    }

    #endregion

    #region Private Members 
    /// <summary>
    /// The black background fades in linearly over 0.6 s. The coroutine then waits, frame by frame,
    /// until the image has a texture. After that the image color rises with the square of the
    /// progress over 0.4 s, so at 0.2 s it is 0.25 of the base color, alpha included.
    /// </summary>
    private IEnumerator DoAnimate() 
    {
        Image.enabled = false;
        var startTime = Time.time;

        if (BlackBackground != null) 
        {
            BlackBackground.enabled = true;
            while (true) {
                var percent = Mathf.Clamp01((Time.time - startTime) / 0.6f);
                var c = _baseBgColor; c.a *= percent; BlackBackground.color = c;
                // The break comes after the write at percent 1, so the final color is exactly the
                // base color.
                if (percent >= 1) break;
                yield return null;
            }
        }

        while (Image.texture == null) {
            yield return null;
        }
        Image.enabled = true;
        startTime = Time.time;
        while (true)
        {
            var percent = Mathf.Clamp01((Time.time - startTime) / 0.4f);
            var c = (_baseImageColor * (percent * percent)); Image.color = c;
            if (percent >= 1) break;
            yield return null;
        }
    }

    /// <summary>
    /// Applied at once if the layer is active; otherwise ActiveChanged applies it on the next
    /// activation.
    /// </summary>
    public void ShowNoobsArrows(Boolean pvp, Boolean pve) {
        ArrowPve = pve;
        ArrowPvp = pvp;
        if (Active) UpdateArrows();
    }

    private void UpdateArrows() {
        // The PVE arrow is also forced on throughout the tutorial.
        if (TutorialArrowPve != null) TutorialArrowPve.SetActive(ArrowPve || QuestsUtils.InTutorial());
        if (TutorialArrowPvp != null) TutorialArrowPvp.SetActive(ArrowPvp);
    }
    #endregion
}}
