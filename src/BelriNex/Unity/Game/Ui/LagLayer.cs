/*
 * Keeps one lazily created topmost layer, hidden at creation, whose visibility UpdateState sets
 * from the lag flag; it reports no close animation to its base layer.
 */
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui
{
    public class LagLayer : UiLayerBase
    {
        private static LagLayer _instance;

        public static LagLayer Instance()
        {
            if (_instance != null) return _instance;
            _instance = Share.UiLayerManager.InstantiateLayer<LagLayer>(LayerUiMode.Topmost);
            _instance.gameObject.SetActive(false);
            return _instance;
        }

        protected override bool HaveCloseAnimation { get { return false; } }

        /// <summary>
        /// Acts on the shared instance, so Instance() must have been called first.
        /// </summary>
        public void UpdateState(bool lag)
        {
            _instance.Active = lag;
        }
    }
}
