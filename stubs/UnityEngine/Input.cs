// Stands in for Unity's input (UnityEngine.Input, KeyCode, Touch): there is no device, nothing is pressed unless a caller sets it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>A caller (a test, the player example) presses or releases a key or mouse button; it shows from the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && !held.Contains(key)) nextDown.Add(key);
            if (!pressed && held.Contains(key)) nextUp.Add(key);
        }
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static List<Touch> Touches { get; } = new List<Touch>();

        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            foreach (var k in nextDown) { down.Add(k); held.Add(k); }
            foreach (var k in nextUp) { up.Add(k); held.Remove(k); }
            nextDown.Clear(); nextUp.Clear();
        }

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool mousePresent { get; set; } = true;
        public static bool touchSupported { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static string inputString { get; set; } = "";
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;
        public static int touchCount => Touches.Count;
        public static Touch[] touches => Touches.ToArray();
        public static Touch GetTouch(int index) => Touches[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        /// <summary>
        /// Named-key lookups always give false in this stub, unlike Unity, which reads the state of
        /// the key the name stands for.
        /// </summary>
        public static bool GetKey(string name) => false;
        public static bool GetKeyDown(string name) => false;
        public static bool GetKeyUp(string name) => false;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>
        /// Virtual buttons always give false here, while Unity reads the buttons set up in the
        /// Input Manager and throws ArgumentException for a name that is not set up.
        /// </summary>
        public static bool GetButton(string name) => false;
        public static bool GetButtonDown(string name) => false;
        public static bool GetButtonUp(string name) => false;
        /// <summary>
        /// An axis that was never set gives 0 here, where Unity throws ArgumentException for an
        /// axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public class TouchScreenKeyboard
    {
        public static bool hideInput { get; set; }
        public static bool isSupported => false;
        public static bool visible => false;
        public string text { get; set; } = "";
        public bool active { get; set; }
        public bool done => true;
        public bool wasCanceled => false;
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "") => new TouchScreenKeyboard { text = text };
    }
}
