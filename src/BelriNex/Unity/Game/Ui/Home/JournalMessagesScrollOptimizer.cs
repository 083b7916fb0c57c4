/*
 * Shows the journal as a recycled scroll list whose panels come from three prefabs, chosen by
 * message type. It replaces the base panel pooling with one stack of unused panels per prefab,
 * plus a map from each panel to its prefab, so a panel is only reused for a message of its own
 * kind. A load reverses the list and sets the item to scroll to. New, changed and deleted messages
 * each update one item by id and then relayout.
 */
using System.Collections.Generic;
using BelriNex.Model.Messages;
using BelriNex.Unity.Game.Ui.Scroll;
using Model.Messages;
using UnityEngine;

namespace BelriNex.Unity.Game.Ui.Home
{
    /// <summary>
    /// Journal list, newest message first. Battle reports, clan invitations and other mail each
    /// have a panel prefab, and a reused panel always shows its own kind.
    /// </summary>
    public class JournalMessagesScrollOptimizer : VerticalScrollOptimizer<JournalMessageContent, JournalMessageItem>
    {
        public GameObject BattlePrefab;
        public GameObject ClanInvitePrefab;
        public GameObject MessagePrefab;
        public Vector2 RawSize = new Vector2(700f, 120f);

        /// <summary>
        /// Unused panels per prefab, filled by HideEntry and emptied by GetNewEntry.
        /// </summary>
        private readonly Dictionary<GameObject, SimpleStack<JournalMessageItem>> _unused = new Dictionary<GameObject, SimpleStack<JournalMessageItem>>();
        /// <summary>
        /// The prefab of every panel ever created, so HideEntry can return a panel to the right
        /// stack.
        /// </summary>
        private readonly Dictionary<JournalMessageItem, GameObject> _prefabs = new Dictionary<JournalMessageItem, GameObject>();

        /// <summary>
        /// Messages come oldest first; the list opens at the oldest unread one.
        /// </summary>
        public void SetItems(IList<Message> messages, int unread)
        {
            var contents = new List<JournalMessageContent>();
            if (messages != null)
            {
                // Reversed, so the newest message comes first.
                for (int i = messages.Count - 1; i >= 0; i--)
                    contents.Add(MakeContent(messages[i]));
            }
            // With 10 messages and 3 unread, the index is 2: the third item, which is the oldest
            // of the three newest. With 15 unread, the count is capped at 10, giving 9. With none
            // unread, the index is -1.
            ItemIdToScroll = unread > 0 ? Mathf.Min(unread, contents.Count) - 1 : -1;
            SetContent(contents);
        }

        public void OnNewMessage(Message message)
        {
            InsertItem(0, MakeContent(message));
            UpdateLayout();
        }

        public void OnItemChanged(long messageId, Message message)
        {
            var index = IndexOf(messageId);
            if (index >= 0)
            {
                ReplaceItem(index, MakeContent(message));
                UpdateLayout();
            }
        }

        public void OnDeleteItem(long messageId)
        {
            var index = IndexOf(messageId);
            if (index >= 0)
            {
                RemoveItemAt(index);
                UpdateLayout();
            }
        }

        protected override JournalMessageItem GetNewEntry(JournalMessageContent item)
        {
            var prefab = PrefabFor(item.Message.Value);
            SimpleStack<JournalMessageItem> unused;
            // A pooled panel already has its prefab recorded, so only a newly created one is added
            // to the map.
            if (_unused.TryGetValue(prefab, out unused) && unused.Count > 0)
                return unused.Pop();
            var entry = GetNewEntry(prefab);
            _prefabs[entry] = prefab;
            return entry;
        }

        protected override void HideEntry(JournalMessageItem item, bool disable = true)
        {
            // The panel must have come from GetNewEntry; any other panel is missing from the map
            // and throws.
            var prefab = _prefabs[item];
            SimpleStack<JournalMessageItem> unused;
            if (!_unused.TryGetValue(prefab, out unused))
                _unused[prefab] = unused = new SimpleStack<JournalMessageItem>(4);
            unused.Push(item);
            // With disable false, the panel stays active while it sits in the pool.
            if (disable)
                item.GameObject.SetActive(false);
        }

        /// <summary>
        /// Gives the base every pooled panel across all prefabs.
        /// </summary>
        protected override IEnumerable<JournalMessageItem> HiddenEntries()
        {
            foreach (var unused in _unused.Values)
            {
                var e = unused.GetEnumerator();
                while (e.MoveNext())
                    yield return e.Current;
            }
        }

        protected override void ClearUnusedItems()
        {
            foreach (var unused in _unused.Values)
                ClearUnusedItems(unused);
        }

        private JournalMessageContent MakeContent(Message message)
        {
            // The row size is measured from the message's own prefab, so battle reports,
            // invitations and other mail can differ in size.
            return new JournalMessageContent(ItemSize(PrefabFor(message), RawSize), message, UpdateLayout);
        }

        private GameObject PrefabFor(Message message)
        {
            // Attack and defence mail share the battle panel, invitations use their own, and every
            // other type uses the plain message panel.
            switch (message.Header.MessageType())
            {
                case MessageType.MailAttack:
                case MessageType.MailDefence:
                    return BattlePrefab;
                case MessageType.MailInvitation:
                    return ClanInvitePrefab;
                default:
                    return MessagePrefab;
            }
        }

        private int IndexOf(long messageId)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                // Matches on the id of the message each item holds.
                if (Items[i].Key.Message.Value.Id == messageId)
                    return i;
            }
            return -1;
        }
    }
}
