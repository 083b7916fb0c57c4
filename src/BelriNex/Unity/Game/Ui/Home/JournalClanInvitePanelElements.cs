/*
 * Journal row for a clan invitation. ApplyContent fills it from the message and registers the clan
 * with UserLabelUpdater; the text, sender label and time are written later, when the updater calls
 * ShowInfo. Accept checks the bunker and clan membership locally before sending the join request,
 * and reject sends its request and turns the reply into a message box.
 */
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Clan;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Ui.Scroll;
using TMPro;
using Unity.Localization;
using TimeUtils = Unity.Localization.TimeUtils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
	public class JournalClanInvitePanelElements : JournalMessageItem, IUserLabel
	{
		public Button AcceptButton;
		public Button RejectButton;
		public TimeAgoScript TimeAgo;
		public UserLabelScript UserLabel;
		public TextMeshProUGUI Text;

		private Message _message;
		private string _param;
		private ObjectId _clanId;

		private void OnEnable()
		{
			// ApplyContent calls this directly when the row is already active, because OnEnable
			// doesn't fire again for a reused row.
			StartCoroutine(ResetSize(Content));
		}

		public void Fill(Message msg)
		{
			_message = msg;
			_param = msg.Header.Text;
			ObjectId clan = ((ClanMessageBody) _message.Body).Clan;
			// Passes the clan id from the previous Fill before the field is overwritten, so the
			// updater gets both the new clan and the earlier one for this label.
			UserLabelUpdater.Instance.RegisterClan(clan, this, _clanId);
			_clanId = clan;
		}

		void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
		{
			// Missing or invalid clan info clears the text and leaves the label and time
			// unchanged.
			if (info == null || !info.Valid())
			{
				Text.text = string.Empty;
				return;
			}

			string clanName = info.Name;
			UserLabel.SetUser(_message.Header.From, null, null);
			TimeAgo.SetTime(_message.Time);
			// A parameter "hi" is appended as ": hi"; an empty or null one adds nothing.
			string paramString = !string.IsNullOrEmpty(_param) ? string.Format(": {0}", _param) : _param;
			Text.text = string.Format("{0}{1}", global::Unity.Localization.LangUtils.Lang<string>("Journal.Mail.Invitation", clanName), paramString);
		}

		public void OnAccept()
		{
			ClanBunkerBuilding bunker = Share.City.Buildings.ClanBunker();
			// Joining requires a clan bunker of level 1 or higher.
			if (bunker == null || bunker.Level < 1)
			{
				MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("MessageBox.JoinClan.NoBunker"));
				return;
			}

			if (!Share.User.Clan.Empty)
			{
				MessageBoxLayer.Warning(global::Unity.Localization.LangUtils.Lang("Journal.AcceptInvite.AlreadyMember"));
				return;
			}

			Share.Client.Clan.Join(((ClanMessageBody)_message.Body).Clan, _message.Id, JoinClanReplyHandler);
		}

		private void JoinClanReplyHandler(ClanReply joinClanReply)
		{
			ObjectId clan = ((ClanMessageBody)_message.Body).Clan;
			ClanInfo info = Share.Client.Info.Clan.Get(clan, true);
			// An invalid clan info gives an empty name instead of failing.
			string clanName = !info.Valid() ? string.Empty : info.Name;
			MessageBoxLayer.ShowJoinClanReply(joinClanReply, clanName);
		}

		public void OnReject()
		{
			Share.Client.Clan.RejectInvite(_message.Id, RejectInviteReplyHandler);
		}

		private void RejectInviteReplyHandler(ClanReply joinClanReply)
		{
			string text;
			// Only success is shown as a normal message; every other reply is shown as a warning.
			bool isWarning = true;
			switch (joinClanReply)
			{
				case ClanReply.Success:
					ObjectId clan = ((ClanMessageBody)_message.Body).Clan;
					ClanInfo info = Share.Client.Info.Clan.Get(clan, true);
					string clanName = !info.Valid() ? string.Empty : info.Name;
					text = global::Unity.Localization.LangUtils.Lang<string>("Journal.RejectInvite.Success", clanName);
					isWarning = false;
					break;
				case ClanReply.InvitationRequired:
					text = global::Unity.Localization.LangUtils.Lang("Journal.RejectInvite.InvitationRequired");
					break;
				default:
					text = global::Unity.Localization.LangUtils.Lang("Journal.RejectInvite.Failed");
					// Unrecognised replies are also logged.
					Debug.Log("Unhandled JoinClan reply: ClanReply = " + joinClanReply);
					break;
			}

			MessageBoxLayer.Warning(text, isWarning);
		}

		protected override void ApplyContent()
		{
			base.ApplyContent();
			if (Content.Message != null)
			{
				Fill(Content.Message.Value);
				if (gameObject.activeInHierarchy)
				{
					OnEnable();
				}
			}
		}
	}
}
