/*
 * Keeps one child built from either the HD or the SD prefab, chosen by HdManager.Hd at the moment
 * of building. Start subscribes to HdManager.HdChanged and builds the child. Each change destroys
 * the current child and builds a new one from the prefab now selected. OnDestroy unsubscribes.
 */
using Unity.Utils;
using Unity.Utils.Animations;
using UnityEngine;

namespace BelriNex.Unity.Game.BuildingGameObject {

    public class InstantiateSdHdOnStart : InstantiateBase {
        public GameObject HdPrefab;
        public GameObject SdPrefab;
        public bool ResetPosition = true;

        private GameObject _object;


        public override GameObject PrefabLink {
            get {
                return HdManager.Hd ? HdPrefab : SdPrefab;
            }
        }

        public void Start() {
            HdManager.HdChanged += OnHdChanged;
            DoInstantiate();
        }

        public void OnDestroy() {
            HdManager.HdChanged -= OnHdChanged;
        }

        protected override void DoInstantiate() {
            var prefab = PrefabLink;
            // Nothing happens while a child exists or the selected prefab is null, so at most one
            // child exists at a time.
            if (_object == null && prefab != null) {
                _object = Instantiate(prefab, transform, false);
                if (ResetPosition) {
                    _object.transform.localPosition = Vector3.zero;
                    _object.transform.localRotation = Quaternion.identity;
                }
            }
        }

        private void OnHdChanged(bool hd, bool manual) {
            if (_object != null) {
                // Unity's Destroy takes effect at the end of the frame, but clearing _object lets
                // DoInstantiate build the replacement right away.
                Destroy(_object);
                _object = null;
            }
            DoInstantiate();
        }
    }
}
