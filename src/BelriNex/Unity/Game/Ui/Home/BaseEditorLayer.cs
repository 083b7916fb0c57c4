using System;
using System.Collections.Generic;
using System.Linq;
using Common.Nexus;
using BelriNex.Model;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using UnityEngine;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using static global::Unity.Utils.PoolManager;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class BaseEditorLayer : UiLayerBase
    {
        public TMPro.TextMeshProUGUI RemoveModeText;
        public RectTransform ControlsPanel;
        public RectTransform InventoryContent;
        public GameObject InventoryObject;
        public InventoryItemPanel InventoryItemSample;
        public GameObject MoveButtons;
        public BaseEditorActionButtons ActionButtons;
        public GameObject ResetCamera;
        public RectTransform ControlsArrow;
        public GameObject InventoryTip;
        /// <summary>
        /// Decides which way OnOpenControls slides the panel on its next call; it flips on every
        /// call.
        /// </summary>
        bool _closed = false;

        /// <summary>
        /// The key packs DescriptionId above bit 16 and Level in the low 16 bits; the value is how
        /// many such buildings sit in the inventory.
        /// </summary>
        readonly Dictionary<int /*id, level*/, int /*count*/> _items = new Dictionary<int, int>();

        System.Action _removeAll;
        System.Action _apply;
        System.Action _later;
        System.Action _copyBase;
        System.Action _focusLost;
        System.Action<bool> _enableMoveBase;
        InventoryItemPanel.OnInventoryBuilding _onBuildingClick;
        InventoryItemPanel.OnInventoryBuilding _onBuildingDrag;
        PoolOne _inventoryItemPool;

        public bool RemoveMode { get; private set; }
        public bool WallLineBuildMode { get; set; }
        protected override bool HaveCloseAnimation { get { return false; } }

        internal void Init(System.Action removeAll, System.Action apply, System.Action focusLost, System.Action later, System.Action copyBase, System.Action<bool> enableMoveBase,
            InventoryItemPanel.OnInventoryBuilding onBuildingClick, InventoryItemPanel.OnInventoryBuilding onBuildingDrag)
        {
            _removeAll = removeAll;
            _apply = apply;
            _later = later;
            _focusLost = focusLost;
            _copyBase = copyBase;
            _enableMoveBase = enableMoveBase;

            _onBuildingClick = onBuildingClick;
            _onBuildingDrag = onBuildingDrag;

            // The sample is hidden so the template never appears as a row; the pool is built from
            // this sample.
            InventoryItemSample.gameObject.SetActive(false);
            _inventoryItemPool = Share.Pools.UiPool.CreatePool(InventoryItemSample.gameObject, 10);
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);

            // Each activation starts with remove mode off. Hotkeys are registered with this
            // gameObject as their owner, so a single RemoveAllForLayer call drops them all on
            // deactivation.
            if (value)
            {
                RemoveMode = false;
                UpdateRemoveModeText();
                Share.Hotkeys.AddListenerKeyDown(KeyCode.I, OnKeys, gameObject);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.R, OnResetCamera, gameObject);
                Share.Hotkeys.AddListenerKeyDown(KeyCode.Delete, OnKeys, gameObject);
            }
            else
            {
                Share.Hotkeys.RemoveAllForLayer(gameObject);
            }
        }

        /// <summary>
        /// The focus-lost callback runs on every focus change, whether focus is gained or lost;
        /// OnApplicationPause likewise runs it on every pause change.
        /// </summary>
        public void OnApplicationFocus(bool focused)
        {
            if (_focusLost != null)
            {
                _focusLost();
            }
        }

        public void OnApplicationPause(bool paused)
        {
            if (_focusLost != null)
            {
                _focusLost();
            }
        }

        public void OnOpenControls()
        {
            // Converts the panel width to world units. For example, a width of 400 at scale 0.5
            // gives 200: the first call moves the panel right by 200 with arrow x scale 1, and the
            // next moves it left by 200 with the arrow flipped to -1.
            float width = ControlsPanel.GetWidth() * ControlsPanel.lossyScale.y;
            width = _closed ? -width : width;
            ControlsArrow.localScale = new Vector3((width > 0) ? 1 : -1, 1, 1);
            var tr = ControlsPanel.RectTransform();
            tr.position += new Vector3(width, 0, 0);

            _closed = !_closed;
        }

        public InventoryItemPanel InventoryItem(Transform parent, int index)
        {
            InventoryItemPanel ret;
            // Rows already under the parent are reused by position; only indices past the last
            // child take a fresh row from the pool.
            if (index < parent.childCount)
            {
                ret = parent.GetChild(index).GetComponent<InventoryItemPanel>();
            }
            else
            {
                ret = _inventoryItemPool.GetFromPool(3).GetComponent<InventoryItemPanel>();
                ret.gameObject.transform.SetParent(parent, false);
            }

            return ret;
        }

        public void UpdateInventory(IEnumerable<Building> left)
        {
            _items.Clear();
            foreach (var item in left)
            {
                // For example, DescriptionId 5 at Level 3 gives 5 << 16 | 3 = 327683, and the
                // decoding below yields 327683 >> 16 = 5 and 327683 & 0xFFFF = 3. Sorting by this
                // key orders rows by type id and then by level, as long as Level fits in 16 bits.
                int key = item.DescriptionId << 16 | item.Level;
                _items.Increase(key, 1);
            }

            int count = 0;
            var sorted = _items.OrderBy(i => i.Key);
            foreach (var item in sorted)
            {
                int typeId = item.Key;
                // count advances once per group, so the row at position n shows the nth smallest
                // key.
                var inventoryItem = InventoryItem(InventoryContent, count++);
                inventoryItem.Set(typeId >> 16, typeId & 0xFFFF, item.Value, _onBuildingClick, _onBuildingDrag);
            }

            // Receives count, the number of rows filled in this pass, so rows beyond the current
            // groups are handled by the pool.
            Share.Pools.UiPool.TailChildrenToPool(InventoryContent, count);
            {
                var p = InventoryContent.gameObject.FindComponentInParents<InventoryPanel>();
                if (p != null)
                {
                    // Clears the enclosing InventoryPanel's dragged element after the rows are
                    // rebuilt; if there is no such panel, only a warning is logged.
                    p.DrggableElement = null;
                }
                else
                {
                    Debug.LogWarningFormat(InventoryContent.gameObject, "Undefiend InventoryPanel at {0}", InventoryContent.gameObject.FullName());
                }
            }
        }

        public void UpdateInventoryItemCount(Building building, int count)
        {
            // Updates only the first row with the same type and level; if no row matches, nothing
            // changes.
            for (int i = 0; i < InventoryContent.childCount; i++)
            {
                InventoryItemPanel item = InventoryContent.GetChild(i).GetComponent<InventoryItemPanel>();
                if (item.BuildingDescriptionId == building.DescriptionId && item.BuildingLevel == building.Level)
                {
                    item.UpdateCount(count);
                    break;
                }
            }
        }

        public void Update()
        {
            ResetCamera.SetActive(CameraUtilsEx.RotatedAndNotTutorial);
            // The tip shows only outside wall-line mode, with the inventory visible and non-empty
            // and no action button showing; SetActive runs only when this value changes.
            bool wasInventory = !WallLineBuildMode && InventoryObject.activeSelf && InventoryContent.childCount > 0 && !ActionButtons.HasActions();
            if (wasInventory != InventoryTip.activeSelf)
            {
                InventoryTip.SetActive(wasInventory);
            }
        }

        public void OnRemoveAll()
        {
            // The remove-all callback runs only if the player confirms the dialog.
            MessageBoxLayer.ShowConfirmationDialog("EditMode.Confirm.Remove".Lang(), _removeAll);
        }

        public void OnRemoveMode()
        {
            // Remove mode flips on each call and is reset to off whenever the layer becomes
            // active.
            RemoveMode = !RemoveMode;
            UpdateRemoveModeText();
        }

        void UpdateRemoveModeText()
        {
            RemoveModeText.text = (RemoveMode ? "EditMode.RemoveModeOn" : "EditMode.RemoveModeOff").Lang();
        }

        public void OnMove()
        {
            // Move mode hides the controls and inventory and shows the move buttons; OnMoveOk
            // reverses each of these steps.
            _enableMoveBase(true);
            MoveButtons.SetActive(true);
            ControlsPanel.gameObject.SetActive(false);
            InventoryObject.SetActive(false);
        }

        public void OnAsBase()
        {
            _copyBase();
        }

        public void OnApply()
        {
            _apply();
        }

        public void OnLater()
        {
            _later();
        }

        public void OnCancel()
        {
            MessageBoxLayer.ShowConfirmationDialog("EditMode.Confirm.Cancel".Lang(), _copyBase);
        }

        public void OnMoveOk()
        {
            _enableMoveBase(false);
            MoveButtons.SetActive(false);
            ControlsPanel.gameObject.SetActive(true);
            InventoryObject.SetActive(true);
        }

        public void OnResetCamera()
        {
            CameraUtilsEx.ToDefault();
        }

        public void Clear()
        {
            _items.Clear();
            Share.Pools.UiPool.TailChildrenToPool(InventoryContent);
            Share.Pools.UiPool.Clear(InventoryItemSample.gameObject, true);
        }

        bool OnKeys(KeyCode key)
        {
            // Returns true only when a visible, enabled button handled the key.
            if (key == KeyCode.I)
            {
                return ActionButtons.DoActionIfEnabled(BuildingActionType.Info);
            }
            else if (key == KeyCode.Delete)
            {
                // The short-circuit || means RemoveObstacle is tried only when EditorDelete is
                // hidden or disabled.
                return ActionButtons.DoActionIfEnabled(BuildingActionType.EditorDelete)
                       || ActionButtons.DoActionIfEnabled(BuildingActionType.RemoveObstacle);
            }
            else
            {
                Debug.LogWarning("[BaseEditorLayer] Unknown key=" + key);
            }

            return false;
        }
    }
}
