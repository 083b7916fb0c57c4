/*
 * Reports whether the EventSystem's current selection is a focused legacy InputField or
 * TextMeshPro TMP_InputField. The selected object and its input components are cached in static
 * fields, so GetComponent runs only when the selection changes, not on every poll.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace Unity.Utils
{
    public class InputFieldFocused
    {
        private static GameObject _lastSelected;
        private static InputField _lastText;
        private static TMP_InputField _lastTmp;

        public static bool IsInputFieldFocused()
        {
            EventSystem sys = EventSystem.current;
            if (sys != null)
            {
                GameObject newSelected = sys.currentSelectedGameObject;
                if (newSelected != _lastSelected)
                {
                    _lastSelected = newSelected;
                    _lastText = newSelected == null ? null : newSelected.GetComponent<InputField>();
                    // The legacy InputField takes precedence. TMP_InputField is looked up only
                    // when the object has no InputField, and it is cleared otherwise.
                    if (_lastText == null && newSelected != null)
                        _lastTmp = newSelected.GetComponent<TMP_InputField>();
                    else _lastTmp = null;
                }
                if (_lastSelected != null)
                {
                    if (_lastText != null)
                    {
                        return _lastText.isFocused;
                    }
                    if (_lastTmp != null)
                    {
                        return _lastTmp.isFocused;
                    }
                }
            }
            // Returns false when there is no EventSystem, nothing is selected, or the selection
            // has neither kind of input field.
            return false;
        }
    }
}
