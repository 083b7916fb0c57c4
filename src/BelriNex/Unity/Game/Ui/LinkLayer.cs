/*
 * Links the account by code in two ways. In the old branch it requests a code from
 * Share.Client.Auth and shows it in spaced groups of four with a countdown. In the new branch the
 * player types a code, checked on each edit, and ApplyLink sends it while the UI is frozen. Auth
 * events are handled only while the layer is active. Success or failure unfreezes the UI and
 * clears _switching, and success also closes the scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;
using Client.Net;
using Common.Net;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Localization;

namespace BelriNex.Unity.Game.Ui
{
    public class LinkLayer : UiLayerWithFrame
    {
        public GameObject OldNewPanel;
        public GameObject OldPanel;
        public GameObject NewPanel;
        public TextMeshProUGUI OldCodeText;
        public TMP_InputField NewCodeInput;
        public Button NewCodeButton;
        public CountDownTimerScript Timeleft;
        /// <summary>
        /// True from NewCodeOk until Switched or SwitchFailed, and Close is ignored while it is
        /// set.
        /// </summary>
        private bool _switching;

        public LinkLayer()
        {
        }

        public void Init()
        {
            Header.SetClose(Close);
        }

        public void Close()
        {
            if (_switching) return;
            Scene.Close();
        }

        /// <summary>
        /// Returns to the choice panel and hides the back button, since the choice is the first
        /// step.
        /// </summary>
        public void Show()
        {
            Header.SetBack(null);
            OldNewPanel.SetActive(true);
            OldPanel.SetActive(false);
            NewPanel.SetActive(false);
            ShareUtils.Push(Scene);
        }

        /// <summary>
        /// Subscribes only while the layer is active, so auth replies that arrive while it is
        /// hidden are not handled here.
        /// </summary>
        protected override void ActiveChanged(bool value)
        {
            base.ActiveChanged(value);
            if (value)
            {
                Share.Client.Auth.SwitchFailed += SwitchFailed;
                Share.Client.Auth.Switched += Switched;
            }
            else
            {
                Share.Client.Auth.SwitchFailed -= SwitchFailed;
                Share.Client.Auth.Switched -= Switched;
            }
        }

        private void Switched(global::Common.Nexus.ObjectId arg1, byte[] arg2)
        {
            _switching = false;
            Share.UiEngine.Freezer.Unfreeze(FreezeType.ApplyLink);
            Scene.Close();
        }

        /// <summary>
        /// Trims, removes spaces and lowercases, so " AbCd efGh " becomes "abcdefgh"; a code copied
        /// in its spaced, uppercase display form is therefore accepted.
        /// </summary>
        private string InputText()
        {
            return NewCodeInput.text.Trim().Replace(" ", string.Empty).ToLowerInvariant();
        }

        public void NewCodeUpdated()
        {
            NewCodeButton.interactable = AuthService.CheckCode(InputText());
        }

        /// <summary>
        /// Any result not listed falls back to the bad-code text and logs an error.
        /// </summary>
        private void SwitchFailed(global::Common.Nexus.ObjectId obj, SwitchResult result)
        {
            Share.UiEngine.Freezer.Unfreeze(FreezeType.ApplyLink);
            _switching = false;
            string lang;
            switch (result)
            {
                case SwitchResult.NotAvailable:
                    lang = "SettingsLayer.Link.NotAvailable";
                    break;
                case SwitchResult.TooFrequently:
                    lang = "SettingsLayer.Link.TooFrequent";
                    break;
                case SwitchResult.UnknownCode:
                    lang = "SettingsLayer.Link.BadCode";
                    break;
                default:
                    lang = "SettingsLayer.Link.BadCode";
                    Debug.LogErrorFormat("unknown code {0}", result);
                    break;
            }
            MessageBoxLayer.Warning(LangUtils.Lang(lang));
        }
        /// <summary>
        /// Freezes the UI until Switched or SwitchFailed unfreezes it.
        /// </summary>
        public void NewCodeOk()
        {
            Share.Client.Auth.ApplyLink(InputText());
            _switching = true;
            Share.UiEngine.Freezer.Freeze(FreezeType.ApplyLink);
        }

        /// <summary>
        /// Shows placeholder dots until CodeReceived replaces them.
        /// </summary>
        public void OnLinkAsOld()
        {
            Header.SetBack(Show);
            OldNewPanel.SetActive(false);
            OldPanel.SetActive(true);
            OldCodeText.text = "......";
            Share.Client.Auth.RequestLink(CodeReceived);
        }

        /// <summary>
        /// Splits the code into groups of four; "abcdefghij" becomes "ABCD EFGH IJ". The capacity
        /// leaves room for one separator per four characters.
        /// </summary>
        private void CodeReceived(string code, DateTime till)
        {
            var b = new StringBuilder(code.Length + code.Length / 4 + 1);
            for (var i = 0; i < code.Length; i += 4)
            {
                if (i != 0)
                    b.Append(" ");
                b.Append(code.Substring(i, Math.Min(4, code.Length - i)));
            }
            OldCodeText.text = b.ToString().ToUpperInvariant();
            Timeleft.Set(till).Start();
        }

        public void OnLinkAsNew()
        {
            Header.SetBack(Show);
            OldNewPanel.SetActive(false);
            NewPanel.SetActive(true);
            NewCodeButton.interactable = false;
            NewCodeInput.text = string.Empty;
            NewCodeInput.Select();
            NewCodeInput.ActivateInputField();
        }

        /// <summary>
        /// Passes the displayed text, which is spaced and uppercase, not the raw code.
        /// </summary>
        public void OnClick()
        {
            TextEditMenuLayer.OpenMenu(OldCodeText.text);
        }
    }
}
