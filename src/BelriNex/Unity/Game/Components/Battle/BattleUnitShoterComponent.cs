/*
 * Drives a battle unit's shooter model. On its first Update it takes the model from the pool. When
 * the unit's graphics config has PrepareForAttack, the unit's prepare-to-attack and target-changed
 * events are forwarded to the shooter. Setting Death true once calls ShowDeath, which uses
 * ShowSpecialDeath if it is assigned or the model's BattleUnitDeath otherwise, and then
 * unsubscribes and clears Unit. When a grave is shown, Update sinks the root to a random height
 * and then wiggles it continuously.
 */
using Unity.Utils;
using UnityEngine;
using static Unity.Utils.PoolManager;
using BelriNex.Model.Battle;
using BelriNex.Model.Config;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Components.Battle;

namespace BelriNex.Unity.Game.Components.Battle {
    public class BattleUnitShoterComponent : ShoterComponent, IShowDeath, IUpdatableComponent {
        protected BattleUnit Unit;

        /// <summary>
        /// The root sinks at 0.4 units per second; DeathYPos is the lowest resting height it can
        /// pick.
        /// </summary>
        private const float SpeedDown = 0.4f;
        private const float DeathYPos = 0.16f;

        /// <summary>
        /// The wiggle amplitude is in degrees on the X and Z axes.
        /// </summary>
        private const float WiggleSpeed = 1f;
        private const float WiggleAngle = 3;

        /// <summary>
        /// Stored so RemoveEvents unsubscribes only the handlers the constructor added.
        /// </summary>
        private readonly bool _hasPrepareForAttack;
        private readonly PoolOne _pool;

        private bool _death;
        private bool _dropDown;
        private float _deathY;
        private bool _resetRotate;
        private float _wiggleTime;
        /// <summary>
        /// Set before the pool is asked, so a null result from the pool is not retried.
        /// </summary>
        private bool _createdModel;

        /// <summary>
        /// The component is named "unit_#" followed by the unit id; event handlers are added only
        /// when the config asks for PrepareForAttack.
        /// </summary>
        public BattleUnitShoterComponent(BattleUnit unit, PoolOne pool)
            : base("unit_#" + unit.Id, null) {
            Unit = unit;
            _pool = pool;
            var config = ConfigGraphics.GetUnitConfig(unit.Description.Name, unit.Level);
            _hasPrepareForAttack = config.PrepareForAttack;
            if (_hasPrepareForAttack) {
                unit.AddEventOnPrepareToAttack(UnitOnPrepareToAttack);
                unit.AddEventOnTargetChanged(UnitOnTargetChanged);
            }
        }

        /// <summary>
        /// A handler that returns false suppresses the grave drop.
        /// </summary>
        public delegate bool SpecialDeath(GameObject model, BattleUnit unit);
        public SpecialDeath ShowSpecialDeath { get; set; }

        public override void Destroy() {
            base.Destroy();
            RemoveEvents();
        }

        public void PrepareForBattle() {
        }

        public bool Death {
            get { return _death; }
            set {
                // This runs only on the first false-to-true change; setting false, or setting true
                // again, does nothing. The grave is skipped when the unit stands over a building.
                if (value && !_death) {
                    _death = true;
                    var withGrave = !Unit.PositionOverBuilding();
                    ShowDeath(withGrave);
                    // This must come after ShowDeath, because ShowDeath reads Unit and
                    // RemoveEvents sets it to null.
                    RemoveEvents();
                }
            }
        }

        public bool NeedDestroyContainer {
            get { return false; }
        }

        public void Update() {
            // Lazy model creation is done once, and only when no model was supplied.
            if (!_createdModel && Model == null && _pool != null) {
                _createdModel = true;
                SetModel(_pool.GetFromPool(0));
            }

            // Nothing below runs until StartDropGrave has been called.
            if (!_dropDown) {
                return;
            }

            var trfm = Root.transform;
            var pos = trfm.position;
            // The root sinks by SpeedDown times deltaTime; for example, at 60 fps y falls by about
            // 0.0067 a frame. It is clamped to _deathY, and the rotation eases toward upright at
            // 90 degrees per second.
            if (pos.y > _deathY) {
                pos.y -= SpeedDown * Time.deltaTime;
                if (pos.y < _deathY) {
                    pos.y = _deathY;
                }
                trfm.position = pos;
                trfm.localRotation = Quaternion.RotateTowards(trfm.localRotation, Quaternion.identity, 90f * Time.deltaTime);
            }
            else {
                // At rest, X and Z swing up to 3 degrees at slightly different rates (0.9 and
                // 1.1), so the two axes drift out of phase.
                _wiggleTime += Time.deltaTime;

                var angle = Quaternion.Euler(WiggleAngle * Mathf.Sin(_wiggleTime * WiggleSpeed * 0.9f), 0, WiggleAngle * Mathf.Sin(_wiggleTime * WiggleSpeed * 1.1f));
                // First the rotation is blended from the sinking pose toward the wiggle pose at 90
                // degrees per second. Once Unity's approximate quaternion equality matches, the
                // pose is set directly each frame.
                if (_resetRotate) {
                    trfm.localRotation = Quaternion.RotateTowards(trfm.localRotation, angle, 90f * Time.deltaTime);
                    if (trfm.localRotation == angle) {
                        _resetRotate = false;
                    }
                }
                else {
                    trfm.localRotation = angle;
                }
            }
        }

        protected virtual void UnitOnPrepareToAttack(int hitTime, LiveBattleObject liveBattleObject, BulletType bulletType) {
            ShowFlash(liveBattleObject);
        }

        protected virtual void UnitOnTargetChanged(LiveBattleObject liveBattleObject) {
            var shoter = Shoter;
            // After death, target changes are ignored.
            if (shoter != null && !_death) {
                shoter.GotoNextTarget(liveBattleObject);
            }
        }

        private void RemoveEvents() {
            // Calling this again does nothing, so Destroy after Death is harmless.
            if (Unit == null) {
                return;
            }
            if (_hasPrepareForAttack) {
                Unit.RemoveEventOnPrepareToAttack(UnitOnPrepareToAttack);
                Unit.RemoveEventOnTargetChanged(UnitOnTargetChanged);
            }
            Unit = null;
        }

        protected virtual void ShowDeath(bool withGrave) {
            var model = Model;
            // Without a model there is no death animation and no grave drop.
            if (model == null) {
                return; //already unloaded
            }
            if (ShowSpecialDeath != null) {
                var showResult = ShowSpecialDeath(model, Unit);
                if (!showResult) {
                    withGrave = false;
                }
            }
            else {
                var comp = model.GetComponent<BattleUnitDeath>();
                if (comp != null) {
                    // The description id is passed as the unit type and the unit id as the unit
                    // id.
                    comp.DoDeath(withGrave, Unit.Description.Id, Unit.Id);
                }
                else {
                    UnityEngine.Debug.LogWarning("Unit=" + Unit + " model=" + model + " has not BattleUnitDeath", Root);
                }
            }
            if (withGrave) {
                StartDropGrave();
            }
        }

        protected void StartDropGrave() {
            _dropDown = true;
            // The final height is random between 0.16 and 0.26.
            _deathY = Random.Range(DeathYPos, DeathYPos + 0.1f);
            _resetRotate = true;
        }
    }
}
