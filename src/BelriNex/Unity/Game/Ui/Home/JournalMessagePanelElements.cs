/*
 * Shows one journal entry as a sender label, a relative time and a message text, with the text
 * chosen by message type. ApplyContent picks a text for each handled type and hands it to Fill,
 * which strips TextMeshPro tags and pushes the result into the label, time and text widgets. After
 * each content change, and on every enable, the ResetSize coroutine is restarted so the size
 * fitter picks up the new text.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using System;
    using UnityEngine;

    using global::Common.Nexus;

    using Model.Messages;
    using global::Model.Messages;

    using global::Unity.Localization;
    using Scroll;

    using TMPro;

    public class JournalMessagePanelElements : JournalMessageItem
    {
        public UserLabelScript User;
        public TextMeshProUGUI Message;
        public TimeAgoScript TimeAgo;

        private void OnEnable()
        {
            // content size fitter need to be refreshed on enable to get right size (OnEnable() call onDisable() immediatelly handled by tmp)
            StartCoroutine(ResetSize(Content));
        }

        /// <summary>
        /// With no message, the sender is cleared and the time is set to now; otherwise a null text
        /// falls back to the header text, which is how the default branch of ApplyContent shows the
        /// raw header.
        /// </summary>
        private void Fill(Message? msg, string text)
        {
            if (msg == null)
            {
                User.SetUser(ObjectId.None, null, null);
                TimeAgo.SetTime(DateTime.Now);
                Message.text = text.RemoveTextMeshProTags();
            }
            else
            {
                var newText = text ?? msg.Value.Header.Text;
                var text1 = newText.RemoveTextMeshProTags();
                User.SetUser(msg.Value.Header.From, ObjectId.Bad, null, text1, true);
                User.SetInteractableForUser(true);
                TimeAgo.SetTime(msg.Value.Time);
                Message.text = text1;
            }
        }

        protected override void ApplyContent()
        {
            base.ApplyContent();

            // If Content or its nullable Message is absent, an empty entry is shown through
            // Fill(null, string.Empty).
            if (Content != null && Content.Message != null)
            {
                var msg = Content.Message.Value;
                switch (msg.Header.MessageType())
                {
                    case MessageType.MailClan:
                        Fill(msg, msg.Header.Text);
                        break;
                    case MessageType.MailInviteRejected:
                        Fill(msg, LangUtils.Lang("Journal.Mail.InviteRejected"));
                        break;
                    case MessageType.MailYouDismissed:
                        var text = LangUtils.Lang("Journal.Mail.ClanDismiss");
                        // For example, a non-empty header text R yields the dismiss text, a space,
                        // then the Reason text formatted with R; an empty header text gives the
                        // dismiss text alone.
                        if (!string.IsNullOrEmpty(msg.Header.Text))
                        {
                            text += string.Format(" {0}", LangUtils.Lang("Journal.Mail.Reason", msg.Header.Text));
                        }
                        Fill(msg, text);
                        break;
                    default:
                        Fill(msg, null);

                        Debug.LogWarning("Unhandled message type: MessageType = " + Content.Message.Value.Header.MessageType());
                        break;
                }
            }
            else
            {
                Fill(null, string.Empty);
            }


            // content size fitter need to be refreshed after chnage content to get right size (OnEnable() call onDisable() immediatelly handled by tmp)
            if (gameObject.activeInHierarchy)
            {
                // Reuses OnEnable to restart the resize coroutine; this is guarded by
                // activeInHierarchy because Unity cannot start a coroutine on an inactive object,
                // and an inactive panel is resized when it is next enabled.
                OnEnable();
            }
        }
    }
}
