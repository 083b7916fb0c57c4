/*
 * Builds and runs a popup of actions for the user behind a label. A static entry point creates one
 * hidden layer and reuses it after that. ShowUserMenu stores the label, the optional clan member
 * and the text in fields, sets each button on or off, and then opens the menu. Each button handler
 * reads those fields to call the clan or chat client, shows a localized result box and closes the
 * menu. The base class adds info, visit and clan-view actions that read the same label.
 */
using System;
using Common.Net;
using Common.Nexus;
using JetBrains.Annotations;
using BelriNex.Model.Clan;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home {
	public class UserLabelMenuLayer : UserMenuLayerBase {
		public GameObject InviteButton;
		public GameObject Promote;
		public GameObject Demote;
		public GameObject KickOut;
		public GameObject ReportButton;
		public GameObject MuteButton;
		public GameObject Line;
		public GameObject CopyButton;

		private ClanMember _clanMember;
		private string _text;

		/// <summary>
		/// The one shared layer, created on the first open and reused after that; Close does
		/// nothing until it exists.
		/// </summary>
		private static UserLabelMenuLayer _instance;

		public static void OpenUserMenu(UserLabelScript userLabelScript, ClanMember clanMember = null, string text = null) {
			// && binds tighter than ||, so this returns for a null label, or for the player's own
			// label when text is null. An empty string on the player's own label gets past this
			// check, and ShowUserMenu then stops on it.
			if (userLabelScript == null || (userLabelScript.GetUserId() == Share.Client.Auth.User) && (text == null)) return;

			if (_instance == null) {
				// Left inactive here; ShowUserMenu sets up the buttons before it calls OpenMenu.
				_instance = Share.UiLayerManager.InstantiateLayer<UserLabelMenuLayer>(LayerUiMode.Popup);
				_instance.gameObject.SetActive(false);
			}

			_instance.ShowUserMenu(userLabelScript, clanMember, text);
		}

		public static void Close() {
			if (_instance != null) {
				_instance.CloseMenu();
			}
		}




		/// <param name="clanMember">If not null - available Promote/Demote/KickOut actions</param>
		/// <param name="text">If not empty - available copyto clipboard action</param>
		private void ShowUserMenu(UserLabelScript userLabelScript, ClanMember clanMember, string text) {
			if (userLabelScript == null) return;

			var meUser = Share.User;

			bool isMe = userLabelScript.GetUserId() == meUser.Id;
			bool textAvailable = !string.IsNullOrEmpty(text);

			// On the player's own label the only action is copying, so with no text the method
			// returns before any field is assigned.
			if (isMe && !textAvailable) return;

			if (userLabelScript.ClanInfo == null) {
				// Clan actions need both the member record and the label's clan info. Clearing the
				// member here also means ClanInfo is present whenever _clanMember is set, which
				// the isInMyClan line relies on.
				clanMember = null;
			}

			UserLabelScript = userLabelScript;
			_clanMember = clanMember;
			_text = text;

			#region Сначало выключаем все кроме того что нужно


			if (isMe) {
				UserName.gameObject.SetActive(false);
			}
			else {
				UserName.gameObject.SetActive(true);
				UserName.text = UserLabelScript.Username.text;
			}

			InfoButton.SetActive(!isMe);
			VisitButton.SetActive(!isMe);

			InviteButton.SetActive(
				!isMe
				&& (meUser.Clan != ObjectId.None)
				&& (UserLabelScript.ClanInfo == null)
				&& ClanPermissions.CanInvite(meUser.ClanRank)
				);

			ViewClanButton.SetActive(!isMe && (_clanMember == null)
				&& (UserLabelScript.ClanInfo != null));

			ReportButton.SetActive(!isMe && UserLabelScript.CompareTag("GlobalChatMessages"));
			// This reads ReportButton's state, so it must stay after the line above. Both buttons
			// appear only for other users on labels tagged GlobalChatMessages.
			MuteButton.SetActive(!isMe && ReportButton.activeSelf);

			// The separator is hidden on the player's own label, where copy is the only button.
			Line.SetActive(isMe ? false : textAvailable);
			CopyButton.SetActive(textAvailable);
			#endregion


			var myRank = meUser.ClanRank;
			var isInMyClan = _clanMember != null && meUser.Clan == UserLabelScript.ClanInfo.Id;

			// Promotion subtracts 1 from the rank, so lower enum values are higher ranks. A Leader
			// cannot be promoted and a Newbie cannot be demoted, and ClanPermissions must also
			// allow the player's rank to change the member's rank.
			Promote.SetActive(!isMe && isInMyClan && _clanMember.Rank != ClanRank.Leader && ClanPermissions.CanChangeRank(myRank, _clanMember.Rank));
			Demote.SetActive(!isMe && isInMyClan && _clanMember.Rank != ClanRank.Newbie && ClanPermissions.CanChangeRank(myRank, _clanMember.Rank));
			KickOut.SetActive(!isMe && isInMyClan && ClanPermissions.CanRemove(myRank, _clanMember.Rank));

			OpenMenu();
		}

		public void OnInviteButtonClick() {
			MessageBoxLayer.ShowClanInvite(UserLabelScript.GetUserId(), UserLabelScript.GetUserName());
			CloseMenu();
		}

		public void OnRemoveMemberButtonClick() {
			// The dismissal is sent only once the dialog returns the reason text; the reply goes
			// to OnRemoveClanMemberReply.
			Action<string> onInvite = (reason) => Share.Client.Clan.Dismiss(UserLabelScript.GetUserId(), reason, OnRemoveClanMemberReply);

			MessageBoxLayer.ShowInputTextDialog(LangUtils.Lang("MessageBox.RemoveClanMember.Question", UserLabelScript.GetUserName()),
				LangUtils.Lang("MessageBox.RemoveClanMember.Placeholder"), onInvite,
				LangUtils.Lang("MessageBox.RemoveClanMember.ActionText"), 0, LangUtils.Lang("MessageBox.RemoveClanMember.DefaultMessage"));
			CloseMenu();
		}

		void OnRemoveClanMemberReply(ClanReply reply) {
			string text;
			// Only a successful dismissal passes false to Warning; every other reply passes true.
			var close = true;
			switch (reply) {
				case ClanReply.Success:
					text = LangUtils.Lang("MessageBox.RemoveClanMember.Success", UserLabelScript.GetUserName());
					close = false;
					break;
				case ClanReply.NoSuchMember:
					text = LangUtils.Lang("MessageBox.RemoveClanMember.NoSuchMember");
					break;
				case ClanReply.Denied:
					text = LangUtils.Lang("MessageBox.RemoveClanMember.Denied");
					break;
				default:
					Debug.LogWarning("Unhandled remove clan member ClanReply: " + reply);
					text = LangUtils.Lang("MessageBox.RemoveClanMember.Failed");
					break;
			}
			MessageBoxLayer.Warning(text, close);
		}

		public void OnPromoteButtonClick() {
			CloseMenu();
			// A member whose Rank is Leader + 1 would become Leader, so DoPromote waits for the
			// confirmation dialog. Other promotions are sent at once. _clanMember stays set after
			// CloseMenu, so DoPromote can still read it.
			if (_clanMember.Rank - 1 == ClanRank.Leader) {
				MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("MessageBox.ChangeRank.Header"), LangUtils.Lang("MessageBox.ChangeRank.Txt", UserLabelScript.GetUserName()), DoPromote);
			} else {
				DoPromote();
			}
		}

		private void DoPromote() {
			// The stored member is not updated, so the reply handler works out the same target
			// rank again from _clanMember.
			Share.Client.Clan.ChangeRank(_clanMember.User, _clanMember.Rank - 1, reply => OnChangeRankClanReply(reply, true));
		}

		public void OnDemoteButtonClick() {
			Share.Client.Clan.ChangeRank(_clanMember.User, _clanMember.Rank + 1, reply => OnChangeRankClanReply(reply, false));
			CloseMenu();

		}

		private void OnChangeRankClanReply(ClanReply reply, bool promotion) {
			string text;
			switch (reply) {
				case ClanReply.Success:
					if (promotion) {
						text = LangUtils.Lang("MessageBox.ChangeRank.Promoted", UserLabelScript.GetUserName(), GetRankText(_clanMember.Rank - 1));
					} else {
						text = LangUtils.Lang("MessageBox.ChangeRank.Demoted", UserLabelScript.GetUserName(), GetRankText(_clanMember.Rank + 1));
					}
					break;
				case ClanReply.Denied:
					text = LangUtils.Lang("MessageBox.ChangeRank.Denied");
					break;
				case ClanReply.NoSuchMember:
					text = LangUtils.Lang("MessageBox.ChangeRank.NoSuchMember");
					break;
				default:
					Debug.LogWarning("Unhandled change rank ClanReply: " + reply);
					text = LangUtils.Lang("MessageBox.ChangeRank.Failed");
					break;
			}
			MessageBoxLayer.Warning(text, true);
		}

		private static string GetRankText(ClanRank rank) {
			// The "G" format gives the enum member's name, so ClanRank.Leader looks up the key
			// "ClanRank.Leader".
			return LangUtils.Lang("ClanRank." + rank.ToString("G"));
		}

		public void OnReportButtonClick() {
			// The complaint is sent only after the user confirms; the question uses the name shown
			// in the menu.
			MessageBoxLayer.ShowConfirmationDialog(LangUtils.Lang("UserLabelMenuLayer.Confirmation", UserName.text), () => Share.Client.Chat.Complaint(UserLabelScript.GetUserId(), ComplaintReplyHandler));
			CloseMenu();
		}

		public void OnMuteButtonClick() {
			Share.Client.Chat.Ignore(UserLabelScript.GetUserId());
			CloseMenu();
		}

		public void OnCopyButtonClick() {
			UiUtils.CopyToClipboard(_text);
			Close();
		}

		/// <summary>
		/// Static, so it reads no menu fields. Only Success passes false to Warning.
		/// </summary>
		private static void ComplaintReplyHandler(ComplaintReply complaintReply) {
			string text;
			bool close = true;
			switch (complaintReply) {
				case ComplaintReply.Success:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.Success");
					close = false;
					break;
				case ComplaintReply.AlreadyComplainted:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.AlreadyComplainted");
					break;
				case ComplaintReply.NoSuchMember:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.NoSuchMember");
					break;
				case ComplaintReply.NotInChat:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.NotInChat");
					break;
				case ComplaintReply.TooMany:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.TooMany");
					break;
				default:
					text = LangUtils.Lang("ChatLayer.ComplaintReply.Failed");
					Debug.LogWarning("Unhandled complaint reply: " + complaintReply);
					break;
			}

			MessageBoxLayer.Warning(text, close);
		}
	}

	public abstract class UserMenuLayerBase : MenuLayerBase {
		public TMPro.TextMeshProUGUI UserName;

		public GameObject InfoButton;
		public GameObject VisitButton;
		public GameObject ViewClanButton;

		/// <summary>
		/// The derived menu sets this before opening. The ids below read it, and ClanId also needs
		/// ClanInfo, which UserLabelMenuLayer checks before it shows the clan button.
		/// </summary>
		[CanBeNull] protected UserLabelScript UserLabelScript;

		protected virtual ObjectId ClanId { get { return UserLabelScript.ClanInfo.Id; } }
		protected virtual ObjectId UserId { get { return UserLabelScript.GetUserId(); } }

		public virtual void OnInfoButtonClick() {
			CloseMenu();
			Share.PrimaryScenes.ShowUserInfo(UserId);
		}

		public virtual void OnVisitButtonClick() {
			Share.PrimaryScenes.ShowSeeUser(UserId, true);
			CloseMenu();
		}

		public virtual void OnViewClanButtonClick() {
			Share.PrimaryScenes.ShowClanInfo(ClanId);

			CloseMenu();
		}

	}
}
