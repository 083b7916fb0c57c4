/*
 * Keeps a chat tab's scroll list in step with the messages. A full load lists them newest first,
 * new messages are inserted at the top, and edits and removals find their item by message id. A
 * message from an ignored player is left out when its type is one that ChatMessage.RemoveIfIgnore
 * removes, both on load and when Ignore is called later. Each panel reads the tab's visibility
 * through a delegate, and SetVisible rebuilds the panels that were flagged while the tab was
 * hidden.
 */
using System.Collections.Generic;
using BelriNex.Model.Messages;
using BelriNex.Unity.Game.Ui.Scroll;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// A chat tab's messages, newest first, leaving out what ignored players wrote.
    /// </summary>
    public class ChatMessagesScrollOptimizer : VerticalScrollOptimizer<ChatItemContent, ChatElement>
    {
        public GameObject MessagePrefab;
        /// <summary>
        /// Used with MessagePrefab by ItemSize to size every row.
        /// </summary>
        public Vector2 RawSize = new Vector2(600f, 100f);

        /// <summary>
        /// Passed into every message content, marking the clan tab.
        /// </summary>
        private bool _clan;
        private bool _visible;

        public void Init(bool clan)
        {
            _clan = clan;
            Init();
        }

        public void SetItems(Messages messages)
        {
            var contents = new List<ChatItemContent>();
            if (messages != null)
            {
                // Walks from the last stored message to the first, which puts the newest on top.
                for (int i = messages.Count - 1; i >= 0; i--)
                {
                    if (!Hidden(messages[i]))
                        contents.Add(MakeContent(messages[i]));
                }
            }
            SetContent(contents);
        }

        public void OnNewMessages(IEnumerable<Message> messages)
        {
            foreach (var message in messages)
            {
                if (!Hidden(message))
                    InsertItem(0, MakeContent(message));
            }
            // One layout pass for the whole batch.
            UpdateLayout();
        }

        public void OnMessageChanged(Messages messages, long id)
        {
            var listIndex = messages.IndexOf(id);
            var index = IndexOf(id);
            // Nothing changes if the message is gone from the model or is not shown, for example
            // because it is hidden.
            if (listIndex >= 0 && index >= 0)
            {
                ReplaceItem(index, MakeContent(messages[listIndex]));
                UpdateLayout();
            }
        }

        public void OnMessageRemoved(IEnumerable<long> ids)
        {
            foreach (var id in ids)
            {
                var index = IndexOf(id);
                if (index >= 0)
                    RemoveItemAt(index);
            }
            UpdateLayout();
        }

        public void Ignore(ObjectId user)
        {
            // Goes backwards so that removing an item does not shift the indices still to be
            // checked.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                var content = Items[i].Key as ChatMessageContent;
                if (content != null && content.Message.Header.From == user && ChatMessage.RemoveIfIgnore(content.Message.Header.MessageType()))
                    RemoveItemAt(i);
            }
            UpdateLayout();
        }

        /// <summary>
        /// Panels measured while the tab was hidden have their layout rebuilt once it shows.
        /// </summary>
        public void SetVisible(bool visible)
        {
            _visible = visible;
            if (!visible)
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                var message = Items[i].Value as ChatMessage;
                if (message != null && message.NeedToRebuild)
                {
                    message.NeedToRebuild = false;
                    LayoutRebuilder.MarkLayoutForRebuild(message.Rect);
                }
            }
        }

        protected override ChatElement GetNewEntry()
        {
            var entry = GetNewEntry(MessagePrefab, 4);
            var message = entry as ChatMessage;
            if (message != null)
                message.ScrollVisible = () => _visible;
            return entry;
        }

        private ChatItemContent MakeContent(Message message)
        {
            return new ChatMessageContent(ItemSize(MessagePrefab, RawSize), _clan, message, UpdateLayout);
        }

        private bool Hidden(Message message)
        {
            return Share.Client.Chat.Ignored(message.Header.From) && ChatMessage.RemoveIfIgnore(message.Header.MessageType());
        }

        /// <summary>
        /// Linear search; items that are not message contents are skipped.
        /// </summary>
        private int IndexOf(long id)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                var content = Items[i].Key as ChatMessageContent;
                if (content != null && content.Message.Id == id)
                    return i;
            }
            return -1;
        }
    }
}
