/*
 * Dispatches keyboard hotkeys to registered callbacks once per frame. Listeners are kept sorted by
 * ascending priority, and Update walks the list from the end, so higher priorities see a key
 * first. The first listener that reports handling a key hides that key from the rest for that
 * frame. Registrations made while Update is running wait in a side list and are merged after the
 * walk. Keys are ignored while an input field is focused and until DisableToTime has passed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Utils;

namespace Unity.GameEngine
{
    /// <summary>
    /// HotkeysManager - manage hotkeys.
    /// AddListener/RemoveListener is safe and can be called any time.
    /// Priority low value has lower priority.
    /// </summary>
    public class HotkeysManager
    {
        /// <summary>
        /// Compared against Time.realtimeSinceStartup. Until that time passes, Update returns at
        /// once, which also delays merging pending listeners and recording input-field focus.
        /// </summary>
        public float DisableToTime { get; set; }

        /// <summary>
        /// True only while Update walks _listeners. While it is set, AddListener puts new entries
        /// in _toAdd so the list being walked does not grow mid-loop.
        /// </summary>
        private bool _lock;

        /// <summary>
        /// Input-field focus state from the previous Update. It is used to drop Escape and Enter
        /// presses on the first frame after a field lost focus.
        /// </summary>
        private bool _lastInInputField;

        /// <summary>
        /// A true return marks the key as handled, so lower-priority listeners do not see it this
        /// frame.
        /// </summary>
        public delegate bool HotkeysAction(KeyCode key);

        private readonly List<HListener> _listeners = new List<HListener>(64);

        private readonly List<HListener> _toAdd = new List<HListener>(16);

        /// <summary>
        /// Per-frame cache from key to whether it is pressed and still unhandled. Hold entries
        /// carry an extra flag bit. Each key's Input state is read only once per Update.
        /// </summary>
        private readonly Dictionary<int, bool> _keysPressed = new Dictionary<int, bool>(16);

        public void AddListenerKeyDown(KeyCode key, Action onKeyPressedAction, GameObject layer = null, int priority = 0)
        {
            AddListener(key, null, onKeyPressedAction, priority, false, layer);
        }

        public void AddListenerKeyDown(KeyCode key, HotkeysAction handler, GameObject layer = null, int priority = 0)
        {
            AddListener(key, handler, null, priority, false, layer);
        }

        public void RemoveListenerKeyDown(KeyCode key, Action onKeyPressedAction)
        {
            RemoveListener(key, null, onKeyPressedAction, false);
        }

        public void RemoveListenerKeyDown(KeyCode key, HotkeysAction handler)
        {
            RemoveListener(key, handler, null, false);
        }

        /// <summary>
        /// AddListenerKeyHold suppose to have layers with small of elements.
        /// </summary>
        public void AddListenerKeyHold(KeyCode key, HotkeysAction handler, GameObject layer = null)
        {
            AddListener(key, handler, null, 0, true, layer);
        }

        public void RemoveListenerKeyHold(KeyCode key, HotkeysAction handler)
        {
            RemoveListener(key, handler, null, true);
        }

        /// <summary>
        /// Be careful, don't call it when iterating
        /// </summary>
        public void RemoveAllForLayer(GameObject layer)
        {
            if (layer == null)
            {
                Debug.LogError("[HotkeysManager] RemoveAllForLayer with layer null");
                return;
            }
            // RemoveAt(i--) re-checks the entry that shifted into slot i. Pending entries in
            // _toAdd are removed the same way.
            for (var i = 0; i < _listeners.Count; i++)
            {
                if (_listeners[i].Layer == layer)
                {
                    _listeners.RemoveAt(i--);
                }
            }
            for (var i = 0; i < _toAdd.Count; i++)
            {
                if (_toAdd[i].Layer == layer)
                {
                    _toAdd.RemoveAt(i--);
                }
            }
        }

        public void Update()
        {
            if (Time.realtimeSinceStartup < DisableToTime)
            {
                return;
            }
            var inInput = InputFieldFocused.IsInputFieldFocused();
            if (!inInput)
            {
                _lock = true;
                _keysPressed.Clear();
                // Walking from the end runs higher priorities first, and for equal priorities the
                // later-added listener runs first. Example: Escape listeners at priorities 0 and 5
                // are stored as [0, 5]. The 5 runs first, and if it returns true the cache entry
                // becomes false, so the 0 never fires.
                for (var i = _listeners.Count - 1; i >= 0; --i)
                {
                    // Callbacks may remove listeners and shrink the list below i. Such indexes are
                    // skipped.
                    if (i >= _listeners.Count) continue; // if removed from other listner
                    var listener = _listeners[i];
                    var key = listener.Key;
                    // Setting a flag bit for hold listeners keeps a held key and a just-pressed
                    // key in separate cache entries.
                    var uniqueKey = listener.Hold ? (int) listener.Key | 0x800000 : (int) listener.Key;
                    bool keyDown;
                    if (!_keysPressed.TryGetValue(uniqueKey, out keyDown))
                    {
                        keyDown = listener.Hold ? Input.GetKey(key) : Input.GetKeyDown(key);
                        // Keypad Enter counts as Return for Return listeners.
                        if (!keyDown && key == KeyCode.Return)
                        {
                            keyDown = listener.Hold ? Input.GetKey(KeyCode.KeypadEnter) : Input.GetKeyDown(KeyCode.KeypadEnter);
                        }
                        if (keyDown && _lastInInputField && (key == KeyCode.Escape || key == KeyCode.Return || key == KeyCode.KeypadEnter))
                        {
                            keyDown = false; //Last update input field!
                        }
                        _keysPressed.Add(uniqueKey, keyDown);
                    }
                    if (keyDown)
                    {
                        // An Action callback always counts as handling the key. A HotkeysAction
                        // counts only when it returns true.
                        bool handle = listener.Listener != null && listener.Listener(key);
                        if (listener.Listener2 != null)
                        {
                            listener.Listener2();
                            handle = true;
                        }

                        //Many listeners in different priority*Layer can be attached to single KeyDown, but only single one should handle single key event
                        if (handle)
                        {
                            _keysPressed[uniqueKey] = false;
                        }
                    }
                }
                _lock = false;
            }

            // Pending listeners are appended to the end of _listeners after the walk. This also
            // happens on frames when an input field is focused.
            if (_toAdd.Count > 0)
            {
                _listeners.AddRange(_toAdd);
                _toAdd.Clear();
            }
            _lastInInputField = inInput;
        }

        /// <summary>
        /// One registration. The public Add methods set at most one of Listener and Listener2.
        /// </summary>
        private class HListener
        {
            public readonly KeyCode Key;

            public readonly bool Hold;

            public readonly HotkeysAction Listener;

            public readonly Action Listener2;

            public readonly int Priority;

            public readonly GameObject Layer;

            public HListener(KeyCode key, bool hold, HotkeysAction listener, Action onKeyPressedAction, int priority, GameObject layer)
            {
                Key = key;
                Hold = hold;
                Listener = listener;
                Listener2 = onKeyPressedAction;
                Priority = priority;
                Layer = layer;
            }
        }

        /// <summary>
        /// Routes the new entry to _toAdd while Update is iterating, and otherwise inserts it
        /// straight into the sorted _listeners.
        /// </summary>
        private void AddListener(KeyCode key, HotkeysAction handler, Action onKeyPressedAction, int priority, bool hold, GameObject layer)
        {
            var tmp = new HListener(key, hold, handler, onKeyPressedAction, priority, layer);
            if (_lock)
            {
                InsertByPriority(_toAdd, tmp);
            }
            else
            {
                InsertByPriority(_listeners, tmp);
            }
        }

        /// <summary>
        /// Scans back to the last entry whose priority is not above the new one and inserts just
        /// after it; with no such entry it inserts at 0.
        /// </summary>
        private void InsertByPriority(List<HListener> ar, HListener listener)
        {
            int i;
            for (i = ar.Count - 1; i >= 0; --i)
            {
                if (ar[i].Priority <= listener.Priority)
                {
                    break;
                }
            }
            // Example: with priorities [0, 0, 5] and a new 0, the scan stops at index 1 and
            // inserts at index 2, after the existing zeros.
            ar.Insert(i + 1, listener);
        }

        /// <summary>
        /// Removes only the first entry that matches key, hold mode and the given delegate,
        /// searching _listeners before _toAdd. The result says whether an entry was found.
        /// </summary>
        private bool RemoveListener(KeyCode key, HotkeysAction handler, Action onKeyPressedAction, bool hold)
        {
            for (var i = 0; i < _listeners.Count; i++)
            {
                var tmp = _listeners[i];
                if (tmp.Key == key && tmp.Hold == hold)
                {
                    if (handler != null && tmp.Listener == handler || onKeyPressedAction != null && tmp.Listener2 == onKeyPressedAction)
                    {
                        _listeners.RemoveAt(i);
                        return true;
                    }
                }
            }
            for (var i = 0; i < _toAdd.Count; i++)
            {
                var tmp = _toAdd[i];
                if (tmp.Key == key && tmp.Hold == hold)
                {
                    if (handler != null && tmp.Listener == handler || onKeyPressedAction != null && tmp.Listener2 == onKeyPressedAction)
                    {
                        _toAdd.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
