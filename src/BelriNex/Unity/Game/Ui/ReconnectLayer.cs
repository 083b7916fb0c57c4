/*
 * Message layer with an optional action button. ShowText sets the text, the button label and a
 * callback that the button, the header close and the Return key all trigger through OnAction,
 * which also records user activity. The Return hotkey is registered while the layer is active and
 * removed with all of this layer's hotkeys when it hides.
 */
using BelriNex.Unity.Game.Ui.Home;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui
{
    public class ReconnectLayer : UiLayerWithFrame
    {
        public TextMeshProUGUI MessageText;
        public TextMeshProUGUI ActionText;
        public Button ActionButton;
        private Action _onAction;
        private bool _inited;

        public void OnAction()
        {
            Share.UiEngine.UpdateLastAction();
            if (_onAction != null)
                _onAction();
        }

        internal void ShowText(string text, string buttonText, Action onButtonClick)
        {
            Debug.Log("ShowText " + text);
            if (!_inited)
            {
                // The header close is bound once; later ShowText calls only swap _onAction, which
                // OnAction reads when it runs.
                _inited = true;
                Header.SetClose(OnAction);
            }

            _onAction = onButtonClick;
            MessageText.text = text;
            // Null or empty button text hides the button, but close and Return still fire the
            // callback.
            if (string.IsNullOrEmpty(buttonText))
            {
                ActionButton.gameObject.SetActive(false);
            }
            else
            {
                ActionText.text = buttonText;
                ActionButton.gameObject.SetActive(true);
            }
        }

        public override void OnSceneActivated()
        {
        }

        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
                Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnAction, gameObject);
            else
                Share.Hotkeys.RemoveAllForLayer(gameObject);
        }
    }
}
