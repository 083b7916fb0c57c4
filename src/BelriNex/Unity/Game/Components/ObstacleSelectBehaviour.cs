/*
 * Reacts to selection-state changes on an obstacle. Moving from None to Ok spawns a falling-rocks
 * object, switches on the effect objects and runs a WiggleBehaviour if present. Returning to None
 * switches the effects off. Rocks and effects are limited to once per second, but the wiggle is
 * not.
 */
using BelriNex.Unity.Game.BuildingGameObject;
using BelriNex.Unity.Game.Ui.Pve.OnClickBehaviours;
using UnityEngine;

namespace BelriNex.Unity.Game.Components
{
    public class ObstacleSelectBehaviour : MonoBehaviour, IBuildingHighlight
    {
        public GameObject RocksFollingPrefab;
        public GameObject[] Effects;
        private SelectionState _state;
        /// <summary>
        /// Starts at 0, so the first selection shows rocks only once Time.time has reached one
        /// second.
        /// </summary>
        private float _lastTimeRocked;

        public SelectionState State
        {
            get { return _state; }
            set
            {
                // Assigning the current state again does nothing.
                if (value != _state)
                {
                    // Effects start only on the move from None to Ok, not when entering Ok from
                    // any other state.
                    if (_state == SelectionState.None && value == SelectionState.Ok)
                    {
                        StartShowingActions();
                    }
                    if (value == SelectionState.None)
                    {
                        EnableEffects(false);
                    }
                    _state = value;
                }
            }
        }

        private void StartShowingActions()
        {
            // Within a second of the last rocks spawn, the effects are not re-enabled either.
            if (Time.time - _lastTimeRocked >= 1.0f)
            {
                ShowRocksFolling();
                EnableEffects(true);
                _lastTimeRocked = Time.time;
            }
           var wiggle = GetComponent< WiggleBehaviour>();
            if (wiggle != null)
            {
                wiggle.Run(null);
            }
        }

        private void EnableEffects(bool b)
        {
            if (Effects != null)
            {
                for (int i = 0; i < Effects.Length; ++i)
                {
                    // Each entry must be non-null; only the array itself is checked.
                    Effects[i].SetActive(b);
                }
            }
        }

        private void ShowRocksFolling()
        {
            // Falls back to a fresh Instantiate when there are no pools or no home pool. The
            // spawned object copies this obstacle's world position and rotation.
            var item = Share.Pools == null || Share.Pools.HomePool == null ? Instantiate(RocksFollingPrefab) : Share.Pools.HomePool.GetFromPool(RocksFollingPrefab);
            item.transform.position = transform.position;
            item.transform.rotation = transform.rotation;
        }
    }
}
