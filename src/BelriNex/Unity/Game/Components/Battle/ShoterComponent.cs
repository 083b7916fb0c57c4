/*
 * An object component that finds the ShoterUnityBase in its model's children on first use and
 * caches it. ModelUpdated clears the cache, so the next access searches the new model. ShowFlash,
 * GetBulletWorldPosition and GotoNextTarget forward to it. Without it, ShowFlash returns 0 and the
 * bullet position falls back to the root transform.
 */
using UnityEngine;
using Unity.Utils;
using BelriNex.Model.Battle;

namespace BelriNex.Unity.Game.Components.Battle {
    public class ShoterComponent : ObjectComponent {
        public GameObject FlashPrefab;

        private bool _inited;
        private ShoterUnityBase _shoter;

        public ShoterComponent(string name, GameObject source = null)
            : base(name, source) {
            this.ModelUpdated += OnModelUpdated;
        }

        public ShoterUnityBase Shoter {
            get {
                // With no model, nothing is cached and the search is retried later. A model
                // without a shooter caches null until the model changes.
                if (!_inited && Model != null) {
                    _inited = true;
                    _shoter = Model.GetComponentInChildren<ShoterUnityBase>();
                }
                return _shoter;
            }
        }

        public float ShowFlash(LiveBattleObject target) {
            var shoter = Shoter;
            if (shoter != null) {
                return shoter.ShowFlash(target);
            }
            return 0;
        }

        public void GetBulletWorldPosition(out Vector3 pos, out Quaternion rotate) {
            var shoter = Shoter;
            if (shoter != null) {
                shoter.GetBulletWorldPosition(out pos, out rotate);
            }
            else {
                // The fallback uses the root's world position and rotation.
                pos = Root.transform.position;
                rotate = Root.transform.rotation;
            }
        }

        public void GotoNextTarget() {
            var shoter = Shoter;
            if (shoter != null) {
                shoter.GotoNextTarget(null);
            }
        }

        public override void Destroy() {
            base.Destroy();
            // Unsubscribes after base.Destroy, so a model change raised during base cleanup still
            // resets the cache.
            this.ModelUpdated -= OnModelUpdated;
        }

        protected void OnModelUpdated() {
            _shoter = null;
            _inited = false;
        }
    }
}
