/*
 * Displays chat rows inside a scroll list. ChatItemContent and ChatMessageContent carry each row's
 * size and message, and ChatMessage renders one message into its UI blocks. When content is
 * applied, ChatMessage copies the clan-tab flag, calls Fill and reruns its OnEnable size logic.
 * Fill hides every optional block, then switches on the message type to set text, colour and
 * buttons. Button handlers send clan requests through Share.Client and answer the replies with
 * warnings, gem effects or scene changes, while ShowInfo refills the row once a user's info is
 * valid.
 */
using System;
using System.Linq;
using MessageHeaderUtils = BelriNex.Model.Messages.MessageHeaderUtils;
using Client;
using Common;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Model.Battle;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Messages;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.Localization;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Ui.Scroll
{
    public class ChatElement : RealScrollItem<ChatItemContent>
    {
        #region Overrides of RealScrollItem<ChatItemContent>

        /// <summary>
        /// Empty here; ChatMessage overrides it to fill the row from its content.
        /// </summary>
        protected override void ApplyContent()
        {
        }

        #endregion

        /// <summary>
        /// Re-applies the current content, which in ChatMessage refills the whole row.
        /// </summary>
        public void Reset()
        {
            ApplyContent();
        }
    }
    /// <summary>
    /// Holds a row's size; ResetSize replaces it and then invokes the optional callback given at
    /// construction.
    /// </summary>
    public class ChatItemContent : IScrollItemContent, IResizableScrollItem
    {
        protected System.Action OnResetSize;
        protected ChatItemContent(Vector2 size, System.Action onResetSize)
        {
            Size = size;
            OnResetSize = onResetSize;
        }

        /// <summary>
        /// Rows built with this constructor get no resize callback.
        /// </summary>
        public ChatItemContent(Vector2 size) : this(size, null)
        {
        }
        public Vector2 Size { get; private set; }
        public virtual void ResetSize(float width, float height)
        {
            Size = new Vector2(width, height);
            if (OnResetSize != null)
                OnResetSize();
        }
    }

    public class ChatMessageContent : ChatItemContent
    {
        /// <summary>
        /// When set, the resize callback runs only on the first ResetSize.
        /// </summary>
        private readonly bool _doResetSizeOnce;

        public ChatMessageContent(Vector2 size, bool isClanTab, Message msg, System.Action onResetSize, bool doResetSizeOnce = false)
            : base(size, onResetSize)
        {
            IsClanTab = isClanTab;
            Message = msg;
            _doResetSizeOnce = doResetSizeOnce;
        }

        public Message Message { get; private set; }
        public bool IsClanTab { get; private set; }

        public override void ResetSize(float width, float height)
        {
            base.ResetSize(width, height);
            // Cleared after the base call, so the first resize still fires the callback and later
            // resizes only change Size.
            if (_doResetSizeOnce)
                OnResetSize = null;
        }
    }

    public class ChatMessage : ChatElement, IUserLabel
    {

        /// <summary>
        /// Shared by all rows and applied by RemoveMat to text from other users.
        /// </summary>
        private static readonly global::Client.Chat.Antimat Antimat = new global::Client.Chat.Antimat("***");

        public long Id { get { return _message.Id; } }
        public ObjectId Sender { get { return _message.Header.From; } }

        public UserLabelScript UserLabelScript;
        public GameObject ClanInfoBlock;
        public GameObject ClanRankBlock;
        public GameObject NoclanSpace;
        public TimeAgoScript TimeAgoScript;
        public TextMeshProUGUI MessageText;
        public GameObject ButtonPanel;
        public GameObject UnitIcon;
        public Button Button;
        public TextMeshProUGUI ButtonText;
        public TextMeshProUGUI TroopsDonated;
        public Slider DonateProgress;
        public GameObject JoinRequestButtons;
        public GameObject MessageInfo;
        public GameObject MessageTextBlock;
        public GameObject GiftsBlock;
        public TextMeshProUGUI GiftsGems;
        public TextMeshProUGUI GiftsLeft;
        public Button GiftButton;
        /// <summary>
        /// Last message passed to Fill; the button handlers read its Id and Body.
        /// </summary>
        private Message _message;
        /// <summary>
        /// User whose name GetVictimName is waiting for; reset to None at the start of each Fill.
        /// </summary>
        private ObjectId _victimId;
        /// <summary>
        /// Set from the content's IsClanTab in ApplyContent; Fill uses it to choose between the
        /// clan info block and the clan rank block.
        /// </summary>
        public bool Clan;
        public bool NeedToRebuild;
        public Func<bool> ScrollVisible;
        /// <summary>
        /// When ScrollVisible reports the list as visible, the size reset runs with a callback that
        /// marks Rect for a layout rebuild. Otherwise NeedToRebuild is raised and the reset runs
        /// without a callback. With no ScrollVisible delegate, the second branch is taken.
        /// </summary>
        void OnEnable()
        {
            if (ScrollVisible != null && ScrollVisible())
                StartCoroutine(ResetSize(Content, () => LayoutRebuilder.MarkLayoutForRebuild(Rect)));
            else
            {
                NeedToRebuild = true;
                StartCoroutine(ResetSize(Content, null));
            }
        }

        /// <summary>
        /// True for the kinds CheckIgnore hides when the sender is ignored: replays, clan and
        /// global chat messages, and help requests. Notices such as join or leave stay visible.
        /// </summary>
        public static bool RemoveIfIgnore(MessageType type)
        {
            return type == MessageType.ClanChatReplay || type == MessageType.ClanChatMessage || type == MessageType.ChatMessage || type == MessageType.ClanChatHelpRequest;
        }

        /// <summary>
        /// The local user's own text is only trimmed; text from anyone else goes through Antimat
        /// first.
        /// </summary>
        private static string RemoveMat(Message msg)
        {
            return msg.Header.From == Share.User.Id ? msg.Header.Text.Trim() : Antimat.RemoveMat(msg.Header.Text).Trim();
        }

        /// <summary>
        /// Every message body must be a ClanMessageBody, or the cast below throws
        /// InvalidCastException. All optional blocks are hidden and the button texts cleared before
        /// the switch, so a previous message's state doesn't carry over.
        /// </summary>
        public void Fill(Message m)
        {
            _message = m;
            _victimId = ObjectId.None;

            ObjectId from = _message.Header.From;
            bool myMessage = from == Share.User.Id;
            var clanId = ((ClanMessageBody)_message.Body).Clan;

            // Outside the clan tab, clan info shows only when the sender has a valid clan; inside
            // it, the rank block shows instead.
            ClanInfoBlock.SetActive(!Clan && clanId.Valid);
            ClanRankBlock.SetActive(Clan);
            MessageInfo.SetActive(true);
            MessageTextBlock.SetActive(true);

            // The name colour is copied from the TextMeshProUGUI of a font prefab: green for the
            // local user, standard otherwise.
            UserLabelScript.Username.color = (myMessage ? Share.PrefabLinks.GetFonts().ChatUserNameGreen : Share.PrefabLinks.GetFonts().ChatUserName).GetComponent<TextMeshProUGUI>().color;

            TimeAgoScript.SetTime(_message.Time);
            ButtonText.text = string.Empty;
            TroopsDonated.text = string.Empty;

            JoinRequestButtons.SetActive(false);
            DonateProgress.gameObject.SetActive(false);
            ButtonPanel.SetActive(false);
            UnitIcon.SetActive(false);
            GiftsBlock.SetActive(false);

            string name;
            MessageType type = MessageHeaderUtils.MessageType(_message.Header);
            bool ignored = Share.Client.Chat.Ignored(from);
            // The row's own Button, if present, is re-enabled here because the gifts case disables
            // it.
            Button selfButton = GetComponent<Button>();
            if (selfButton != null)
                selfButton.interactable = true;

            switch (type)
            {
                case MessageType.ClanChatLeave:
                    MessageText.text = LangUtils.Lang("ClanChat.Leave");
                    RedText();
                    break;
                case MessageType.ClanChatJoin:
                    var cmsg = _message.Body as ClanMessageBodyWithWho;
                    // The JoinWho text is used only when the body names a valid user other than
                    // the sender.
                    if (cmsg != null && cmsg.Who.Valid && cmsg.Who != from)
                    {
                        MessageText.text = LangUtils.Lang("ClanChat.JoinWho", GetVictimName(cmsg.Who));
                    }
                    else
                    {
                        MessageText.text = LangUtils.Lang("ClanChat.Join");
                    }
                    GreenText();
                    break;
                case MessageType.ClanChatReplay:
                    var srmsg = (ReplayMessageBody)_message.Body;
                    int logicId = srmsg.Logic;
                    uint[] cfgSigns = srmsg.ConfigSigns;
                    var cfg = Share.ConfigCity;
                    // Availability depends on the logic id, on the message's config signatures
                    // checked against the current config's, and on the expiry time against the
                    // city's current time. An unavailable replay shows the old label and a
                    // disabled button.
                    if (BattleSummaryUtils.ReplayAvailable(logicId, cfgSigns, cfg.Signs, srmsg.Expires, Share.City.Now))
                    {
                        ButtonText.text = LangUtils.Lang("ChatLayer.Watch");
                        Button.interactable = true;
                    }
                    else
                    {
                        ButtonText.text = LangUtils.Lang("ChatLayer.ReplayOld");
                        Button.interactable = false;
                    }
                    MessageText.text = RemoveMat(_message);
                    NormalText();
                    ButtonPanel.SetActive(true);
                    Button.gameObject.SetActive(true);
                    break;
                case MessageType.ClanChatHelpRequest:
                    var helpRequest = (RequestHelpMessageBody)_message.Body;
                    string text = RemoveMat(_message);
                    if (text.Length == 0)
                        text = LangUtils.Lang("ClanChat.HelpRequest");
                    MessageText.text = text;
                    NormalText();
                    UnitIcon.SetActive(true);
                    // Used is cast to float before dividing, so Used 3 of Total 5 gives 0.6 on the
                    // slider and "3/5" in the label.
                    DonateProgress.value = (float)helpRequest.Used / helpRequest.Total;
                    DonateProgress.gameObject.SetActive(true);
                    TroopsDonated.text = string.Format("{0}/{1}", helpRequest.Used, helpRequest.Total);
                    // The donate button appears only on others' requests that aren't yet full and
                    // to which the local user has donated fewer than 5 times.
                    bool maxCountOfDonations = helpRequest.CountDonations(Share.User.Id) >= 5;
                    ButtonText.text = LangUtils.Lang("ChatLayer.Donate");
                    Button.gameObject.SetActive(!myMessage && helpRequest.Used < helpRequest.Total && !maxCountOfDonations);
                    Button.interactable = true;
                    ButtonPanel.SetActive(true);
                    break;
                case MessageType.ClanChatGifts:
                    // Gift rows hide the normal info and text blocks, so the user label isn't set
                    // after the switch. The gift button works only while gifts remain and the
                    // local user isn't among the receivers.
                    MessageInfo.SetActive(false);
                    MessageTextBlock.SetActive(false);
                    GiftsBlock.SetActive(true);
                    var gifts = (GiftsMessageBody)_message.Body;
                    GiftsGems.text = gifts.Gems + " <sprite=\"TextImages\" name=\"gem\">";
                    GiftsLeft.text = LangUtils.Lang("Gifts.ItemsLeft", gifts.Left);
                    GiftButton.interactable = gifts.Left > 0 && !gifts.Receivers.Contains(Share.User.Id);
                    if (selfButton != null)
                        selfButton.interactable = false;
                    break;
                case MessageType.ClanChatDismiss:
                    var dismissMsg = _message.Body as ClanMessageBodyWithWho;
                    // A body without a Who gives an empty name.
                    name = dismissMsg != null ? GetVictimName(dismissMsg.Who) : string.Empty;
                    RedText();
                    MessageText.text = LangUtils.Lang("ClanChat.Dismiss", name);
                    break;
                case MessageType.ClanChatRankChanged:
                    var changeRankMsg = (ChangeRankMessageBody)_message.Body;
                    // The rank's localised name is looked up by its enum name, falling back to an
                    // empty string.
                    string rankName = global::Unity.Localization.Lang.Instance.GetOrDefault("ClanRank", changeRankMsg.Rank.ToString("G"), string.Empty);
                    name = GetVictimName(changeRankMsg.Who);
                    MessageText.text = LangUtils.Lang("ClanChat.RankChanged", name, rankName);
                    // Red when the new rank value is greater than the old one, green otherwise,
                    // including equal ranks.
                    if (changeRankMsg.Rank > changeRankMsg.OldRank)
                        RedText();
                    else
                        GreenText();
                    break;
                case MessageType.ClanChatJoinRequest:
                    var joinReqMsg = _message.Body as ClanMessageBodyWithWho;
                    // With no Who other than the sender, the row shows an open request, with
                    // accept and reject buttons for users whose rank CanInvite. Otherwise it shows
                    // the JoinRequest.Rejected text naming that user.
                    ObjectId victimId = joinReqMsg != null && joinReqMsg.Who != from ? joinReqMsg.Who : ObjectId.None;
                    GreenText();
                    if (!victimId.Valid)
                    {
                        MessageText.text = LangUtils.Lang("ClanChat.JoinRequest");
                        if (BelriNex.Model.Clan.ClanPermissions.CanInvite(Share.User.ClanRank))
                            JoinRequestButtons.SetActive(true);
                    }
                    else
                        MessageText.text = LangUtils.Lang("ClanChat.JoinRequest.Rejected", GetVictimName(victimId));
                    break;
                case MessageType.ChatMessage:
                case MessageType.ClanChatMessage:
                    MessageText.text = RemoveMat(_message);
                    NormalText();
                    break;
                default:
                    break;
            }
            // Skipped for gift rows. The label stays interactable unless the message is the local
            // user's own with empty text.
            if (MessageInfo.activeSelf)
            {
                UserLabelScript.SetUser(from, clanId, null, MessageText.text, true);
                UserLabelScript.SetInteractableForUser(!myMessage || !string.IsNullOrEmpty(MessageText.text));
            }

            // For ignored senders, rows of the kinds listed in RemoveIfIgnore are hidden by
            // deactivating the GameObject.
            if (ignored) CheckIgnore();
        }

        public void CheckIgnore()
        {
            if (RemoveIfIgnore(MessageHeaderUtils.MessageType(_message.Header)))
                gameObject.SetActive(false);
        }

        private void RedText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessageRed.GetComponent<TextMeshProUGUI>().color;
        }

        private void GreenText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessageGreen.GetComponent<TextMeshProUGUI>().color;
        }

        private void NormalText()
        {
            MessageText.color = Share.PrefabLinks.GetFonts().ChatMessage.GetComponent<TextMeshProUGUI>().color;
        }

        /// <summary>
        /// Dispatches on the body type. Gifts are claimed through the clan client with GiftReply as
        /// the handler. Replays are checked again, since time may have passed since Fill, before
        /// the battle scene opens. Help requests open the troop chooser, and any other body does
        /// nothing.
        /// </summary>
        public void OnButtonClick()
        {
            var giftsBody = _message.Body as GiftsMessageBody;
            if (giftsBody != null)
            {
                Share.Client.Clan.TakeGift(_message.Id, giftsBody, GiftReply);
                return;
            }
            var srmsg = _message.Body as ReplayMessageBody;
            if (srmsg != null)
            {
                if (BattleSummaryUtils.ReplayAvailable(srmsg.Logic, srmsg.ConfigSigns, Share.ConfigCity.Signs, srmsg.Expires, Share.City.Now))
                    Share.PrimaryScenes.ShowBattleScene().Replay(srmsg.Battle);
                else
                {
                    ButtonText.text = LangUtils.Lang("ChatLayer.ReplayOld");
                    Button.interactable = false;
                }
                return;
            }
            
            if (_message.Body is RequestHelpMessageBody)
            {
                Share.PrimaryScenes.ShowChooseTroopsForHelp(_message);
            }
        }

        /// <summary>
        /// Success disables the gift button and plays the gem effect. TooEarly and TooMany show
        /// warnings, and any other reply is ignored.
        /// </summary>
        private void GiftReply(ClanReply reply)
        {
            if (reply == ClanReply.Success)
            {
                GiftButton.interactable = false;
                AnimateCollectingGems();
            }
            else if (reply == ClanReply.TooEarly)
                MessageBoxLayer.Warning(LangUtils.Lang("Gifts.GetItemFailedClanChanged"));
            else if (reply == ClanReply.TooMany)
                MessageBoxLayer.Warning(LangUtils.Lang("Gifts.GetItemFailedClaimed"));
        }

        /// <summary>
        /// Uses the gift's gem count, or 10 for any other body. The centre of the gem label's
        /// screen rect is converted to a viewport point, placed on the 3D camera's near clip plane
        /// and turned into a world point that the effect uses as its target.
        /// </summary>
        private void AnimateCollectingGems()
        {
            int gems = (_message.Body is GiftsMessageBody) ? ((GiftsMessageBody)_message.Body).Gems : 10;
            var camera = Share.Graphics.Camera3D.CameraRaw;
            Vector3 targetPT = camera.ScreenToViewportPoint(GiftsGems.RectTransform().ScreenRect().center);
            targetPT.z = camera.nearClipPlane;
            targetPT = camera.ViewportToWorldPoint(targetPT);
            Share.PrimaryScenes.Chat.ShowResourceCollectEffect2D(ResourceId.Gems, gems, targetPT);
        }

        /// <summary>
        /// Accept and reject both answer the same message id and share JoinRequestReplyHandler.
        /// </summary>
        public void OnAcceptButtonClick()
        {
            Share.Client.Clan.AnswerJoin(_message.Id, true, JoinRequestReplyHandler);
        }

        public void OnRejectButtonClick()
        {
            Share.Client.Clan.AnswerJoin(_message.Id, false, JoinRequestReplyHandler);
        }

        /// <summary>
        /// Returns the user's name, or the id as a string when the name is empty. When the info
        /// isn't valid yet, it returns an empty string and registers this row with UserLabelUpdater
        /// for the id, together with the previous _victimId.
        /// </summary>
        private string GetVictimName(ObjectId victimId)
        {
            var info = Share.Client.Info.User.Get(victimId, true);
            string name;
            if (ObjectInfoUtils.Valid(info))
            {
                name = info.Name != string.Empty ? info.Name : victimId.ToString();
            }
            else
            {
                var prevId = _victimId;
                _victimId = victimId;
                UserLabelUpdater.Instance.Register(_victimId, this, prevId);
                name = string.Empty;
            }
            return name;
        }

        /// <summary>
        /// Refills the row from the same message when the user info is valid, so names that came
        /// back empty from GetVictimName are filled in on the second pass. The clan info argument
        /// isn't read.
        /// </summary>
        public void ShowInfo(UserInfo userInfo, ClanInfo info)
        {
            if (ObjectInfoUtils.Valid(userInfo))
            {
                Fill(_message);
            }
        }

        /// <summary>
        /// Success shows nothing; every other reply becomes a warning, always with addToChat true.
        /// NoSuchMember names the clan from the label, while AlreadyMember and InOtherClan name the
        /// user. Unlisted replies are logged and reported as failed.
        /// </summary>
        private void JoinRequestReplyHandler(ClanReply reply)
        {
            string txt;
            string un = UserLabelScript.Username.text;
            string cn = UserLabelScript.Clanname.text;
            bool addToChat = true;
            switch (reply)
            {
                case ClanReply.Success:
                    return;
                case ClanReply.NoSuchMember:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.NoSuchMember", cn);
                    break;
                case ClanReply.AlreadyMember:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.AlreadyMember", un);
                    break;
                case ClanReply.InOtherClan:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.InOtherClan", un);
                    break;
                case ClanReply.Denied:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.Denied");
                    break;
                case ClanReply.NoSuchRequest:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.NoSuchRequest");
                    break;
                default:
                    txt = LangUtils.Lang("ClanChat.JoinRequest.Failed", un);
                    Debug.Log("Unhandled JoinRequest reply: reply = " + reply);
                    break;
            }
            MessageBoxLayer.Warning(txt, addToChat);
        }
        /// <summary>
        /// Only ChatMessageContent fills the row. Clan must be set before Fill because Fill reads
        /// it, and the label's tag switches between global and clan chat. OnEnable is called by
        /// hand when the row is already active, because Unity calls it only on activation, so the
        /// size reset also runs for rows refilled while visible.
        /// </summary>
        protected override void ApplyContent()
        {
            var chatMsgContent = Content as ChatMessageContent;
            if (chatMsgContent != null)
            {
                Clan = chatMsgContent.IsClanTab;
                UserLabelScript.tag = !Clan ? "GlobalChatMessages" : "ClanChatMessages";
                Fill(chatMsgContent.Message);
            }

            if (gameObject.activeInHierarchy)
                OnEnable();
        }
    }
}
