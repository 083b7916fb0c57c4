/*
 * Shows one reusable popup for entering a new name. ShowDialog creates and initializes the popup
 * once and keeps it in a static field, and every call to Show resets the warning, the info text,
 * the input and the close button. RenameUser first calls Rename with false and only calls it again
 * with true once the reply is Success and the profanity filter has passed or been acknowledged.
 * _closed blocks submits after the popup closes, and _fails counts attempts for tutorial
 * statistics.
 */
using System;
using Client.Chat;
using Common.Nexus;
using BelriNex.Model.User;
using TMPro;
using UnityEngine;
using Unity.Localization;
using Unity.Utils;
using KeyCode = UnityEngine.KeyCode;

namespace BelriNex.Unity.Game.Ui.Home
{
    public class RenameUserLayer : UiLayerWithFrame
    {
        /// <summary>
        /// The only instance, shared by the static methods. It stays null until the first
        /// ShowDialog and is reused after that.
        /// </summary>
        private static RenameUserLayer _layer;

        public static readonly Antimat Antimat = new Antimat("<вц>");

        public TMP_InputField Input;

        public GameObject Warning;

        public GameObject Info;

        public GameObject Window;

        /// <summary>
        /// When false, Close does nothing and the header gets no close callback, so the user must
        /// finish renaming.
        /// </summary>
        private bool _canCancel;
        /// <summary>
        /// Set when the popup closes, whether by Close or by a successful rename. RenameUser
        /// returns early while it is set, so a late Enter cannot rename again.
        /// </summary>
        private bool _closed;
        /// <summary>
        /// Counts rejected replies and profanity warnings. Show never resets it, so the count
        /// carries across openings of the dialog.
        /// </summary>
        private int _fails;

        public static bool IsShown()
        {
            return _layer != null && _layer.Active;
        }

        public static void ShowDialog(bool canCancel)
        {
            if (_layer == null)
            {
                // The layer is created inactive so that Init and the input validator are in place
                // before Show activates it.
                _layer = Share.UiLayerManager.InstantiateLayer<RenameUserLayer>(global::Unity.GameEngine.LayerUiMode.Popup);
                _layer.gameObject.SetActive(false);
                _layer.Init();
                _layer.Input.onValidateInput = ShareUtils.NameCharacterValidate;
            }

            _layer.Show(canCancel);
        }

        private void Show(bool canCancel)
        {
            if (Application.isMobilePlatform)
            {
                // On mobile the window is moved up by the gap between the screen height and the
                // window's top, which puts its top edge at the top of the screen.
                var window = Window.RectTransform();
                window.position += new Vector3(0, Screen.height - Window.TopWorld(), 0);
            }

            if (QuestsUtils.InTutorial())
            {
                Share.Statistic.SendEvent("wnd_enter_name_open", "t_sec_total", ((int)(DateTime.UtcNow - Share.StartTime).TotalSeconds).ToString(), true);
            }

            _closed = false;
            Warning.SetActive(false);
            // The info block is only shown when renaming is mandatory.
            Info.SetActive(!canCancel);
            Input.text = string.Empty;
            _canCancel = canCancel;
            // Passing null removes the close action from the header when the dialog cannot be
            // cancelled.
            Header.SetClose(canCancel ? Close : (System.Action)null);
            Active = true;
            Input.Select();
            Input.ActivateInputField();
        }

        private void Init()
        {
            transform.SetAsLastSibling();
            Input.characterLimit = 12;
        }

        public void Close()
        {
            if (_canCancel)
            {
                _closed = true;
                Active = false;
            }
        }

        public void OnEndEdit(string s)
        {
            // onEndEdit also fires when the field loses focus, so only Return or keypad Enter
            // submits the name.
            if (UnityEngine.Input.GetKeyDown(KeyCode.Return) || UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                RenameUser();
            }
        }

        public void RenameUser()
        {
            if (_closed)
            {
                return;
            }

            var name = Input.text.Trim();
            var reply = Share.Client.City.Rename(name, false);
            // Only a Success reply from the first Rename call leads to the second call with true.
            // Any other reply counts as a failure and is shown in a message box.
            if (reply == ChangeCityReply.Success)
            {
                var name2 = Antimat.RemoveMat(name, false);
                // The first time the filter changes the name, the warning replaces the info and
                // the submit stops. If the same name is submitted again while the warning is
                // visible, it goes through unchanged.
                if (name2 != name && !Warning.activeSelf)
                {
                    Warning.SetActive(true);
                    Info.SetActive(false);
                    _fails++;
                    return;
                }

                if (QuestsUtils.InTutorial())
                {
                    var data = new System.Collections.Generic.Dictionary<string, string>();
                    data["n_enter"] = (_fails + 1).ToString();
                    data["name"] = name;
                    Share.Statistic.SendEvent("enter_name_finish", data, true);
                }

                Share.Client.City.Rename(name, true);
                _closed = true;
                Active = false;
            }
            else
            {
                _fails++;
            }

            // A message box appears on every failure, and on success only when the dialog was
            // cancellable.
            if (_canCancel || reply != ChangeCityReply.Success)
            {
                MessageBoxLayer.ShowRenameReply(reply);
            }
        }

        public void OnInputChanged()
        {
            // TextMeshPro tags are stripped on every change so that typed markup cannot style the
            // name.
            Input.text = StringUtils.RemoveTextMeshProTags(Input.text, false);
        }
    }
}
