/*
 * Bundles the main camera controller, the reusable camera mover, FPS tracking and background
 * switching for the game scene. The constructor wraps Camera.main. MakeCameraMover creates a touch
 * or mouse mover once, then on later calls resets it and reapplies the click action and locks. The
 * ResetCamera overloads restore the default rotation and position and fit the camera bounds to the
 * city or to a given base size. Update is meant to run every frame: it advances FPS analysis and
 * the camera, and keeps the fullscreen manager initialised and corrected on standalone.
 */
namespace BelriNex.Unity.Game
{
    using UnityEngine;
    using global::Unity.GameEngine;
    using global::Unity.GameEngine.MouseInput;
    using global::Unity.Utils;
    using System;
    using System.IO;
    using global::Common.Geometry;
    using Model.Config;

    public class GameGraphics
    {
        public CameraController Camera3D;
        public CameraMover CameraMover { get; private set; }
        public Vector4 BaseShadowRect;
        public readonly FpsAnalyzer Fps;

        public GameGraphics(bool focusState)
        {
            // The FPS analyzer receives the negated focus state.
            Fps = new FpsAnalyzer(!focusState);
            Camera3D = new CameraController(Camera.main);
        }

        public void StartGame()
        {
            UnityEngine.Object.Instantiate(Share.PrefabLinks.MainScenePrefab);
        }

        public void DisableBackgrounds()
        {
            SwitchBackgroundTo(BackgroundEnvironment.BackgroundType.None);
        }

        public void SwitchBackgroundTo(BackgroundEnvironment.BackgroundType type, int lightNum = 0)
        { 
            // Background calls do nothing when no background script is linked.
            if(Share.PrefabLinks.BgScript != null)
                Share.PrefabLinks.BgScript.EnableBackground(type, lightNum);
        }

        public void SwitchBackgroundLightTo(BackgroundEnvironment.BackgroundType type, int fromLightNum, int toLightNum, float duration)
        {
            if (Share.PrefabLinks.BgScript != null)
                Share.PrefabLinks.BgScript.SwitchLight(type, fromLightNum, toLightNum, duration);
        }

        public void SaveTextureToFile(Texture2D texture, string fileName)
        {
            byte[] bytes = texture.EncodeToPNG();
            // Writes the PNG into the application data folder, overwriting any existing file of
            // that name.
            var file = File.Open(Application.dataPath + "/" + fileName, FileMode.Create);
            var binary = new BinaryWriter(file);
            binary.Write(bytes);
            file.Close();
        }

        public static bool FakeTouches
        {
            get { return Platform.MobileWithEditor; }
        }

        public void Scroll(float scroll)
        {
            if (Platform.Mobile) return;
            // Wheel zoom is ignored on mobile and during the tutorial, except in its intro.
            if (QuestsUtils.InTutorial() && !QuestsUtils.IsTutorialIntro()) return;

            MouseCameraMover.Zoom(Camera3D, scroll);
        }

        public void CameraMove(float dx, float dy)
        {
            if (Platform.Mobile) return;
            // Drag moves are ignored during any tutorial step and while the camera animator is
            // moving.
            if (QuestsUtils.InTutorial() || Camera3D.AnimatorMoving) return;
            // dy feeds both y and z, so a vertical drag follows the camera's forward direction on
            // the ground. Only the x and z of the result are used, each scaled by 15.
            var delta = Camera3D.CameraTransform.TransformDirection(dx, dy, dy);
            MouseCameraMover.Move(Camera3D, delta.x * 15, delta.z * 15);
        }

        public CameraMover MakeCameraMover(Action<Vector2> clickAction = null, bool locked = false)
        {
            if (CameraMover == null)
            {
                // A touch mover is chosen on mobile or in the editor emulating mobile; otherwise a
                // mouse mover is used.
                CameraMover =
                    Platform.MobileWithEditor ? (CameraMover) new TouchCameraMover(Camera3D) : new MouseCameraMover(Camera3D);
            }
            else
            {
                CameraMover.Reset();
            }
            CameraMover.ClickAction = clickAction;
            CameraMover.LockDirection = locked;
            return CameraMover;
        }

        public CameraMover MakeCameraMover(Action<Vector2> clickAction, bool lockRotate, bool lockTilt, bool lockScale)
        {
            // This overload and the next pass locked as false, so LockDirection is always off
            // before the individual locks are set.
            var res = MakeCameraMover(clickAction, false);
            res.LockRotate = lockRotate;
            res.LockTilt = lockTilt;
            res.LockScale = lockScale;
            return res;
        }

        public CameraMover MakeCameraMover(Action<Vector2> clickAction, bool lockRotate, bool lockTilt)
        {
            var res = MakeCameraMover(clickAction, false);
            res.LockRotate = lockRotate;
            res.LockTilt = lockTilt;
            return res;
        }

        public void ResetCamera()
        {
            // City bounds are refreshed only when a client and a building config exist. Otherwise
            // the previous bounds stay.
            if(Share.Client != null)
            {
                var c = Share.ConfigCity;
                if (c.Building != null)
                {
                    Camera3D.UpdateMaxSize(Share.ConfigCity.Building.CitySize, 1.00f);
                }
            }
            Camera3D.CameraTransform.localRotation = DefaultCameraRotation;
            Camera3D.CameraTransform.localPosition = new Vector3(0.0f, CameraMover.CameraHeightStart, 0.0f);
            // StartDistance is captured once, on the first reset where it is not yet positive.
            if (Camera3D.StartDistance <= 0.0f)
            {
                Camera3D.StartDistance = Camera3D.Distance();
            }
        }

        public static Quaternion DefaultCameraRotation
        {
            get { return Quaternion.Euler(55.0f, 44.9f, 0.0f); }
        }

        public void ResetCamera(FVector centerCameraTo, FSize baseSize)
        {
            // After the default reset, the bounds are replaced by baseSize and the camera jumps
            // straight to the centre.
            ResetCamera();
            Camera3D.UpdateMaxSize(baseSize, 1.00f);
            Camera3D.MoveFast(centerCameraTo);
        }

        public void ResetCamera(FVector centerCameraTo, FSize baseSize, float distancePercent)
        {
            // The camera is backed off along the default view direction by a clamped fraction of
            // the max distance, so 0.5 places it halfway out. StartDistance is left untouched
            // here.
            distancePercent = Mathf.Clamp(distancePercent, 0.0f, 1.0f);
            Camera3D.UpdateMaxSize(baseSize, 1.00f);
            Camera3D.CameraTransform.localRotation = DefaultCameraRotation;
            Vector3 dif = DefaultCameraRotation*Vector3.forward*Camera3D.MaxDistance()*distancePercent;
            Camera3D.CameraTransform.localPosition = View.Model2View(centerCameraTo) - dif;
        }

        public void Update()
        {
            Fps.Update();
            if (Camera3D != null)
            {
                Camera3D.Update();
            }
            // FullscreenManager is initialised lazily, on the first Update.
            if (!FullscreenManager.Inited)
            {
                FullscreenManager.Init();
            }
            if (Platform.Standalone)
            {
                FullscreenManager.CorrectFullscreen();
            }
        }
    }
}
