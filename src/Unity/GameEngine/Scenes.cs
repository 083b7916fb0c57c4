/*
 * Keeps a stack of scenes whose last entry is the top, and Update runs only that top scene. Push,
 * Pop, PopPush, PopTill and Push2 edit the list, then hand off to Switch. Switch deactivates the
 * old top and activates the new one, sends the enter- and exit-stack notices, toggles the shared
 * background screenshot and raises TopChanged. Each scene new to the stack gets the engine and a
 * close callback that pops it only while it is on top. The constructor also chooses anti-aliasing
 * sample counts from platform, screen width and memory.
 */
using System;
using System.Collections.Generic;

namespace Unity.GameEngine
{
    public class Scenes
    {
        private readonly UiEngine _uiEngine;
        private readonly List<SceneBase> _scenes = new List<SceneBase>();
        public ISceneBackground BackScreenshot;

        public Scenes(UiEngine uiEngine)
        {
            _uiEngine = uiEngine;
            if (UnityEngine.Application.isMobilePlatform)
            {
                var resolution = UnityEngine.Screen.currentResolution;
                var res = resolution.width;
                var ram = UnityEngine.SystemInfo.systemMemorySize;
                // On mobile, more than 1024 MB of system memory gives 2 samples, otherwise 0. The
                // world view keeps them only below 1600 pixels wide, so 2048 MB at width 1920
                // gives UI 2 and world 0.
                var samples = ram > 1024 /*1Gb*/ ? 2 : 0;
                AntiAliasingUi = samples;
                AntiAliasingWorld = (res < 1600) ? samples : 0;
            }
            else
            {
                // Non-mobile platforms use 4 samples for both views.
                AntiAliasingUi = 4;
                AntiAliasingWorld = 4;
            }
        }

        /// <summary>
        /// Returns null on an empty stack; Update and Switch both accept that.
        /// </summary>
        public SceneBase TopScene
        {
            get
            {
                var count = _scenes.Count;
                return count > 0 ? _scenes[count - 1] : null;
            }
        }

        public event Action<SceneBase> TopChanged;

        public void Update()
        {
            var scene = TopScene;
            if (scene != null)
            {
                scene.Update();
            }
        }

        /// <summary>
        /// Removes every scene above the given one from the top down, plus the scene itself when
        /// withIt is true. With stack A,B,C,D, PopTill(B) removes D then C and leaves B on top;
        /// with withIt set it also removes B. A scene that is not in the stack only logs an error.
        /// </summary>
        public void PopTill(SceneBase scene, bool withIt = false)
        {
            var i = _scenes.Count - 1;
            var last = i;
            for (; i >= 0; i--)
            {
                if (ReferenceEquals(_scenes[i], scene))
                    break;
            }
            if (i < 0)
            {
                UnityEngine.Debug.LogErrorFormat("Attemps to pop til scene that not in stack: {0}", scene);
                return;
            }
            if (!withIt)
            {
                // Start one above the match so the matched scene stays.
                i++;
            }

            // When the scene is already on top and withIt is false, i is past the last index, so
            // nothing is removed or switched.
            if (last >= i)
            {
                for (var k = last; k >= i; k--)
                {
                    var old = _scenes[k];
                    _scenes.RemoveAt(k);

                    old.Active = false;
                    old.ExitSceneStack();
                }
                // The removed scenes were already deactivated and notified, so Switch gets no old
                // top and activates the revealed top without re-entering it.
                Switch(null, TopScene, false, false, false);
            }
        }

        /// <summary>
        /// Only the current top can be popped; any other scene logs an error and leaves the stack
        /// unchanged.
        /// </summary>
        public void Pop(SceneBase scene)
        {
            var oldTop = TopScene;
            if (ReferenceEquals(oldTop, scene))
            {
                _scenes.RemoveAt(_scenes.Count - 1);
                // The popped scene gets ExitSceneStack, while the revealed scene is only
                // reactivated because it never left the stack.
                Switch(oldTop, TopScene, false, true, false);
            }
            else
            {
                UnityEngine.Debug.LogErrorFormat("Pop of scene that not top: {0}", scene);
            }
        }

        public void Push(SceneBase scene)
        {
            SceneBase oldTop;
            if (DoPush(scene, out oldTop))
            {
                Switch(oldTop, scene, true, false, true);
            }
        }

        /// <summary>
        /// Moves the scene to the end whether it is new or deeper in the list, so it never appears
        /// twice. Only a scene new to the stack gets the close callback. Returns false and changes
        /// nothing when the scene is already on top.
        /// </summary>
        private bool DoPush(SceneBase scene, out SceneBase oldTop)
        {
            scene.SetEngine(_uiEngine);
            oldTop = TopScene;
            if (!ReferenceEquals(scene, oldTop))
            {
                var index = _scenes.IndexOf(scene);
                if (index < 0)
                {
                    scene.DoCloseAction = DoCloseAction;
                    _scenes.Add(scene);
                }
                else
                {
                    _scenes.RemoveAt(index);
                    _scenes.Add(scene);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts scene2 on top, replacing the current top when insteadOfCurrent is set, then slides
        /// scene1 directly under it. With stack A, Push2(B,C,false) gives A,B,C, while
        /// Push2(B,C,true) gives B,C.
        /// </summary>
        public void Push2(SceneBase scene1, SceneBase scene2, bool insteadOfCurrent)
        {
            if (insteadOfCurrent)
            {
                PopPush(scene2);
            }
            else
            {
                Push(scene2);
            }
            InsertUnderTop(scene1);
        }

        /// <summary>
        /// Inserts at the second-to-last index without activating the scene. Only a scene new to
        /// the stack gets EnterSceneStack and the close callback. An empty stack makes the index -1
        /// and Insert throws.
        /// </summary>
        private void InsertUnderTop(SceneBase scene)
        {
            scene.SetEngine(_uiEngine);
            var index = _scenes.IndexOf(scene);
            if (index < 0)
            {
                scene.DoCloseAction = DoCloseAction;
                _scenes.Insert(_scenes.Count - 1, scene);
                scene.EnterSceneStack();
            }
            else
            {
                _scenes.RemoveAt(index);
                _scenes.Insert(_scenes.Count - 1, scene);
            }
        }

        /// <summary>
        /// Replaces the top: newScene is added or moved to the end, then the old top is removed by
        /// value and switched out with both exit and enter notices. Nothing happens when newScene
        /// is already on top. On an empty stack oldTop is null and Remove finds nothing.
        /// </summary>
        public void PopPush(SceneBase newScene)
        {
            newScene.SetEngine(_uiEngine);
            var oldTop = TopScene;
            if (!ReferenceEquals(newScene, oldTop))
            {
                var index = _scenes.IndexOf(newScene);
                if (index < 0)
                {
                    newScene.DoCloseAction = DoCloseAction;
                    _scenes.Add(newScene);
                }
                else
                {
                    _scenes.RemoveAt(index);
                    _scenes.Add(newScene);
                }
                _scenes.Remove(oldTop);
                Switch(oldTop, newScene, true, true, true);
            }
        }

        /// <summary>
        /// Installed as each scene's close callback; closing a scene that is not on top is ignored.
        /// </summary>
        private void DoCloseAction(SceneBase scene)
        {
            if (ReferenceEquals(TopScene, scene))
            {
                Pop(scene);
            }
        }

        /// <summary>
        /// The flags choose the notices: oldExiting sends ExitSceneStack to the old top and
        /// newEnter sends EnterSceneStack to the new one. The old top is deactivated before the new
        /// one is activated. TopChanged fires even when newTop is null.
        /// </summary>
        private void Switch(SceneBase oldTop, SceneBase newTop, bool addingNewTop, bool oldExiting, bool newEnter)
        {
            // Manage background.
            if (newTop != null && BackScreenshot != null)
            {
                // A transparent new top shows the background screenshot and any other style hides
                // it. A fresh capture is taken only when pushing over an old top whose style is
                // Generate.
                if (newTop.BackingStyle == BackingSceneMode.Transparent)
                {
                    var isTransparent = (oldTop != null)
                        ? oldTop.BackingStyle == BackingSceneMode.Generate : false;
                    if (addingNewTop)
                    {
                        if (isTransparent)
                        {
                            BackScreenshot.CaptureScreenshot();
                        }
                    }
                    BackScreenshot.Active = true;
                }
                else
                {
                    BackScreenshot.Active = false;
                }
            }
            // Manage top Scene.
            if (oldTop != null)
            {
                oldTop.Active = false;
                if (oldExiting)
                {
                    oldTop.ExitSceneStack();
                }
            }
            if (newTop != null)
            {
                if (newEnter)
                {
                    newTop.EnterSceneStack();
                }
                newTop.Active = true;
            }
            // Handle event of change top.
            if (TopChanged != null)
            {
                TopChanged(newTop);
            }
        }

        public int AntiAliasingUi
        {
            get;
            private set;
        }
        public int AntiAliasingWorld
        {
            get;
            private set;
        }
    }
}
