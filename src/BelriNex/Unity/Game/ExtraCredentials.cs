/*
 * Links a social account to the current player and, when the server reports other accounts tied to
 * it, offers to switch to one of them. AddCredentials sends the credentials, freezes a UI block
 * and waits for OtherIds. OnOtherIds unfreezes, queues the ids and prompts for the first one whose
 * user info is valid, subscribing to user-info updates if some info is still invalid. Cancelling
 * re-queues the prompt for the next stored id. Accepting calls Switch, which freezes again until
 * Switched or SwitchFailed fires. Reset clears the queue, the chosen target and the subscriptions.
 */
namespace BelriNex.Unity.Game
{
    using System.Collections.Generic;
    using global::Common.Nexus;
    using Model.Types;
    using global::Model.Types;
    using UnityEngine;
    using global::Common.Net;
    using System;
    using Common;
    using global::Unity.Localization;
    using Ui;

    public static class ExtraCredentials
	{
        /// <summary>
        /// Freezer block id held during linking and switching. Every unfreeze must use the same id.
        /// </summary>
        private const int OldBaseSwitchBlockId = 4;

        /// <summary>
        /// Account picked in the latest prompt. It is ObjectId.Bad after Reset.
        /// </summary>
        private static ObjectId _switchId;
		/// <summary>
		/// Candidate accounts not yet prompted. Ids are removed once prompted or once their updated
		/// info is invalid.
		/// </summary>
		private static readonly List<ObjectId> OtherIds = new List<ObjectId>();

        public static void AddCredentials(UserCredentialsType type, string id, string token)
        {
            // The token is never written out, only shown as empty or hidden, and only in debug
            // builds.
            if (Share.IsDebug)
            {
                Debug.Log("AddCredentials.type=" + type + " id=" + id + " token=" + (string.IsNullOrEmpty(token) ? "<empty>" : "<hidden>"));
            }
            else
            {
                Debug.Log("AddCredentials.type=" + type + " id=" + id);                
            }
            // Removing before adding keeps exactly one subscription, however often this is called.
            Share.Client.Auth.OtherIds -= OnOtherIds;
            Share.Client.Auth.OtherIds += OnOtherIds;

            var data = AuthData.CreateSocial(type, id, token);
			Share.Client.Auth.ExtraCredentials(data);
            Share.UiEngine.Freezer.Freeze(OldBaseSwitchBlockId, true);

            // The linked flag is set as soon as the request is sent. OnOtherIds and cancelling
            // clear it again when other accounts exist. Other credential types set no flag.
            switch(type)
            {
                case UserCredentialsType.Google:
                    PlatformLoginUtils.Linked2GooglePlay = true;
                    break;
                case UserCredentialsType.Facebook:
                    PlatformLoginUtils.Linked2Facebook = true;
                    break;
                case UserCredentialsType.GameCenter:
                    PlatformLoginUtils.Linked2GameCenter = true;
                    break;
            }
        }

        public static void AddCredentialsDebug()
        {
            Share.Client.Auth.OtherIds -= OnOtherIds;
            Share.Client.Auth.OtherIds += OnOtherIds;

            var data = AuthData.CreateSocial(UserCredentialsType.Vk, "23541235", string.Empty);
            Share.Client.Auth.ExtraCredentials(data);
        }

        public static void Switch(ObjectId id)
        {
            // Resetting first drops leftover candidates and subscriptions, so no stale prompt
            // appears after the switch.
            Reset();
            Share.Client.Auth.Switched -= Unfreeze;
            Share.Client.Auth.Switched += Unfreeze;
            Share.Client.Auth.SwitchFailed -= Unfreeze;
            Share.Client.Auth.SwitchFailed += Unfreeze;
            Share.UiEngine.Freezer.Freeze(OldBaseSwitchBlockId, true);
            Share.Client.Auth.Switch(id);
        }

        /// <summary>
        /// There are two overloads so that one handler fits each auth event's signature.
        /// </summary>
        private static void Unfreeze(ObjectId arg1, SwitchResult arg2)
        {
            Share.UiEngine.Freezer.Unfreeze(OldBaseSwitchBlockId);
        }

        private static void Unfreeze(ObjectId arg1, byte[] arg2)
        {
            Share.UiEngine.Freezer.Unfreeze(OldBaseSwitchBlockId);
        }

        public static void Reset()
        {
            _switchId = ObjectId.Bad;
            OtherIds.Clear();
            Share.Client.Auth.OtherIds -= OnOtherIds;
            Share.Client.Info.User.Updated -= UserUpdated;
            PlatformLoginUtils.LinkedReset();
        }

        private static void OnOtherIds(IList<ObjectId> ids)
        {
            Share.UiEngine.Freezer.Unfreeze(OldBaseSwitchBlockId);

            Debug.Log("OnOtherId " + (ids != null ? "+" + ids.Count : "<null>"));
            bool any = false;
            if (ids != null && ids.Count > 0)
            {
                // When other accounts are reported, all linked flags are cleared.
                PlatformLoginUtils.LinkedReset();
                OtherIds.AddRange(ids);
                foreach (var id in ids)
                {
                    var info = Share.Client.Info.User.Get(id);
                    // If any reported account's info is not yet valid, the handler listens for
                    // updates so it can prompt once that data arrives.
                    if (!info.Valid()) any = true;
                }
            }

            if (any)
            {
                Share.Client.Info.User.Updated -= UserUpdated;
                Share.Client.Info.User.Updated += UserUpdated;
            }

            ShowPrompt();
        }

        private static void ShowPrompt()
        {
            // Shows at most one prompt, for the first valid id. If none is valid yet, UserUpdated
            // shows it later.
            foreach (var id in OtherIds)
            {
                var info = Share.Client.Info.User.Get(id);
                if (info.Valid())
                {
                    ShowPrompt(info);
                    break;
                }
            }
        }

        private static void ShowPrompt(UserInfo info)
        {
            // The id leaves the queue before the dialog opens, so a cancel moves on to the next
            // candidate.
            OtherIds.Remove(info.Id);
            _switchId = info.Id;

            var name = !string.IsNullOrEmpty(info.Name) ? info.Name : info.Id.ToString();
            var header = LangUtils.Lang("SettingsLayer.OldBase.Header");
            var body = LangUtils.Lang("SettingsLayer.OldBase.Text", name, info.Level, info.Rating);
            var accept = LangUtils.Lang("SettingsLayer.OldBase.Switch");
            Action apply = DoSwitch;
            var cancel = LangUtils.Lang("SettingsLayer.OldBase.Cancel");
            MessageBoxLayer.ShowConfirmationDialog(header, body, accept, apply, cancel, DoCancel);
        }

        private static void DoCancel()
        {
            Debug.Log("[SwitchBase] cancel switch to " + _switchId);
            // The next candidate is prompted after a 300 ms delay through the client context
            // queue.
            Share.ClientContext.Enqueue(ShowPrompt, TimeSpan.FromMilliseconds(300));
            PlatformLoginUtils.LinkedReset();
        }

        private static void DoSwitch()
        {
            Debug.Log("[SwitchBase] switch to " + _switchId);
            Switch(_switchId);
        }

        private static void UserUpdated(ObjectId id, UserInfo info)
        {
            if (OtherIds.Contains(id))
            {
                if (info.Valid())
                {
                    // A prompt opens only when no message box is active, which avoids stacking
                    // dialogs. An id whose updated info is invalid is dropped instead.
                    if (!MessageBoxLayer.Instantiate().Active) ShowPrompt(info);
                }
                else
                 {
                    OtherIds.Remove(id);
                }
            }
        }
    }
}
