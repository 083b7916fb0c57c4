/*
 * Runs the home-screen block for the user's next robot wave: a timed small tip, a big tip that
 * toggles and holds an attack button, guide arrows, and a shine highlight. Both tip panels are
 * created from prefabs the first time they are needed and reused after that. NextWave is read
 * again from user state on each use, so the texts follow the current wave. OnClick opens or closes
 * the big tip, whose button calls OnAttackButtonClick. That method hides tips and arrows and
 * starts the wave through StartWave, sometimes after a quest dialog. Update expires the small tip
 * and closes the big tip when the selection leaves it.
 */
using System.Text;
using Common.Nexus;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class RoboWavesBlock : MonoBehaviour
    {
        public Transform SmallTipParentTransform;
        public Transform BigTipParentTransform;
        public Transform BigTipPosition;
        public GameObject Shine;
        public GameObject ExternalArrow;

        private TipPanelController _smallTip;
        private RobowaveBigTipController _bigTip;
        /// <summary>
        /// Zero means no small-tip timer is running. ShowSmallTip sets it to the current real time
        /// and HideSmallTip clears it.
        /// </summary>
        private float _tipStartTime;
        /// <summary>
        /// The object that was selected when the big tip opened. Update keeps the tip open while
        /// this object, or anything inside the tip, is selected.
        /// </summary>
        private GameObject _tipActivator;
        private const float TipDuration = 5f;
        /// <summary>
        /// An external highlight request set by Shines. UpdateShine ORs it with the state of the
        /// small tip.
        /// </summary>
        private bool _shine;
        /// <summary>
        /// Kept so that a small-tip panel created later still gets the click action.
        /// </summary>
        private System.Action _smallTipAction;

        public void OnDisable()
        {
            HideSmallTip(true);
            if (_bigTip != null)
            {
                _bigTip.gameObject.SetActive(false);
            }
        }

        public void SetSmallTipAction(System.Action onSmallTipClick)
        {
            _smallTipAction = onSmallTipClick;
            if (_smallTip != null)
            {
                _smallTip.SetAction(_smallTipAction);
            }
        }

        public bool Opened
        {
            get { return _bigTip != null && _bigTip.gameObject.activeSelf; }
        }

        public void ShowArrow()
        {
            // Both arrows are cleared first so that only one ends up visible: the one inside the
            // big tip when it is open, otherwise the external one.
            HideArrow();
            if (Opened)
            {
                _bigTip.Arrow.SetActive(true);
            }
            else
            {
                ExternalArrow.SetActive(true);
            }

            HideSmallTip(true);
        }

        public void HideArrow()
        {
            ExternalArrow.SetActive(false);
            if (_bigTip != null)
            {
                _bigTip.Arrow.SetActive(false);
            }
        }

        public static RoboWave NextWave
        {
            get
            {
                var tournamentId = Share.User.NextRoboWave();
                // Returns null when the user has no next wave. The tip, click and attack paths
                // check for this.
                return tournamentId != null ? Share.ConfigCity.Raid.RoboWave(tournamentId.Value) : null;
            }
        }

        public void ShowSmallTip()
        {
            var tipText = CreateSmallTipText();
            if (!string.IsNullOrEmpty(tipText))
            {
                // Each call restarts the five-second timer, even when a tip is already showing.
                _tipStartTime = Time.realtimeSinceStartup;

                if (_smallTip == null)
                {
                    CreateSmallTipPanel();
                }

                // Checked again because creation does nothing when the prefab link is null.
                if (_smallTip != null)
                {
                    _smallTip.UpdateText(tipText);
                }

                UpdateShine();
            }
        }

        private void CreateSmallTipPanel()
        {
            if (_smallTip == null)
            {
                var tipPrefab = Share.PrefabLinks.UiLinks.RobowaveSmallTipPanel;
                if (tipPrefab != null)
                {
                    var tipObject = Instantiate(tipPrefab);
                    _smallTip = tipObject.GetComponent<TipPanelController>();
                    SmallTipParentTransform.gameObject.SetActive(true);
                    _smallTip.transform.SetParent(SmallTipParentTransform, false);
                    // The parent's scale is copied onto the tip text so it matches the block's
                    // scale.
                    _smallTip.TipText.transform.localScale = SmallTipParentTransform.localScale;
                    _smallTip.SetAction(_smallTipAction);
                }
            }
        }

        private string CreateSmallTipText()
        {
            var wave = NextWave;
            if (wave == null)
            {
                return null;
            }

            return "HomeScene.RoboWaveTipReward".Lang(MobsText(), wave.Reward.Gems);
        }

        public void Update()
        {
            // Example: a tip shown at real time 10 is hidden on the first frame after 15. Passing
            // false only clears the text and leaves the object active.
            if (_tipStartTime > 0 && Time.realtimeSinceStartup > _tipStartTime + TipDuration)
            {
                HideSmallTip(false);
            }

            if (Opened)
            {
                var selected = Share.UiEngine.EventSystem.currentSelectedGameObject;
                // Moving the selection anywhere outside the tip and its activator closes the big
                // tip.
                if (selected != _tipActivator &&
                    !_bigTip.gameObject.IsInChildren(selected))
                {
                    _bigTip.gameObject.SetActive(false);
                }
            }
        }

        public void HideSmallTip(bool instant = false)
        {
            _tipStartTime = 0;
            if (_smallTip != null)
            {
                _smallTip.UpdateText(null);
                // A non-instant hide only clears the text. An instant hide also deactivates the
                // panel.
                if (instant)
                {
                    _smallTip.gameObject.SetActive(false);
                }
            }

            UpdateShine();
        }

        public void OnAttackButtonClick()
        {
            HideSmallTip(true);

            if (_bigTip != null)
            {
                _bigTip.gameObject.SetActive(false);

                // If the arrow inside the big tip was showing, the matching arrow on the home
                // scene layer is hidden as well.
                if (_bigTip.Arrow.activeSelf)
                {
                    _bigTip.Arrow.SetActive(false);
                    Share.PrimaryScenes.HomeScene.Layer.HideNoobsArrow();
                }
            }

            var wave = NextWave;
            // The wave with id 200 is fought with WeakBot. Every other wave uses None.
            var setting = wave != null && wave.Id == 200 ? FakeSetting.WeakBot : FakeSetting.None;
            StartWave(setting, null);
        }

        public void StartWave(FakeSetting setting, Dialog? dialog)
        {
            var wave = NextWave;
            if (wave != null)
            {
                // With no dialog supplied, the wave's own StartDialog is used.
                if (dialog == null)
                {
                    dialog = wave.StartDialog;
                }

                System.Action attack = () => { Attack(setting); };
                // A dialog with no items starts the attack at once. Otherwise the quest dialog is
                // shown and the attack runs as its continuation.
                if (dialog.Value.Items == null)
                {
                    attack();
                }
                else
                {
                    Share.PrimaryScenes.QuestDialog.Show(dialog.Value, attack, 4);
                }
            }
        }

        private string MobsText()
        {
            var wave = NextWave;
            var sb = new StringBuilder();
            var first = true;
            // Expects a non-null wave, which its callers check first. Example: two descriptors
            // give "A x3\nB x1", with one line per unit and no trailing newline.
            foreach (var descriptor in wave.Army)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append('\n');
                }

                sb.Append(ShareUtils.DisplayName(ShareUtils.UnitDescription(descriptor)));
                sb.Append(" x").Append(descriptor.Count);
            }

            return sb.ToString();
        }

        public void OnClick()
        {
            if (_smallTip != null)
            {
                _smallTip.gameObject.SetActive(false);
            }

            // Read before HideArrow clears it, so an external arrow that was visible moves into
            // the big tip when the tip opens.
            var noobsArrowShown = ExternalArrow.activeSelf;
            HideArrow();

            if (Opened)
            {
                _bigTip.gameObject.SetActive(false);
            }
            else
            {
                var wave = NextWave;
                if (wave != null && _bigTip == null)
                {
                    CreateBigTipPanel();
                }

                if (_bigTip != null)
                {
                    if (wave != null)
                    {
                        _bigTip.SetTexts(MobsText(), "HomeScene.RoboWaveButton".Lang(wave.Reward.Gems));
                        _bigTip.gameObject.SetActive(true);
                        _bigTip.Arrow.SetActive(noobsArrowShown);
                        _tipActivator = Share.UiEngine.EventSystem.currentSelectedGameObject;
                    }
                    else
                    {
                        // With no next wave, an existing big tip stays closed.
                        _bigTip.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void CreateBigTipPanel()
        {
            if (_bigTip == null)
            {
                var tipPrefab = Share.PrefabLinks.UiLinks.RobowaveBigTipPanel;
                if (tipPrefab != null)
                {
                    var tipObject = Instantiate(tipPrefab);
                    _bigTip = tipObject.GetComponent<RobowaveBigTipController>();
                    _bigTip.transform.SetParent(BigTipParentTransform, false);
                    // Placed as the first sibling so it draws behind the parent's other children.
                    _bigTip.transform.SetAsFirstSibling();
                    _bigTip.SetAction(OnAttackButtonClick);
                }
            }
        }

        private void Attack(FakeSetting fightSetting)
        {
            var wave = NextWave;
            Share.PrimaryScenes.BattleScene.RobotsAttack(fightSetting, wave.Id, wave.Army);
            // The local flag is recorded after the battle scene has been asked to start the
            // attack.
            UserLocalData.Set(PrefKeys.ZorgsAttacked);
        }

        public void Shines(bool on)
        {
            _shine = on;
            UpdateShine();
        }

        private void UpdateShine()
        {
            // && binds tighter than ||, so the shine is on when requested or when the small tip is
            // open and active.
            Shine.SetActive(_shine || _smallTip != null && _smallTip.Opened && _smallTip.gameObject.activeSelf);
        }
    }
}
