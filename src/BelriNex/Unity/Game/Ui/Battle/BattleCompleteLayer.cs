/*
 * Shows the battle result screen: victory or defeat art and sound, counted-up damage and
 * resources, rating or clan war points, the league bonus and an optional wall post toggle. Setup
 * fills everything and starts the win or lose image load. The Active setter refuses activation
 * until that load callback has run. Closing is allowed only after the client raises
 * BattleReleased, which enables the background button and closes at once if close was already
 * pressed. TextsFiller, driven from Update, counts the numbers up from zero to their final values.
 */
using System;
using JetBrains.Annotations;
using BelriNex.Model.Battle;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Localization;
using Unity.Social;
using Unity.Utils.UiGraphics;
using Unity.Utils;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Battle {
public class BattleCompleteLayer : BattleCompleteLayerBase {
    /// <summary>
    /// Colour of the rating text on defeat; it is white on victory.
    /// </summary>
    private static readonly Color RatingDefeatColor = new Color(0.9764706f, 0.30588236f, 0.21960784f, 1);

    // --- Assigned in inspector ---
    public Image ResultImageL;
    public Image ResultImageR;

    public TextMeshProUGUI ResultLabel;

    public Image ShapesLeft;
    public Image ShapesRight;

    public TextMeshProUGUI GainGold;
    public TextMeshProUGUI GainSteam;

    public TextMeshProUGUI RatingChange;
    public TextMeshProUGUI ClanWarPoints;

    public TextMeshProUGUI DamageValue100;

    public GameObject ReceivedBlock;
    public GameObject NothingInClanWarBlock;
        
    public GameObject RatingBlock;
    public GameObject ClanWarPointsBlock;

    public GameObject LeagueBonus;
    public LeagueIcon LeagueIcon;
    public TextMeshProUGUI BonusPercent;
    public ResourceAmount BonusGold;
    public ResourceAmount BonusSteam;

    public Button BackgroundButton;

    public SocnetWallpostToggle WallPostChecker;

    public GameObject TutorialArrow;
    public UiParticleSystem VictoryShineParticles;
    // --- Assigned in inspector ---

    private TextsFiller _textsFiller;
    /// <summary>
    /// Set by the image load callback and cleared on each Setup and on leaving the scene stack.
    /// </summary>
    private bool _allImageLoaded;

    public override bool Active {
        get { return base.Active; }
        set {
            // Activation is ignored until the images are loaded; deactivation always goes through.
            if (value && !_allImageLoaded) {
                return;
            }

            base.Active = value;
        }
    }

    public override void Setup(Model.Battle.Battle battle) {
        base.Setup(battle);

        BackgroundButton.enabled = false;
        // Subscribed on each Setup and removed when the layer deactivates.
        Share.Client.BattleReleased += BattleReleased;
        TutorialArrow.SetActive(QuestsUtils.InTutorial());

        // Built once and reused for later battles, because it only holds references to the same
        // labels.
        if (_textsFiller == null) {
            _textsFiller = new TextsFiller {
                Damage = Damage,
                DamageValue100 = DamageValue100,

                GainGold = GainGold,
                GainSteam = GainSteam,

                RatingBlock = RatingBlock,
                RatingChange = RatingChange,

                ClanWarPoints = ClanWarPoints,
                ClanWarPointsBlock = ClanWarPointsBlock,
            };
        }

        // Any star counts as a victory.
        var battleOk = battle.Summary.Stars > 0;
        RatingChange.color = !battleOk ? RatingDefeatColor : Color.white;

        ResultLabel.text = !battleOk ? "BattleComplete.Defeated".Lang() : "BattleComplete.Victory".Lang();
        (!battleOk ? AudioSounds.Loose : AudioSounds.Victory).Play();
        _allImageLoaded = false;
        Share.ImageManager.LoadWinLoseImages(battleOk, ResultImageL, ResultImageR, ShapesLeft, ShapesRight, VictoryShineParticles, () => {
            // s/fix cases, when the panel just refuse to open
            _allImageLoaded = true;
            Active = true;
        });

        _textsFiller.Setup(battle);

        VictoryShineParticles.gameObject.SetActive(battleOk);

        // A war battle with no stars shows the nothing-gained block instead of the received block.
        if (battle.War && battle.Summary.Stars == 0) {
            NothingInClanWarBlock.SetActive(true);
            ReceivedBlock.SetActive(false);
        } else {
            NothingInClanWarBlock.SetActive(false);
            ReceivedBlock.SetActive(true);
        }

        var showLeagueBonus = battleOk && battle.Summary.LeagueBonus.Gold > 0;
        LeagueBonus.SetActive(showLeagueBonus);
 
        if (LeagueBonus) {
            LeagueIcon.SetLeague(Share.User.League);
            // Integer math: 1 star gives 33, 2 stars give 66 and 3 stars give 100 percent.
            BonusPercent.text = "BattleComplete.Bonus".Lang(battle.Summary.Stars * 100 / 3);
            BonusGold.SetAmount((int)battle.Summary.LeagueBonus.Gold, true);
            BonusSteam.SetAmount((int)battle.Summary.LeagueBonus.Steam, true);
        }

        // The wall post toggle is offered only outside the tutorial, after a victory, and when
        // wall posts are possible.
        if (!QuestsUtils.InTutorial() && battle.Summary.Stars > 0 && SocnetUtils.CanWallPost) {
            WallPostChecker.gameObject.SetActive(true);
            WallPostChecker.ShareType = SocnetUtils.WallpostShareType.BattleWin;
        } else {
            WallPostChecker.gameObject.SetActive(false);
        }
    }

    protected override void AnimationOnEnable() {
        
    }

    [UsedImplicitly]
    public void Update() {
        if (_textsFiller != null) {
            _textsFiller.Update();
        }
    }

    [UsedImplicitly]
    public void PlayStarSound(int starIndex) {
        // Sounds play only if that star is active. Indices 1 and 2 have their own sounds; every
        // other index uses the default sound.
        var star = Stars.transform.GetChild(starIndex);
        if (star != null && star.gameObject.activeSelf) {
            switch (starIndex) {
                case 1: AudioSounds.BattleCompleteStarAnimation2.Play(); break;
                case 2: AudioSounds.BattleCompleteStarAnimation3.Play(); break;
                default: AudioSounds.BattleCompleteStarAnimation.Play(); break;
            }
        }
    }

    protected override void ActiveChanged(bool value) {
        base.ActiveChanged(value);

        if (value) {
            Share.SoundManager.StopMusic();
        } else {
            Share.Client.BattleReleased -= BattleReleased;
            // Posts only if the toggle was shown and is on, then hides the toggle so the same
            // victory is not posted on a later deactivation.
            if (WallPostChecker.gameObject.activeSelf && WallPostChecker.IsOn) {
                SocnetUtils.DoWallPostPveBattleVictory();
                WallPostChecker.gameObject.SetActive(false);
            }
        }
    }

    protected override void OnExitSceneStack() {
        base.OnExitSceneStack();

        // The images are unloaded and the flag reset, so a later activation waits for the next
        // load.
        ClearLoadedImages();
        _allImageLoaded = false;
    }

    private void ClearLoadedImages() {
        Share.ImageManager.UnloadSpritesFromImages(new[] { ResultImageL, ResultImageR });
        Share.ImageManager.UnloadSpriteFromImage(ShapesLeft, false);
        Share.ImageManager.UnloadSpriteFromImage(ShapesRight, false);
        Share.ImageManager.UnloadFromGraphic(VictoryShineParticles);
    }

    public override bool CanClose() {
        // In the editor the layer can always close; otherwise only after BattleReleased has
        // enabled the background button.
        return Share.IsEditor || BackgroundButton.enabled;
    }

    private void BattleReleased() {
        BackgroundButton.enabled = true;
        // A close pressed before the battle was released is carried out here.
        if (ClosePressed) {
            OnCloseClick();
        }
    }

    private class TextsFiller {
        public TextMeshProUGUI Damage;
        public TextMeshProUGUI DamageValue100;

        public TextMeshProUGUI GainGold;
        public TextMeshProUGUI GainSteam;

        public GameObject RatingBlock;
        public TextMeshProUGUI RatingChange;

        public TextMeshProUGUI ClanWarPoints;
        public GameObject ClanWarPointsBlock;

        private TextMeshProUGUI _currentDamageLabel;

        private int _damageMaxValue;

        private int _goldMaxValue;
        private int _steamMaxValue;

        private int _ratingMaxValue;
        private int _clanWarPointsMaxValue;

        private const float AnimationTime = 0.8f;
        private float _animationStartTime;

        public void Setup(Model.Battle.Battle battle) {
            // Exactly 100 damage uses the separate 100-percent label, and the other label is
            // hidden.
            var special = battle.Summary.Damage == 100;
            DamageValue100.gameObject.SetActive(special);
            Damage.gameObject.SetActive(!special);
            // Chosen before ClearTexts, which writes to this label.
            _currentDamageLabel = special ? DamageValue100 : Damage;

            if (battle.War) {
                RatingBlock.SetActive(false);
                ClanWarPointsBlock.SetActive(true);
            } else {
                ClanWarPointsBlock.SetActive(false);
                // Outside war, the rating block shows only for a non-zero change.
                RatingBlock.SetActive(battle.Summary.AttackerRatingChange != 0);
            }

            ClearTexts();
            _damageMaxValue = battle.Summary.Damage;

            _goldMaxValue = (int)battle.Summary.Resources.Gold;
            _steamMaxValue = (int)battle.Summary.Resources.Steam;

            _ratingMaxValue = battle.Summary.AttackerRatingChange;

            // Integer math: 500 points with a Key of 5000 gives 500 * 5000 / 10000 = 250.
            _clanWarPointsMaxValue = battle.ClanWarPoints * Share.ConfigCity.Raid.ClanWarRewardPoints[battle.Summary.Stars].Key / 10000;

            // Counting starts 0.7 s after setup and lasts AnimationTime.
            _animationStartTime = Time.time + 0.7f;
        }

        public void Update() {
            // A start time of 0 means finished or never set up. At 0.4 s into the count t is 0.5,
            // so 200 gold shows as 100. After 0.8 s every value jumps to its exact total and
            // counting stops.
            if (_animationStartTime > 0 && Time.time >= _animationStartTime) {
                if (Time.time >= _animationStartTime + AnimationTime) {
                    SetAllToMax();
                    _animationStartTime = 0;
                } else {
                    SetAllToPercent((Time.time - _animationStartTime) / AnimationTime);
                }
            }
        }

        private void SetAllToPercent(float t) {
            // The int cast truncates, so intermediate values round toward zero.
            GainGold.text = ((int)(_goldMaxValue * t)).ToStringWithSpaces();
            GainSteam.text = ((int)(_steamMaxValue * t)).ToStringWithSpaces();
            _currentDamageLabel.text = (int)(_damageMaxValue * t) + "%";

            // The rating and clan war labels update only when their blocks were activated in
            // Setup.
            if (RatingBlock.activeSelf) {
                RatingChange.text = ((int)(_ratingMaxValue * t)).ToString("+#;-#;0");
            }
            if (ClanWarPointsBlock.activeSelf) {
                ClanWarPoints.text = ((int)(_clanWarPointsMaxValue * t)).ToString("+#;-#;0");
            }
        }

        private void SetAllToMax() {
            GainGold.text = _goldMaxValue.ToStringWithSpaces();
            GainSteam.text = _steamMaxValue.ToStringWithSpaces();
            _currentDamageLabel.text = _damageMaxValue + "%";

            if (RatingBlock.activeSelf) {
                RatingChange.text = _ratingMaxValue.ToString("+#;-#;0");
            }
            if (ClanWarPointsBlock.activeSelf) {
                ClanWarPoints.text = _clanWarPointsMaxValue.ToString("+#;-#;0");
            }
        }

        private void ClearTexts() {
            GainGold.text = string.Empty;
            GainSteam.text = string.Empty;
            _currentDamageLabel.text = string.Empty;

            RatingChange.text = string.Empty;
            ClanWarPoints.text = string.Empty;
        }
    }
}
}
