/*
 * Each tick, converts the object's hit points to an integer percentage of its maximum. When the
 * value changes, it pushes the value to every IShowDestroyed in the parent container.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using Unity.Utils;

namespace BelriNex.Unity.Game.Components.Battle {
    public class SyncDestroyedPercent : ITickComponent {
        private readonly LiveBattleObject _obj;
        private readonly Container<IComponent> _parentContainer;

        /// <summary>
        /// Starts at 0, so an object already at 0% on the first tick produces no call.
        /// </summary>
        private int _lastDestroyedPercent;
        private List<IShowDestroyed> _animation;

        public SyncDestroyedPercent(LiveBattleObject obj, Container<IComponent> parentContainer) {
            _obj = obj;
            _parentContainer = parentContainer;
        }

        public void Tick() {
            var maxHitPoints = _obj.MaxHitPoints;
            // A non-positive maximum is skipped, which avoids dividing by zero.
            if (maxHitPoints <= 0) {
                return;
            }
            // Integer division truncates; for example, 37 of 120 hit points gives 3700 / 120 = 30.
            var destroyedPercent = _obj.HitPoints * 100 / maxHitPoints;
            if (destroyedPercent != _lastDestroyedPercent) {
                _lastDestroyedPercent = destroyedPercent;
                // Listeners are collected once, at the first change, and are not refreshed
                // afterward.
                if (_animation == null) {
                    _animation = new List<IShowDestroyed>(2);
                    _parentContainer.GetAllOf(_animation);
                }
                for (var i = 0; i < _animation.Count; i++) {
                    _animation[i].SetDestroyedPercent(destroyedPercent);
                }
            }
        }
    }
}
