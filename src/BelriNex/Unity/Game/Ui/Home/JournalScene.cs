/*
 * Drives the journal screen. For the selected tab it copies the client's message collection into a
 * local list sorted oldest first, hands that list to the layer's scroll optimizer, and subscribes
 * to the collection's New, Changed and Removed events so the view follows later updates. Only one
 * tab is subscribed at a time: Show unhooks the previous tab through Hide before InitTab replaces
 * the handler fields, because Hide removes exactly the delegates stored there. Entering the scene
 * stack resets the toggles to Defence and shows that tab; leaving clears the local lists, empties
 * the scroll view and unhooks the active tab.
 */
namespace BelriNex.Unity.Game.Ui.Home
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    using Client.Net;
    using global::Client.Net;

    using Model.Messages;
    using global::Model.Messages;
    using Model.Types;

    using Model.Battle;

    using global::Common.Nexus;


    using global::Unity.Localization;

    using global::Unity.GameEngine;

    public class JournalScene : SceneBase
    {
        /// <summary>
        /// When true, the constructor fills the defence and mail lists with generated messages.
        /// </summary>
        private static bool DEBUG = false;
        public static MessageType[] JournalMailTypes = {
            MessageType.MailClan,
            MessageType.MailInvitation,
            MessageType.MailYouDismissed,
        };

        /// <summary>
        /// Maps tabs to the client message lists whose unread counts are read and cleared. Attack
        /// has no entry, so Tab2Messages returns null for it and its unread count stays 0.
        /// </summary>
        private static readonly Dictionary<JournalTabs, MessageList> Tab2MessageList = new Dictionary<JournalTabs, MessageList>
        {
            { JournalTabs.Defence, MessageList.Defence },
            { JournalTabs.Mail, MessageList.Mail },
        };

        /// <summary>
        /// Localization keys for the text shown when a tab has no messages.
        /// </summary>
        private static readonly Dictionary<JournalTabs, string> Empties = new Dictionary<JournalTabs, string>
        {
            { JournalTabs.Defence, "Journal.Defence.Empty" },
            { JournalTabs.Attack, "Journal.Attack.Empty" },
            { JournalTabs.Mail, "Journal.Mail.Empty" }
        };

        private readonly List<Message> _defenceMessages = new List<Message>();
        private readonly List<Message> _attackMessages = new List<Message>();
        private readonly List<Message> _mailMessages = new List<Message>();

        /// <summary>
        /// None means that no tab is shown and no events are subscribed.
        /// </summary>
        private JournalTabs _activeTab = JournalTabs.None;
        /// <summary>
        /// These hold the exact delegates added in InitTab so that Hide can remove them;
        /// reassigning them before Hide runs would leave the old handlers attached.
        /// </summary>
        private Action<IEnumerable<Message>> _onNewMessage;
        private Action<long> _onChangedMessage;
        private Action<IEnumerable<long>> _onRemoveMessage;

        private readonly JournalLayer _journal;

        public JournalScene()
            : base("Journal", BackingSceneMode.Transparent)
        {
            // Passes Show to the layer as its tab callback.
            _journal = InstantiateLayer<JournalLayer>(Share.UiLayerManager, LayerUiMode.Base, true);
            _journal.Init(Show);

            _journal.ScrollOptimizer.Init();
            if (DEBUG)
            {
                for (int i = 0; i < 10; ++i)
                {
                    _defenceMessages.Add(BattleSummaryIo.MakeDebugMessage());
                }

                for (int i = 0; i < 20; ++i)
                {
                    string s = "dfdfdsdfasdff\n";
                    int n_same;
                    for (n_same = global::Common.Nexus.Random.Next(2, 10); n_same >= 0; --n_same)
                    {
                        s += "dfdfdsdfasdff " + n_same + "\n";
                    }

                    var m = new Message { Header = { Text = s } };
                    _mailMessages.Add(m);
                }
            }
        }

        /// <summary>
        /// Returns the local, sorted copy for a tab; None and any other value give null.
        /// </summary>
        private List<Message> GetMessagesList(JournalTabs tab)
        {
            switch (tab)
            {
                case JournalTabs.Defence:
                    return _defenceMessages;
                case JournalTabs.Attack:
                    return _attackMessages;
                case JournalTabs.Mail:
                    return _mailMessages;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the client's live collection for a tab, which InitTab copies and subscribes to.
        /// </summary>
        private Messages GetMessages(JournalTabs tab)
        {
            switch (tab)
            {
                case JournalTabs.Defence:
                    return Share.Client.Mail.Defences;
                case JournalTabs.Attack:
                    return Share.Client.Mail.Attacks;
                case JournalTabs.Mail:
                    return Share.Client.Mail.Generic;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Rebuilds the tab's local list from the live collection and subscribes to it. The lambdas
        /// capture the tab and the collection, so each call creates new delegate instances.
        /// </summary>
        private void InitTab(JournalTabs tab)
        {
            var messages = GetMessages(tab);
            var messagesList = GetMessagesList(tab);
            messagesList.Clear();
            messagesList.AddRange(messages);
            // Sorted ascending by Time, so the oldest message comes first.
            messagesList.Sort((msg1, msg2) => msg1.Time.CompareTo(msg2.Time));

            _onNewMessage = msgs => OnNewMessage(tab, msgs);
            _onChangedMessage = message => OnMessageChanged(tab, message, messages);
            _onRemoveMessage = OnMessageRemoved;
            messages.New += _onNewMessage;
            messages.Changed += _onChangedMessage;
            messages.Removed += _onRemoveMessage;
        }

        private void OnMessageChanged(JournalTabs tab, long messageId, Messages messages)
        {
            // The id is looked up in the live collection rather than the local list, to get the
            // current message; an unknown id is only logged.
            var index = messages.IndexOf(messageId);
            if (index >= 0)
            {
                Message message = messages[index];

                // handle message Changed event
                _journal.ScrollOptimizer.OnItemChanged(messageId, message);
            }
            else
            {
                Debug.LogWarningFormat("Changed message not found: {0}", messageId);
            }
        }

        /// <summary>
        /// Each removed id is forwarded to the scroll view.
        /// </summary>
        private void OnMessageRemoved(IEnumerable<long> messageIds)
        {
            foreach (var id in messageIds)
            {
                _journal.ScrollOptimizer.OnDeleteItem(id);
            }
        }

        /// <summary>
        /// Appends incoming messages to the tab's local list. While that tab is the one the layer
        /// shows, it also marks the tab's unread list as read and forwards each message to the
        /// scroll view. If the layer's active tab differs from changedTab, the loop returns right
        /// after the first append.
        /// </summary>
        private void OnNewMessage(JournalTabs changedTab, IEnumerable<Message> msgs)
        {
            foreach (var msg in msgs)
            {
                GetMessagesList(changedTab).Add(msg);
                if (_journal.GetActiveTab() != changedTab)
                {
                    return;
                }

                var msgs2 = Tab2Messages(changedTab);
                if (msgs2 != null)
                {
                    msgs2.MarkRead();
                }

                // handle message New event
                _journal.ScrollOptimizer.OnNewMessage(msg);
            }
        }

        /// <summary>
        /// Switches tabs by unhooking the old tab and then subscribing the new one. The unread
        /// count is read before MarkRead, so the scroll view still receives how many entries were
        /// unread.
        /// </summary>
        private void Show(JournalTabs tab)
        {
            if (_activeTab != JournalTabs.None) 
                Hide(_activeTab);

            InitTab(tab);
            _activeTab = tab;

            int unread = 0;
            var msgs = Tab2Messages(tab);
            if (msgs != null)
            {
                unread = msgs.Unread;
                msgs.MarkRead();
            }

            _journal.ScrollOptimizer.SetItems(GetMessagesList(tab), unread);
            // The empty-state text is shown only when the tab's local list has no messages, and
            // its key comes from Empties.
            _journal.NoMessagesText.gameObject.SetActive(!GetMessagesList(tab).Any());
            if (!GetMessagesList(tab).Any())
                _journal.NoMessagesText.text = LangUtils.Lang(Empties[tab]);
        }

        private void Hide(JournalTabs tab)
        {
            if (tab == JournalTabs.None)
                return;

            var messages = GetMessages(tab);
            messages.New -= _onNewMessage;
            messages.Changed -= _onChangedMessage;
            messages.Removed -= _onRemoveMessage;
        }

        /// <summary>
        /// Tabs without a MessageList mapping, such as Attack, give null; both callers check for
        /// this.
        /// </summary>
        private static Messages Tab2Messages(JournalTabs tab)
        {
            MessageList msgtyp;
            return Tab2MessageList.TryGetValue(tab, out msgtyp) ? Share.Client.Messages(msgtyp) : null;
        }

        protected override void Init()
        {
        }

        protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
        {
            return null;
        }

        /// <summary>
        /// Resets the toggles to Defence before showing it, so the buttons match the displayed tab.
        /// </summary>
        protected override void OnEnterSceneStack()
        {
            base.OnEnterSceneStack();

            _journal.AttackButton.isOn = false;
            _journal.MailButton.isOn = false;
            _journal.DefenceButton.isOn = true;

            Show(JournalTabs.Defence);
        }

        protected override void OnExitSceneStack()
        {
            base.OnExitSceneStack();

            // reset to default
            _journal.AttackButton.isOn = false;
            _journal.MailButton.isOn = false;
            _journal.DefenceButton.isOn = true;

            // Clears the lists and the scroll view, unhooks the active tab and resets it to None,
            // so the next Show does not call Hide on a tab that is already unhooked.
            _defenceMessages.Clear();
            _attackMessages.Clear();
            _mailMessages.Clear();
            _journal.ScrollOptimizer.SetItems(null, 0);
            Hide(_activeTab);
            _activeTab = JournalTabs.None;
        }
    }
}
