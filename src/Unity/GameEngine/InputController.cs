/*
 * Turns mouse, keyboard and touch input into touch lists for the top scene each frame. Update
 * first runs the hotkeys, then gathers touches from the nested Touches helper. It drops touches of
 * fingers whose press began over UI, passes the rest to the scene's OnTouch, and sends wheel or
 * plus/minus input to the scene's Scroll. Touches converts mouse buttons either into plain finger
 * ids or, in fake mode, into synthetic multi-finger gestures with negative ids. LastAction records
 * the latest input time, and Reset clears blocked fingers and gesture state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Utils;

namespace Unity.GameEngine
{
    public class InputController
    {
        /// <summary>
        /// UTC time of the latest input, focus gain or explicit UpdateLastAction call.
        /// </summary>
        public DateTime LastAction { get; private set; }

        public HotkeysManager Hotkeys { get; private set; }

        private readonly Scenes _scenes;

        private readonly Touches _touches;

        private readonly List<Touch> _tmpTouch = new List<Touch>();

        private readonly List<Touch> _movedTouches = new List<Touch>();

        /// <summary>
        /// Bit set of fingers whose press began over UI. The shift in Update shows how finger ids
        /// map to bits.
        /// </summary>
        private long _blockedFingers;

        /// <summary>
        /// Reused buffers for MouseInScreen. The event data is bound to EventSystem.current when
        /// the class is first used.
        /// </summary>
        private static readonly List<RaycastResult> PointerUiResults = new List<RaycastResult>();
        private static readonly PointerEventData PointerUiData = new PointerEventData(EventSystem.current) { pointerId = -1 };

        /// <summary>
        /// Counts every Began touch seen, synthetic ones included.
        /// </summary>
        public int TouchCounter;

        private readonly List<RaycastResult> _raycast = new List<RaycastResult>();

        public InputController(Scenes scenes, bool fakeTouches)
        {
            _scenes = scenes;
            _touches = new Touches(fakeTouches);
            Hotkeys = new HotkeysManager();
            // Escape is registered first at priority 0. Any later Escape listener with priority 0
            // or higher therefore runs before HandlerEsc.
            Hotkeys.AddListenerKeyDown(KeyCode.Escape, HandlerEsc);
            LastAction = DateTime.UtcNow;
        }

        /// <summary>
        /// The value is used once by the next ScrollWheel read and then cleared.
        /// </summary>
        public void FakeMouseScroll(float delta)
        {
            _touches.FakeMouseScroll = delta;
        }

        /// <summary>
        /// Handle scene touches
        /// Don't delete fingers while iterating
        /// </summary>
        internal void Update()
        {
            Hotkeys.Update();
            var scene = _scenes.TopScene;
            if (scene == null)
            {
                return;
            }
            // Without a top scene, the early return above skips touch collection, so fake-gesture
            // state and _oldPosition are not updated that frame.
            _movedTouches.Clear();
            var useInput = false;
            _touches.GetAllTouch(_tmpTouch);
            for (int i = 0; i < _tmpTouch.Count; i++)
            {
                var touch = _tmpTouch[i];
                useInput = true;
                // Fake mouse fingers go down to -8, so adding 10 keeps the shift non-negative.
                // Finger -8 uses bit 2 and finger 0 uses bit 10.
                long fingerMask = 1L << (touch.Finger + 10);
                if (touch.Phase == TouchPhase.Began)
                {
                    TouchCounter++;
                    // Blocking is decided only at Began. Later phases of that finger follow the
                    // recorded bit.
                    if ((_blockedFingers & fingerMask) == 0 && TouchOverUi(touch))
                    {
                        _blockedFingers |= fingerMask;
                    }
                }
                // An unblocked finger still forwards its Ended touch, because the bit is cleared
                // only afterwards. A blocked finger's Ended touch is swallowed.
                if ((_blockedFingers & fingerMask) == 0)
                {
                    _movedTouches.Add(touch);
                }
                if (touch.Phase == TouchPhase.Ended || touch.Phase == TouchPhase.Canceled)
                {
                    _blockedFingers &= ~fingerMask;
                }
            }
            if (_movedTouches.Count > 0)
            {
                scene.OnTouch(_movedTouches);
            }
            var fakeMouseScrollDelta = _touches.ScrollWheel;
            // ScrollWheel is read every frame even when there are no touches, which consumes any
            // pending FakeMouseScroll.
            if (Math.Abs(fakeMouseScrollDelta) > 1e-5f)
            {
                useInput = true;
                // Scrolling counts as activity even when the pointer is over a blocking UI element
                // or off screen.
                if (MouseInScreen(Input.mousePosition))
                {
                    scene.Scroll(fakeMouseScrollDelta);
                }
            }
            if (useInput || Input.anyKeyDown)
            {
                LastAction = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Returns true when a top scene exists, so the Escape press is marked handled for
        /// lower-priority listeners.
        /// </summary>
        private bool HandlerEsc(KeyCode key)
        {
            var scene = _scenes.TopScene;
            if (scene != null)
            {
                scene.OnBackButton();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any UI raycast hit counts here. MouseInScreen, by contrast, only rejects objects tagged
        /// BlockMouseWheel.
        /// </summary>
        private bool TouchOverUi(Touch touch)
        {
            var eventData = new PointerEventData(EventSystem.current) {position = touch.Position};
            _raycast.Clear();
            EventSystem.current.RaycastAll(eventData, _raycast);
            var ui = _raycast.Count > 0;
            return ui;
        }

        internal void Reset()
        {
            _blockedFingers = 0;
            _touches.Reset();
        }

        /// <summary>
        /// Gaining focus counts as activity. Both gaining and losing focus clear finger and gesture
        /// state.
        /// </summary>
        internal void ApplicationFocus(bool status)
        {
            if (status)
            {
                LastAction = DateTime.UtcNow;
            }
            Reset();
        }

        internal void UpdateLastAction()
        {
            LastAction = DateTime.UtcNow;
        }

        /// <summary>
        /// Collects the frame's touches from the mouse and from the platform touch list. Its fields
        /// keep mouse state between frames for move detection and for the synthetic gestures.
        /// </summary>
        internal class Touches
        {
            public float FakeMouseScroll;
            private Vector3 _oldPosition;
            private bool _controlTouch;
            private bool _shiftTouch;
            private bool _emulationRightMouseButton;
            private readonly bool _fakeTouches;

            public Touches(bool fakeTouches)
            {
                _fakeTouches = fakeTouches;
            }

            private bool MousePresent
            {
                get { return Input.mousePresent; }
            }

            /// <summary>
            /// Order of precedence: a pending FakeMouseScroll comes first, otherwise the mouse
            /// wheel axis is used. A plus or minus key release overrides the wheel with 0.1 or
            /// -0.1, and the result is clamped to [-0.2, 0.2].
            /// </summary>
            public float ScrollWheel
            {
                get
                {
                    float res = 0f;
                    if (FakeMouseScroll != 0f)
                    {
                        res = FakeMouseScroll;
                        FakeMouseScroll = 0f;
                    }
                    else
                    {
                        if (MousePresent)
                        {
                            res = Input.GetAxis("Mouse ScrollWheel");
                        }
                        if (Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus) || Input.GetKeyUp(KeyCode.KeypadPlus))
                        {
                            res = 0.1f;
                        }
                        else if (Input.GetKeyUp(KeyCode.Minus) || Input.GetKeyUp(KeyCode.KeypadMinus))
                        {
                            res = -0.1f;
                        }
                    }
                    return Mathf.Clamp(res, -0.2f, 0.2f);
                }
            }

            /// <summary>
            /// Mouse touches come first, then real touches. _oldPosition is updated after the mouse
            /// handling, so the next call's move check compares against this frame.
            /// </summary>
            public void GetAllTouch(IList<Touch> result)
            {
                result.Clear();
                if (MousePresent)
                {
                    if (_fakeTouches)
                    {
                        AddFakeMouseTouches(result);
                    }
                    else
                    {
                        AddMouseTouches(result);
                    }
                    _oldPosition = Input.mousePosition;
                }
                if (Input.touchSupported)
                {
                    foreach (var t in Input.touches)
                    {
                        result.Add(new Touch
                                   {
                                       Finger = t.fingerId,
                                       Position = t.position,
                                       Phase = t.phase
                                   });
                    }
                }
            }

            /// <summary>
            /// Maps mouse input to multi-finger gestures. The left button is finger -1. Control
            /// with the left button held more than 50 pixels from screen center adds finger -2 at
            /// the center. Shift with the left button held adds fingers -3 and -4 on either side of
            /// the cursor. The right button drives fingers -5 and -6, and the wheel emits a full
            /// pinch with fingers -7 and -8.
            /// </summary>
            private void AddFakeMouseTouches(ICollection<Touch> result)
            {
                var controlDown = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                var shiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                bool mouseButtonPressed = false;
                var currentMousePosition = Input.mousePosition;
                var moved = _oldPosition != currentMousePosition;
                if (Input.GetMouseButtonDown(0))
                {
                    mouseButtonPressed = true;
                    result.Add(CreateTouch(TouchPhase.Began));
                }
                else if (Input.GetMouseButton(0))
                {
                    mouseButtonPressed = true;
                    if (moved)
                    {
                        result.Add(CreateTouch(TouchPhase.Moved));
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    result.Add(CreateTouch(TouchPhase.Ended));
                }

                // 2500 is a squared distance, so the cursor must be more than 50 pixels from the
                // center.
                var touchControl = ExtraTouches(controlDown, mouseButtonPressed && (currentMousePosition - ScreenCenter).sqrMagnitude > 2500, moved, ref _controlTouch, -2);
                // ExtraTouches returns a default Touch with Finger 0 when there is nothing to
                // report. All fake ids are negative, so 0 works as the empty marker.
                if (touchControl.Finger != 0) result.Add(touchControl);

                var touchShift = ExtraTouches(shiftDown, mouseButtonPressed, moved, ref _shiftTouch, -3);
                if (touchShift.Finger != 0)
                {
                    result.Add(touchShift); result.Add(CreateTouch(touchShift.Phase, -4));
                }

                if (Input.GetMouseButtonDown(1))
                {
                    result.Add(CreateTouch(TouchPhase.Began, -5));
                    result.Add(CreateTouch(TouchPhase.Began, -6));
                }
                else if (Input.GetMouseButton(1))
                {
                    if (moved)
                    {
                        result.Add(CreateTouch(TouchPhase.Moved, -5));
                        result.Add(CreateTouch(TouchPhase.Moved, -6));
                    }
                }
                else if (Input.GetMouseButtonUp(1))
                {
                    result.Add(CreateTouch(TouchPhase.Ended, -5));
                    result.Add(CreateTouch(TouchPhase.Ended, -6));
                }

                // The pinch begins, moves and ends within a single frame. Example: screen height
                // 1000 and delta 0.1 give a shift of 250 and a move of 30. The fingers start 250
                // below and above center and end 280 away, spreading apart for a positive delta.
                var scrollDelta = Input.GetAxis("Mouse ScrollWheel");
                if (Math.Abs(scrollDelta) > 1e-5f && MouseInScreen(currentMousePosition))
                {
                    var center = ScreenCenter;
                    var shift = Vector3.up * Screen.height / 4f;
                    var delta = Vector3.up * scrollDelta * Screen.height * 0.3f;
                    result.Add(CreateTouch(center - shift, TouchPhase.Began, -7));
                    result.Add(CreateTouch(center + shift, TouchPhase.Began, -8));
                    result.Add(CreateTouch(center - shift - delta, TouchPhase.Moved, -7));
                    result.Add(CreateTouch(center + shift + delta, TouchPhase.Moved, -8));
                    result.Add(CreateTouch(center - shift - delta, TouchPhase.Ended, -7));
                    result.Add(CreateTouch(center + shift + delta, TouchPhase.Ended, -8));
                }
            }

            /// <summary>
            /// Buttons 0 to 2 become fingers 0 to 2. Pressing the left button while Shift is down
            /// reroutes it to finger 1 until Shift is released, and the release then sends an Ended
            /// touch for finger 1.
            /// </summary>
            private void AddMouseTouches(ICollection<Touch> result)
            {
                var currentMousePosition = Input.mousePosition;
                var moved = _oldPosition != currentMousePosition;
                var shiftDown = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if (shiftDown && !_emulationRightMouseButton && Input.GetMouseButtonDown(0))
                {
                    // touch with right button emulation
                    _emulationRightMouseButton = true;
                }
                else if (!shiftDown && _emulationRightMouseButton)
                {
                    _emulationRightMouseButton = false;
                    // cancel touch for right button emulation
                    result.Add(CreateTouch(TouchPhase.Ended, 1));
                }
                for (int k = 0; k != 3; k++)
                {
                    int finger = k;
                    if (k == 0 && _emulationRightMouseButton)
                    {
                        finger = 1;
                    }
                    if (Input.GetMouseButtonDown(k))
                    {
                        result.Add(CreateTouch(TouchPhase.Began, finger));
                    }
                    else if (Input.GetMouseButton(k))
                    {
                        if (moved)
                        {
                            result.Add(CreateTouch(TouchPhase.Moved, finger));
                        }
                    }
                    else if (Input.GetMouseButtonUp(k))
                    {
                        result.Add(CreateTouch(TouchPhase.Ended, finger));
                    }
                }
            }

            /// <summary>
            /// _oldPosition is kept, so the next move check still compares against the last
            /// recorded mouse position.
            /// </summary>
            public void Reset()
            {
                _controlTouch = false;
                _shiftTouch = false;
                _emulationRightMouseButton = false;
            }

            private static Vector3 ScreenCenter
            {
                get { return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f); }
            }

            /// <summary>
            /// Per-gesture state machine driven by the ref flag. It returns Began on the first
            /// frame both keyDown and pressed are true, and Moved on later frames when the cursor
            /// moved. It returns Ended on the first frame either one is false.
            /// </summary>
            private Touch ExtraTouches(bool keyDown, bool pressed, bool moved, ref bool state, int finger)
            {
                if (keyDown && pressed)
                {
                    if (!state)
                    {
                        state = true;
                        return CreateTouch(TouchPhase.Began, finger);
                    }
                    if (moved)
                    {
                        return CreateTouch(TouchPhase.Moved, finger);
                    }
                }
                else if (state)
                {
                    state = false;
                    return CreateTouch(TouchPhase.Ended, finger);
                }
                return new Touch();
            }

            /// <summary>
            /// Picks the position by finger id. The default -1 is the plain touch at the cursor,
            /// and -2 sits at screen center. -3 and -4 lie 10% of screen width left and right of
            /// the cursor. -5 and -6 use the main camera's plane: -6 is the projected screen
            /// center, and -5 is one world unit from it toward the cursor's projection, converted
            /// back to screen space. Without a main camera, both stay at the cursor.
            /// </summary>
            private Touch CreateTouch(TouchPhase phase, int finger = -1)
            {
                var pos = Input.mousePosition;
                if (finger == -2)
                {
                    pos = ScreenCenter;
                }
                else if (finger == -3)
                {
                    pos.x -= Screen.width * 0.1f;
                }
                else if (finger == -4)
                {
                    pos.x += Screen.width * 0.1f;
                }
                else if (finger == -5 || finger == -6)
                {
                    var camera = Camera.main;
                    if (camera != null)
                    {
                        var center = CameraUtils.ProjectCenterToPlane(camera);
                        var move = CameraUtils.ProjectScreenToPlane(camera, pos);
                        var delta = (move - center).normalized;
                        delta = center + (finger == -5 ? delta : Vector3.zero);
                        pos = camera.WorldToScreenPoint(delta);
                    }
                }
                return CreateTouch(pos, phase, finger);
            }

            private Touch CreateTouch(Vector3 pos, TouchPhase phase, int finger)
            {
                // ItsMouse is true only for non-negative ids, which are the plain mouse-button
                // fingers. The synthetic negative fingers get false.
                return new Touch
                       {
                           Finger = finger,
                           Position = pos,
                           Phase = phase,
                           ItsMouse = finger >= 0
                       };
            }
        }

        private const string BlockUiTag = "BlockMouseWheel";

        /// <summary>
        /// Rejects the point when UI under the pointer carries the BlockMouseWheel tag. Otherwise
        /// it checks that the point lies inside the screen rectangle.
        /// </summary>
        private static bool MouseInScreen(Vector3 p)
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                PointerUiData.position = p;
                PointerUiResults.Clear();
                EventSystem.current.RaycastAll(PointerUiData, PointerUiResults);
                for (int i = 0; i < PointerUiResults.Count; i++)
                {
                    if (PointerUiResults[i].gameObject.CompareTag(BlockUiTag))
                    {
                        return false;
                    }
                }
            }
            return p.x >= 0 && p.y >= 0 && p.x < Screen.width && p.y < Screen.height;
        }
    }
}
