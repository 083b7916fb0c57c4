/*
 * Root of the UI runtime: builds the scene stack, input controller, action queue and layer
 * manager, then drives them once per frame from Update. Update runs queued actions first, then
 * handles input or discards it while the freeze layer reports frozen. It then updates the top
 * scene and finally raises OnUpdate. ClickArea derives a drag and click distance from screen
 * density and caches it for the whole process.
 */
using System;
using UnityEngine;
using Common.Nexus;
using UnityEngine.EventSystems;

namespace Unity.GameEngine
{
    public class UiEngine
    {
        private readonly InputController _input;
        private readonly ActionQueue _queue;
        private readonly Scenes _scenes;
        private readonly UiLayerManager _layerManager;
        private static int _clickArea = -1;

        public UiEngine(Common.Nexus.LogMaker.Factory logFactory, UiCanvas rootCanvas, EventSystem eventSystem, GetUiLayerPrefabByName getUiLayerPrefabByName, bool fakeTouches)
        {
            EventSystem = eventSystem;
            // The event system's drag threshold reuses the click area, so drags and clicks share
            // one distance.
            eventSystem.pixelDragThreshold = ClickArea();
            _scenes = new Scenes(this);
            _input = new InputController(_scenes, fakeTouches);
            _queue = new ActionQueue(logFactory, false);
            _layerManager = new UiLayerManager(rootCanvas, getUiLayerPrefabByName);
            // Uses the first Canvas found on the root canvas object or its children.
            UiCanvas = rootCanvas.GetComponentInChildren<Canvas>();
        }

        public Scenes Scenes { get { return _scenes; } }

        public UiLayerManager LayerManager
        {
            get { return _layerManager; }
        }

        public HotkeysManager Hotkeys
        {
            get { return _input.Hotkeys; }
        }

        public Canvas UiCanvas
        {
            get;
            private set;
        }

        public EventSystem EventSystem
        {
            get;
            private set;
        }

        public event Action OnUpdate;

        private FreezeLayer _freezer;
        /// <summary>
        /// Created on first use from the FreezeLayer prefab in the topmost container and started
        /// inactive. Update reads it every frame, so it exists after the first Update.
        /// </summary>
        public FreezeLayer Freezer
        {
            get
            {
                if (_freezer == null)
                {
                    _freezer = _layerManager.InstantiateLayer<FreezeLayer>(LayerUiMode.Topmost);
                    _freezer.Active = false;
                }
                return _freezer;
            }
        }

        /// <summary>
        /// Returns the count the input controller accumulated since the last call, then zeroes it.
        /// </summary>
        public int GetTouchesAndReset()
        {
            var result = _input.TouchCounter;
            _input.TouchCounter = 0;
            return result;
        }

        /// <summary>
        /// A dpi below 20 is taken as 300, and anything under 200 is raised to 200. The result is
        /// divided by 8 and rounded, so dpi 0 gives 38, 160 gives 25 and 401 gives 50.
        /// </summary>
        public static int ClickArea()
        {
            if (_clickArea < 0)
            {
                var dpi = Screen.dpi;
                if (dpi < 20)
                {
                    dpi = 300;
                }
                if (dpi < 200)
                {
                    dpi = 200;
                }
                _clickArea = Mathf.RoundToInt(dpi / 8);
            }
            return _clickArea;
        }

        public static int ClickAreaSqr()
        {
            var area = ClickArea();
            return area * area;
        }

        public void Update()
        {
            _queue.Process();
            // While frozen, input is reset instead of processed, so touches made during the freeze
            // are dropped.
            if (Freezer.Freezed())
            {
                _input.Reset();
            }
            else
            {
                _input.Update();
            }
            _scenes.Update();
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }

        public DateTime LastAction()
        {
            return _input.LastAction;
        }

        public void UpdateLastAction()
        {
            _input.UpdateLastAction();
        }

        public void ApplicationFocus(bool focused)
        {
            if (!focused)
            {
                // On focus loss, the top scene's input state is set to null before the controller
                // is told.
                if (Scenes.TopScene != null )
                {
                    Scenes.TopScene.SetInputState(null);
                }
            }
            _input.ApplicationFocus(focused);
        }

        public void FakeMouseScroll(float delta)
        {
            // Only the sign matters: a positive delta becomes -0.1, and zero or negative becomes
            // 0.1.
            _input.FakeMouseScroll(delta > 0 ? -0.1f : 0.1f);
        }

        public void ResetTouches()
        {
            _input.Reset();
        }

        public void Enqueue(Action action)
        {
            _queue.Add(action);
        }

        public void Enqueue(Action action, TimeSpan delay)
        {
            _queue.Add(action, delay);
        }
    }
}
