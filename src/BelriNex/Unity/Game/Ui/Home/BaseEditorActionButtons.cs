/*
 * Holds the base editor's per-building action buttons, indexed by action type, and raises
 * OnBuildingAction when one is clicked or triggered through DoActionIfEnabled. Awake builds the
 * index and hides every assigned button. To refresh the set, a caller runs StartFullUpdate, then
 * ShowAction or ShowImmediate for each available action, then DoneFullUpdate. DoneFullUpdate hides
 * each button not shown in between, using a bit mask of shown action types, and the animator's
 * Show flag follows whether any action was shown. Update re-evaluates button costs at most once
 * per real-time second.
 */
using Common.Nexus;
using BelriNex.Model.Types;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BaseEditorActionButtons : MonoBehaviour
    {
        public Animator ButtonsAnimator;
        public SelectionButtonScript InfoButton;
        public SelectionButtonScript SelectLineButton;
        public SelectionButtonScript RotateLineButton;
        public SelectionButtonScript RotateButton;
        public SelectionButtonScript DeleteButton;
        public SelectionButtonScript RemoveObstacle;
        public SelectionButtonScript ImmediateButton;
        public SelectionButtonScript XBowButton;
        public GameObject WallLineBuildTip;

        public event BuildingAction OnBuildingAction;

        /// <summary>
        /// Indexed by (int)BuildingActionType and sized in Awake to the enum's map size; slots for
        /// actions whose button is unassigned stay null.
        /// </summary>
        SelectionButtonScript[] _buttons;

        /// <summary>
        /// Supplies the current gem price of the Immediate action; Update polls it while that
        /// button is visible.
        /// </summary>
        System.Func<int> _immediateCostFunc;

        float _lastUpdate = 0;

        /// <summary>
        /// Bit n set means the action whose value is n was shown since the last StartFullUpdate, so
        /// a long covers values 0 to 63; for example, showing Info and Rotate sets (1L &lt;&lt;
        /// (int)Info) | (1L &lt;&lt; (int)Rotate).
        /// </summary>
        long _enabledActionsMask;

        public void HideAllActions()
        {
            // The hide animation is requested only if at least one button was actually visible, so
            // repeated calls don't retrigger it.
            bool wasEnabled = false;
            foreach (var item in _buttons)
            {
                if (item != null)
                {
                    if (item.gameObject.activeSelf)
                    {
                        wasEnabled = true;
                        item.gameObject.SetActive(false);
                    }
                }
            }

            if (wasEnabled)
            {
                UpdateAnimation(false);
            }

            WallLineBuildTip.SetActive(false);
        }

        public void StartFullUpdate()
        {
            // Clearing the mask makes DoneFullUpdate treat every action that is not shown again
            // before it as disabled.
            _enabledActionsMask = 0;
            _immediateCostFunc = null;
            WallLineBuildTip.SetActive(false);
        }

        public void DoneFullUpdate()
        {
            var buttons = EnumUtils.Values<BuildingActionType>();
            foreach (var item in buttons)
            {
                // Actions left out of this pass are hidden; buttons already shown stay as they
                // are.
                bool isEnabled = (_enabledActionsMask & (1L << (int)item)) != 0;
                if (!isEnabled)
                {
                    SelectionButtonScript btn = _buttons[(int)item];
                    if (btn != null && btn.gameObject.activeSelf)
                    {
                        btn.gameObject.SetActive(false);
                    }
                }
            }

            // Show is true only when at least one action was shown in this pass.
            UpdateAnimation(_enabledActionsMask != 0);
        }

        public bool HasActions()
        {
            foreach (var item in _buttons)
            {
                if (item != null)
                {
                    if (item.gameObject.activeSelf)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void ShowWallLineBuildTip()
        {
            WallLineBuildTip.SetActive(true);
        }

        void UpdateAnimation(bool haveButtons)
        {
            // Animator parameters are set only while this object is active in the hierarchy;
            // otherwise the call is skipped.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            ButtonsAnimator.SetBool("Show", haveButtons);
        }

        public SelectionButtonScript ShowAction(BuildingActionType action, Sprite icon = null)
        {
            // Recording the bit keeps this button visible through a pending DoneFullUpdate.
            _enabledActionsMask |= 1L << (int)action;

            SelectionButtonScript actionButton = _buttons[(int)action];
            if (!actionButton.gameObject.activeSelf)
            {
                actionButton.gameObject.SetActive(true);
            }

            if (icon != null)
            {
                actionButton.Icon.sprite = icon;
            }

            UpdateAnimation(true);

            return actionButton;
        }

        public SelectionButtonScript ShowAction(BuildingActionType action, Cost cost, Sprite icon = null)
        {
            SelectionButtonScript actionButton = ShowAction(action, icon);
            actionButton.Cost.Set(cost);
            return actionButton;
        }

        public void ShowImmediate(System.Func<int> immediateFunc)
        {
            SelectionButtonScript button = ShowAction(BuildingActionType.Immediate);
            _immediateCostFunc = immediateFunc;
            // The price is read once here; after that, Update refreshes it every second through
            // the stored function.
            button.Cost.Set(ResourceId.Gems, immediateFunc(), false);
        }

        protected void Awake()
        {
            _buttons = new SelectionButtonScript[EnumUtils.MapSize<BuildingActionType>()];
            AddButton(BuildingActionType.Info, InfoButton);
            AddButton(BuildingActionType.SelectLine, SelectLineButton);
            AddButton(BuildingActionType.RotateLine, RotateLineButton);
            AddButton(BuildingActionType.Rotate, RotateButton);
            AddButton(BuildingActionType.XBowMode, XBowButton);
            AddButton(BuildingActionType.EditorDelete, DeleteButton);
            AddButton(BuildingActionType.RemoveObstacle, RemoveObstacle);
            AddButton(BuildingActionType.Immediate, ImmediateButton);
        }

        protected void Update()
        {
            // Uses real time, so the once-per-second throttle is unaffected by Time.timeScale.
            if (Time.realtimeSinceStartup - _lastUpdate > 1)
            {
                _lastUpdate = Time.realtimeSinceStartup;

                if (ImmediateButton.gameObject.activeSelf)
                {
                    _buttons[(int)BuildingActionType.Immediate].Cost.SetAmount(_immediateCostFunc());
                }

                for (int i = 0; i < _buttons.Length; i++)
                {
                    if (_buttons[i] != null)
                    {
                        if (_buttons[i].gameObject.activeSelf)
                        {
                            // Each visible button re-checks its cost, including the Immediate
                            // price just refreshed above.
                            _buttons[i].CheckCost();
                        }
                    }
                }
            }
        }

        public bool DoActionIfEnabled(BuildingActionType action)
        {
            SelectionButtonScript button = _buttons[(int)action];
            // Shortcuts come through here, so a hidden or disabled button cannot fire its action;
            // the return value tells the caller whether the action ran.
            if (!button.gameObject.activeSelf || !button.Enabled)
            {
                return false;
            }

            OnButtonActionClick(action);
            return true;
        }

        void AddButton(BuildingActionType act, SelectionButtonScript btn)
        {
            if (btn == null)
            {
                // A missing button is logged and its slot is left null; the loops that skip null
                // slots tolerate this.
                Debug.LogErrorFormat("[BaseEditorActionButtons] Button not assigned for {0}", act);
                return;
            }

            // The lambda captures act, so each button reports its own action type to
            // OnButtonActionClick.
            btn.Button.onClick.AddListener(() => OnButtonActionClick(act));
            _buttons[(int)act] = btn;
            btn.gameObject.SetActive(false);
        }

        void OnButtonActionClick(BuildingActionType act)
        {
            if (OnBuildingAction != null)
            {
                OnBuildingAction(act);
            }
        }
    }
}
