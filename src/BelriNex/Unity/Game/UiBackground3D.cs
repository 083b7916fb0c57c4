/*
 * Shows the current back screenshot as the texture of one shared plane that fills the main
 * camera's view. Enable creates the plane once, sizes it and parents it to the given scene's root;
 * Disable hides it and drops the texture.
 */
using Unity.GameEngine;
using UnityEngine;

namespace BelriNex.Unity.Game
{
    public static class UiBackground3D
    {
        private static GameObject _backgroundPlane;
        private static MeshRenderer _renderer;

        public static void Enable(SceneBase scene)
        {
            var back = Share.Scenes.BackScreenshot;
            // The screenshot object is deactivated while its texture is shown on the plane.
            back.Active = false;
            if (_backgroundPlane == null)
            {
                _backgroundPlane = Object.Instantiate(Share.PrefabLinks.UiBackground3DPrefab);
                _renderer = _backgroundPlane.GetComponent<MeshRenderer>();
            }
            UpdateTransform();
            _renderer.material.mainTexture = back.CurrentScreenshot;
            _backgroundPlane.transform.parent = scene.Root.transform;
            _backgroundPlane.SetActive(true);
        }

        public static void UpdateTransform()
        {
            if (_backgroundPlane == null)
                return;

            var cam = Camera.main;
            // Places the plane halfway between the clip planes, e.g. 500.15 units away for near
            // 0.3 and far 1000.
            var distance = Mathf.Lerp(cam.nearClipPlane, cam.farClipPlane, 0.5f);
            var lowerLeft = cam.ViewportToWorldPoint(new Vector3(0, 0, distance));
            var upperRight = cam.ViewportToWorldPoint(new Vector3(1, 1, distance));

            // The viewport corners at that depth are moved into camera space, so their difference
            // gives the visible width and height used as the plane's scale.
            var localPosLowerLeft = cam.transform.InverseTransformPoint(lowerLeft);
            var localPosUpperRight = cam.transform.InverseTransformPoint(upperRight);
            var diff = localPosUpperRight - localPosLowerLeft;

            _backgroundPlane.transform.position = (lowerLeft + upperRight)*0.5f;
            _backgroundPlane.transform.localScale = new Vector3(Mathf.Abs(diff.x), Mathf.Abs(diff.y), 1);
            _backgroundPlane.transform.localRotation = Quaternion.LookRotation(_backgroundPlane.transform.position - cam.transform.position);
        }

        public static void Disable()
        {
            if (_backgroundPlane != null)
            {
                _backgroundPlane.SetActive(false);
                _renderer.material.mainTexture = null;
            }
        }
    }
}
