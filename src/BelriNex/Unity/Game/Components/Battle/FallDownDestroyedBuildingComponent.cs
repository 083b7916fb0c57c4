/*
 * Sinks a destroyed building's models into the ground. Setting Death true once collects the
 * transform of each ObjectComponent with a model in the parent container and picks a random depth
 * from 3 to 3.4 and a speed from 1.5 to 2.5. After a 0.5 s pause, Update moves them down each
 * frame until that depth is reached. Walls and traps get no such component.
 */
using System.Collections.Generic;
using BelriNex.Model.Battle;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Components.Battle {
    public class FallDownDestroyedBuildingComponent : IUpdatableComponent, IShowDeath {
        private const float FallDownDistanceMin = 3f;
        private const float FallDownDistanceMax = 3.4f;
        private const float FallDownSpeedMin = 1.5f;
        private const float FallDownSpeedMax = 2.5f;
        private const float PauseBeforeFallDown = 0.5f;

        private readonly Container<IComponent> _parentContainer;

        /// <summary>
        /// Non-null only while sinking is pending or in progress.
        /// </summary>
        private Transform[] _objectsFallDown;
        private float _fallDownToDistance;
        private float _fallDownSpeed;
        private float _fallDownCurrentDistance;
        /// <summary>
        /// An absolute Time.time value; nothing moves before it.
        /// </summary>
        private float _fallDownPauseBefore;
        private bool _death;

        public FallDownDestroyedBuildingComponent(Container<IComponent> parentContainer) {
            _parentContainer = parentContainer;
        }

        public bool Death {
            get { return _death; }
            set { 
                if (value && !_death) {
                    _death = true;
                    DoDeath();
                }
            }
        }

        public bool NeedDestroyContainer {
            get { return false; }
        }

        public static FallDownDestroyedBuildingComponent Create(BattleBuilding building, Container<IComponent> parentContainer) {
            if (building.Description.IsWall || building.Description.IsTrap) {
                return null;
            }
            return new FallDownDestroyedBuildingComponent(parentContainer);
        }

        public void PrepareForBattle() {
        }

        public void Update() {
            if (_objectsFallDown != null && _fallDownPauseBefore <= Time.time) {
                // For example, at speed 2 and deltaTime 0.02, each frame moves 0.04, so a depth of
                // 3.2 takes 1.6 s. The last step is not clamped, so the total can exceed the
                // target by up to one step.
                var move = _fallDownSpeed * Time.deltaTime;
                _fallDownCurrentDistance += move;
                foreach (var tr in _objectsFallDown) {
                    // Translate with no space argument moves along each model's local down axis.
                    tr.Translate(0, -move, 0);
                }
                if (_fallDownCurrentDistance >= _fallDownToDistance) {
                    _objectsFallDown = null;
                }
            }
        }

        private void DoDeath() {
            // Only models that exist at the moment of death are included.
            var objectsTransforms = new List<Transform>(2);
            var components = _parentContainer.GetAllComponents();
            var count = components.Count;
            for (var i = 0; i < count; i++) {
                var comp = components[i] as ObjectComponent;
                if (comp != null && comp.Model != null) {
                    objectsTransforms.Add(comp.Model.transform);
                }
            }
            // With no models found, nothing sinks.
            if (objectsTransforms.Count > 0) {
                _objectsFallDown = objectsTransforms.ToArray();
                _fallDownToDistance = Random.Range(FallDownDistanceMin, FallDownDistanceMax);
                _fallDownSpeed = Random.Range(FallDownSpeedMin, FallDownSpeedMax);
                _fallDownPauseBefore = Time.time + PauseBeforeFallDown;
            }
        }
    }
}
