/*
 * A sliding chat panel that shows the global chat and the clan chat, and slides between a closed
 * and an open anchored position by drag, by tap, or by the Tab key. Init must run first: it reads
 * the chat and clan services, works out both positions and wires the opener. Subscribe and
 * Unsubscribe hand the message collections to two scroll optimizers and attach or detach the
 * service events. Every open or close goes through the IsOn setter into OnOpenerValueChanged,
 * which picks the active tab and sets list visibility. The first opening after Subscribe, or after
 * a clan change while closed, rebuilds the tabs through InitTabsState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Client.Net;
using Common.Nexus;
using Model.Messages;
using Model.Types;
using BelriNex.Client.Net;
using BelriNex.Common;
using BelriNex.Model.Clan;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Common;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Utils;
using Utils = Unity.Utils.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BelriNex.Unity.Game.Ui.Scroll;
using BelriNex.Model.Types;
using TMPro;

namespace BelriNex.Unity.Game.Ui.Home
{
	/// <summary>
	/// Implements IUserLabel so that UserLabelUpdater can push clan name, icon and league into
	/// ShowInfo, and ICollectResources2D so that resource effects can start from this layer's rect.
	/// </summary>
	public class ChatLayer:UiLayerBase, IUserLabel, ICollectResources2D
	{
		public GameObject GlobalChat, ClanChat;
		public ChatDragHandler TouchOpener;
		public ChatDragHandler MouseOpener;
		public RectTransform ChatWindow;
		public Image OpenerArrow;
		public RectTransform ClanMessagesContent;
		public RectTransform GlobalMessagesContent;
		public TMP_InputField InputField;
		public GameObject ClanLabel;
		public Toggle ChatTabToggle;
		public Toggle AllianceTabToggle;
		public Image ClanIcon;
		public ClanLeagueIcon ClanLeague;
		public TextMeshProUGUI ClanName;
		private ChatMutedScript _mutedPanel;
		public GameObject NewMessageBlock;
		public Transform DonateTroopsPosition;
		private ChooseTroopsForHelpLayer _donateTroops;
		public GameObject FreeTroopsRequestBlock;
		public GameObject PayTroopsRequestBlock;
		public CountDownTimerScript RequestTroopsCountDown;
		public ResourceAmount RequestCost;
		
		/// <summary>
		/// True means the tab state must be rebuilt on the next opening. Subscribe sets it, and so
		/// does ClanChanged while the panel is closed; CheckFirstOpening clears it.
		/// </summary>
		private bool _firstOpening = true;
		
		private ChatService _chatService;
		private ClanService _clanService;
		
		private ChatMessagesScrollOptimizer _globalChatOptimizer;
		private ChatMessagesScrollOptimizer _clanChatOptimizer;
		
		private Messages _clanMessages;
		private Messages _globalMessages;
		
		private bool _subscribed;
		/// <summary>
		/// Time.time at Init, used by OnKeyTabPressed to ignore Tab for the first three seconds.
		/// </summary>
		private float _timeInited;
		/// <summary>
		/// Message counts for one open session: they are reset when the panel opens and reported to
		/// statistics when it closes.
		/// </summary>
		private int _sentGlobal;
		private int _sentClan;

		private RectTransform _rectTransform;
		private RectTransform _parentRectTransform;
		private NoClanChatPanel _noClanPanel;

		private Tab _activeTab;
		private ChatDragHandler _opener;
		/// <summary>
		/// The closed position is the anchored position captured in Init. The open one is shifted
		/// right by the chat window width, with x truncated to an int, e.g. off x -10 and width
		/// 420.6 give on x 410.
		/// </summary>
		private Vector2 _offPosition;
		private Vector2 _onPosition;
		private bool _isOn;
		/// <summary>
		/// Anchored x units per second for MoveTo, so a 400-unit slide takes about 0.16 s.
		/// </summary>
		private const float Speed = 2500f;
		/// <summary>
		/// Pointer position in the parent's local space from the previous down or drag event, so
		/// each drag applies only the delta since then.
		/// </summary>
		private Vector2 _lastPointerPoint;
		private bool _dragged;
		/// <summary>
		/// Realtime of the last drag event; OnOpenerUp uses it to tell a pause before release from
		/// a fling.
		/// </summary>
		private float _lastDragTime;
		private float _updTime;
		/// <summary>
		/// Clan id from the previous SetClanLabel call, handed to RegisterClan alongside the
		/// current clan.
		/// </summary>
		private ObjectId _clanRequest;

		protected override bool HaveCloseAnimation
		{
			get
			{
				return false;
			}
		}
		
		public bool Muted
		{
			get
			{
				return Share.User.Chat.MuteEnd > Share.City.Now;
			}
		}
		
		public bool IsOn
		{
			get
			{
				return _isOn;
			}
			set
			{
				// Reacts only to a real change. This matters because OnOpenerValueChanged turns
				// the arrow by 180 degrees each time it runs, and a repeated call would leave the
				// arrow pointing the wrong way.
				if (_isOn != value)
				{
					_isOn = value;
					OnOpenerValueChanged();
				}
			}
		}
		
		/// <summary>
		/// Must run before Subscribe and before any opener event, since those use the services,
		/// optimizers and positions set here.
		/// </summary>
		public ChatLayer Init()
		{
			Debug.Log("chat init");
			_timeInited = Time.time;
			_chatService = Share.Client.Chat;
			_clanService = Share.Client.Clan;
			TouchScreenKeyboard.hideInput = true;
			InputField.shouldHideMobileInput = true;
			InputField.characterLimit = _chatService.MaxMessageLen;
			InputField.onValidateInput = ValidateInput;
			InputField.onValueChanged.AddListener(delegate
			{
				Share.UiEngine.UpdateLastAction();
			});
			// A limit of zero keeps the field read-only until the service raises Options and
			// ChatOptions applies the real limit.
			if (_chatService.MaxMessageLen == 0)
			{
				InputField.readOnly = true;
			}
			_chatService.Options += ChatOptions;
			_globalChatOptimizer = GlobalMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
			_clanChatOptimizer = ClanMessagesContent.GetComponent<ChatMessagesScrollOptimizer>();
			_globalMessages = _chatService.Messages;
			_globalChatOptimizer.Init(false);
			_clanMessages = _clanService.Chat;
			_clanChatOptimizer.Init(true);
			CheckMuted();
			_rectTransform = Utils.RectTransform(this);
			_parentRectTransform = Utils.RectTransform(_rectTransform.parent);
			_offPosition = _rectTransform.anchoredPosition;
			_onPosition = _offPosition;
			_onPosition += new Vector2(ChatWindow.GetWidth(), 0f);
			_onPosition.x = (int)_onPosition.x;
			// The window starts hidden. Drag and MoveTo activate it, and closing hides it again.
			ChatWindow.gameObject.SetActive(false);
			InitOpener();
			Share.Hotkeys.AddListenerKeyDown(KeyCode.Tab, OnKeyTabPressed, null, 0);
			return this;
		}
		
		private void InitOpener()
		{
			if (Platform.MobileWithEditor)
			{
				if (MouseOpener != null)
				{
					MouseOpener.gameObject.SetActive(false);
				}
				_opener = TouchOpener;
			}
			else
			{
				if (TouchOpener != null)
				{
					TouchOpener.gameObject.SetActive(false);
				}
				_opener = MouseOpener;
			}
			// _opener is null if the opener that is kept is missing from the inspector, and this call
			// assumes it is set.
			_opener.Init(OnOpenerDown, OnOpenerUp, OnOpenerDrag);
		}

		/// <summary>
		/// Stops any running slide so the drag continues from the panel's current position. It also
		/// builds the tabs before a drag can reveal the window.
		/// </summary>
		private void OnOpenerDown(PointerEventData eventData)
		{
			StopAllCoroutines();
			CheckFirstOpening();
			_dragged = false;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRectTransform, eventData.position, eventData.pressEventCamera, out _lastPointerPoint);
		}
		
		private void OnOpenerUp(PointerEventData eventData)
		{
			if (!_dragged)
			{
				// A press released with no movement toggles the panel only if the pointer is still
				// over the opener.
				if (RectTransformUtility.RectangleContainsScreenPoint(Utils.RectTransform(_opener), eventData.position))
				{
					StartCoroutine(MoveTo((!IsOn) ? 1 : 0));
				}
			}
			else
			{
				Vector2 localPosition;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRectTransform, eventData.position, eventData.pressEventCamera, out localPosition);
				Vector2 pointDelta = localPosition - _lastPointerPoint;
				float num = Time.realtimeSinceStartup - _lastDragTime;
				// The last movement was at most 1 unit and at least 0.1 s has passed since the
				// last drag, so the user paused before letting go. The panel then snaps by
				// distance instead of by the direction of the fling.
				if (Mathf.Abs(pointDelta.x) <= 1f && num >= 0.1f)
				{
					Vector2 b = IsOn ? _onPosition : _offPosition;
					float num2 = Mathf.Abs((_rectTransform.anchoredPosition - b).x);
					if (num2 > 0f)
					{
						// Toggle once the panel has moved at least 40% of the travel away from its
						// current state; otherwise return to it. For example, with travel 400 and
						// the panel closed, being 170 from the off position opens it, since 170 >=
						// 160.
						if (num2 >= (_onPosition.x - _offPosition.x) * 0.4f)
						{
							StartCoroutine(MoveTo((!IsOn) ? 1 : 0));
						}
						else
						{
							StartCoroutine(MoveTo((!IsOn) ? 0 : 1));
						}
					}
					else if (!IsOn)
					{
						// The drag returned the panel exactly to the closed position, so the
						// window that the drag had activated is hidden again.
						ChatWindow.gameObject.SetActive(false);
					}
				}
				else
				{
					// Fling case: the panel follows the sign of the last movement. With no
					// movement, it goes toward the opposite state.
					int dir;
					if (pointDelta.x > 0f)
					{
						dir = 1;
					}
					else if (pointDelta.x < 0f)
					{
						dir = 0;
					}
					else if (IsOn)
					{
						dir = 0;
					}
					else
					{
						dir = 1;
					}
					StartCoroutine(MoveTo(dir));
				}
				_dragged = false;
			}
		}
		
		private void OnOpenerDrag(PointerEventData eventData)
		{
			Vector2 vector;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(_parentRectTransform, eventData.position, eventData.pressEventCamera, out vector);
			Vector2 vector2 = vector - _lastPointerPoint;
			_lastPointerPoint = vector;
			Vector2 anchoredPosition = _rectTransform.anchoredPosition;
			// When the panel is fully open and the pointer moves left outside the panel, the
			// motion is dropped. _lastPointerPoint was already updated, so that distance is never
			// applied later.
			if (vector2.x < 0f && _rectTransform.anchoredPosition.x >= _onPosition.x && !RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, eventData.position, eventData.pressEventCamera))
			{
				return;
			}
			Vector2 vector3 = anchoredPosition;
			vector3.x += vector2.x;
			// Clamps the new x between the off and on positions.
			if (vector3.x > _onPosition.x)
			{
				vector3.x = _onPosition.x;
			}
			else if (vector3.x < _offPosition.x)
			{
				vector3.x = _offPosition.x;
			}
			// Only the first drag that actually moves the panel counts as dragging and activates
			// the window.
			if (!vector3.x.Equals(anchoredPosition.x))
			{
				if (!_dragged)
				{
					ChatWindow.gameObject.SetActive(true);
				}
				_dragged = true;
			}
			_lastDragTime = Time.realtimeSinceStartup;
			_rectTransform.anchoredPosition = vector3;
		}

		/// <summary>
		/// Steps anchored x toward the target by Speed times deltaTime each frame and clamps on
		/// arrival; dir &gt; 0 opens and anything else closes.
		/// </summary>
		private IEnumerator MoveTo(int dir)
		{
			Vector2 pos = _rectTransform.anchoredPosition;
			float targetX = (dir <= 0) ? _offPosition.x : _onPosition.x;
			if (dir > 0)
			{
				ChatWindow.gameObject.SetActive(true);
				while (pos.x < targetX)
				{
					pos.x += Time.deltaTime * Speed;
					if (pos.x >= targetX)
					{
						pos.x = targetX;
					}
					_rectTransform.anchoredPosition = pos;
					yield return null;
				}
			}
			else
			{
				while (pos.x > targetX)
				{
					pos.x -= Time.deltaTime * Speed;
					if (pos.x <= targetX)
					{
						pos.x = targetX;
					}
					_rectTransform.anchoredPosition = pos;
					yield return null;
				}
			}
			// If IsOn already had this value, for example after snapping back, the setter does
			// nothing, so the next line still fixes the window's visibility.
			IsOn = (dir > 0);
			ChatWindow.gameObject.SetActive(IsOn);
			yield break;
		}

		private char ValidateInput(string text, int charindex, char addedchar)
		{
			// Returning '\0' makes the TextMeshPro input field drop the typed character.
			return (!ShareUtils.CheckChar(addedchar)) ? '\0' : addedchar;
		}
		
		/// <summary>
		/// Runs when the chat service raises Options; it applies the current length limit and
		/// unlocks the field.
		/// </summary>
		private void ChatOptions()
		{
			InputField.characterLimit = _chatService.MaxMessageLen;
			InputField.readOnly = false;
		}
		
		/// <summary>
		/// A second call only logs a warning. Lists get their items before the events are attached,
		/// and the panel is forced closed with tabs rebuilt on the next opening.
		/// </summary>
		public void Subscribe()
		{
			if (_subscribed)
			{
				Debug.LogWarning("already subscribed");
				return;
			}
			_subscribed = true;
			Share.Client.Chat.IgnoreUser += Ignored;
			_globalChatOptimizer.SetItems(_globalMessages);
			_clanChatOptimizer.SetItems(_clanMessages);
			SetClanLabel();
			_clanService.Chat.Changed += ClanMessageChanged;
			_clanService.Chat.Removed += _clanChatOptimizer.OnMessageRemoved;
			_globalMessages.New += GlobalChatNewMessage;
			_clanService.Chat.New += ClanChatNewMessage;
			_clanService.ClanChanged += ClanChanged;
			_clanService.ClanGiftsSent += ClanGiftsSent;
			_firstOpening = true;
			IsOn = false;
		}

		private void ClanGiftsSent()
		{
			MessageBoxLayer.Warning(LangUtils.Lang("Gifts.ClanGiftsGiven"), false);
		}
		
		private void Ignored(ObjectId id)
		{
			_globalChatOptimizer.Ignore(id);
			_clanChatOptimizer.Ignore(id);
		}
		
		/// <summary>
		/// Mirrors Subscribe: it clears both optimizers and detaches the same handlers. Without a
		/// prior Subscribe it returns at once.
		/// </summary>
		public void Unsubscribe()
		{
			if (!_subscribed)
			{
				return;
			}
			_subscribed = false;
			Share.Client.Chat.IgnoreUser -= Ignored;
			_globalChatOptimizer.SetItems(null);
			_clanChatOptimizer.SetItems(null);
			_clanService.Chat.Changed -= ClanMessageChanged;
			_clanService.Chat.Removed -= _clanChatOptimizer.OnMessageRemoved;
			_globalMessages.New -= GlobalChatNewMessage;
			_clanService.Chat.New -= ClanChatNewMessage;
			_clanService.ClanChanged -= ClanChanged;
			_clanService.ClanGiftsSent -= ClanGiftsSent;
		}
		
		/// <summary>
		/// When the panel is open the tabs are rebuilt at once; when closed, the rebuild waits for
		/// the next opening.
		/// </summary>
		private void ClanChanged()
		{
			if (IsOn)
			{
				InitTabsState();
			}
			else
			{
				_firstOpening = true;
			}
			SetClanLabel();
		}
		
		/// <summary>
		/// While muted, it hides the global list, shows the countdown panel and schedules itself
		/// again. When not muted, it waits for the service's Muted event instead.
		/// </summary>
		private void CheckMuted()
		{
			bool flag = Muted;
			GlobalMessagesContent.gameObject.SetActive(!flag);
			if (flag)
			{
				CreateMutedPanel();
				// Checks again 2 s after the mute ends, e.g. 30 s of mute left means a recheck in
				// 32 s.
				Share.ClientContext.Enqueue(CheckMuted, Share.User.Chat.MuteEnd - Share.City.Now + TimeSpan.FromSeconds(2.0));
				if (_mutedPanel != null)
				{
					_mutedPanel.gameObject.SetActive(true);
					_mutedPanel.Timer.Set(Share.City.Now, Share.User.Chat.MuteEnd);
				}
			}
			else
			{
				Share.Client.Chat.Muted += OnMuted;
				if (_mutedPanel != null)
				{
					_mutedPanel.gameObject.SetActive(false);
				}
			}
		}
		
		/// <summary>
		/// Creates the panel once under GlobalChat. If the prefab link is missing the field stays
		/// null, and callers check for that.
		/// </summary>
		private void CreateMutedPanel()
		{
			if (_mutedPanel == null)
			{
				GameObject prefab = Share.PrefabLinks.UiLinks.ChatMutedPanel;
				if (prefab != null)
				{
					_mutedPanel = Instantiate<GameObject>(prefab).GetComponent<ChatMutedScript>();
					_mutedPanel.transform.SetParent(GlobalChat.transform, false);
					_mutedPanel.gameObject.SetActive(false);
				}
			}
		}
		
		private void OnMuted(ObjectId victim, DateTime muteEnd, ObjectId actor)
		{
			// Mutes of other users are ignored. For the current user the handler detaches before
			// CheckMuted runs.
			if (victim != Share.Client.Auth.User)
			{
				return;
			}
			Share.Client.Chat.Muted -= OnMuted;
			CheckMuted();
		}
		
		private void ClanMessageChanged(long id)
		{
			_clanChatOptimizer.OnMessageChanged(_clanService.Chat, id);
		}
		
		private void GlobalChatNewMessage(IEnumerable<Message> messages)
		{
			_globalChatOptimizer.OnNewMessages(messages);
		}
		
		private void ClanChatNewMessage(IEnumerable<Message> messages)
		{
			_clanChatOptimizer.OnNewMessages(messages);
			// Clan messages count as read when the clan tab is showing, or when the user has no
			// clan.
			if (_activeTab == Tab.ClanChat || Share.User.Clan == ObjectId.None)
			{
				Share.Client.Clan.Chat.MarkRead();
			}
		}
		
		/// <summary>
		/// Called by the IsOn setter. It snaps the panel to the position for the new state, then
		/// derives the active tab from whichever tab object is active. The tab is None while
		/// closed, which also makes OnSendMessageClick send nothing.
		/// </summary>
		public void OnOpenerValueChanged()
		{
			CorrectPosition();
			if (IsOn)
			{
				ChatWindow.gameObject.SetActive(true);
				CheckFirstOpening();
				_activeTab = ((!GlobalChat.gameObject.activeSelf) ? Tab.ClanChat : Tab.GlobalChat);
				if (_activeTab == Tab.ClanChat)
				{
					Share.Client.Clan.Chat.MarkRead();
				}
			}
			else
			{
				_activeTab = Tab.None;
				ChatWindow.gameObject.SetActive(false);
			}
			if (IsOn)
			{
				_sentGlobal = 0;
				_sentClan = 0;
				StatisticUtils.ChatOpen();
			}
			else
			{
				StatisticUtils.ChatClose(_sentGlobal, _sentClan);
			}
			OpenerArrow.transform.Rotate(0f, 180f, 0f);
			_globalChatOptimizer.SetVisible(IsOn && GlobalChat.activeSelf);
			_clanChatOptimizer.SetVisible(IsOn && ClanChat.activeSelf);
		}

		private void CorrectPosition()
		{
			Utils.RectTransform(this).anchoredPosition = (IsOn ? _onPosition : _offPosition);
		}
		
		private void CheckFirstOpening()
		{
			if (_firstOpening)
			{
				_firstOpening = false;
				InitTabsState();
			}
		}
		
		/// <summary>
		/// On mobile, ending the edit always sends. Elsewhere it sends only if Enter was pressed
		/// this frame, so losing focus by a click does not send.
		/// </summary>
		public void OnEndEdit()
		{
			if (Application.isMobilePlatform || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				OnSendMessageClick();
			}
		}
		
		public void OnRequestTroopsClick()
		{
			ClanClientUtils.RequestTroopsDialog(() => PayTroopsRequestBlock.activeSelf, OnRequestHelp);
		}
		
		private void OnRequestHelp()
		{
			UpdateRequestButton();
			Share.PrimaryScenes.HomeScene.UpdateSelected();
		}
		
		/// <summary>
		/// While the panel is open with the clan label shown, the request button is refreshed at
		/// most once per real-time second.
		/// </summary>
		public void Update()
		{
			if (_isOn && ClanLabel.activeSelf && Time.realtimeSinceStartup > _updTime)
			{
				_updTime = Time.realtimeSinceStartup + 1f;
				UpdateRequestButton();
			}
		}

		public void UpdateRequestButton()
		{
			// A troop request is free once NextRequest has passed. Until then, the pay block shows
			// a countdown from LastRequest to NextRequest and calls this method again when it
			// ends.
			bool flag = Share.User.City.Weapons.ClanUnits.NextRequest <= Share.City.Now;
			FreeTroopsRequestBlock.SetActive(flag);
			PayTroopsRequestBlock.SetActive(!flag);
			if (!flag)
			{
				RequestTroopsCountDown.Set(Share.City.Weapons.ClanUnits.LastRequest, Share.User.City.Weapons.ClanUnits.NextRequest).SetAction(UpdateRequestButton);
				RequestCost.SetAmount(Share.City.Weapons.ImmediateRequestHelpCost().Value);
			}
		}
		
		public void OnClanIconClick()
		{
			Share.PrimaryScenes.ShowClanInfo(Share.User.Clan);
		}
		
		public void OnSendMessageClick()
		{
			// Text that is empty after TextMeshPro tags are stripped is not sent. With no active
			// tab, the field is cleared but nothing is sent.
			string text = InputField.text.RemoveTextMeshProTags(false);
			if (text.Length == 0)
			{
				return;
			}
			if (_activeTab == Tab.ClanChat)
			{
				_sentClan++;
				_clanService.ChatMessage(text);
			}
			else if (_activeTab == Tab.GlobalChat)
			{
				_sentGlobal++;
				_chatService.Message(text);
			}
			InputField.text = string.Empty;
			// Focus returns to the field on desktop only, so typing can go on after Enter.
			if (SystemInfo.deviceType == DeviceType.Desktop)
			{
				InputField.ActivateInputField();
			}
		}
		
		/// <summary>
		/// Called by the toggle and directly by InitTabsState.
		/// </summary>
		public void OnGlobalChatTabValueChanged(bool value)
		{
			ChatTabToggle.ChangeTabView(value);
			GlobalChat.SetActive(value);
			if (value)
			{
				_activeTab = Tab.GlobalChat;
				NewMessageBlock.SetActive(true);
			}
			_globalChatOptimizer.SetVisible(value && GlobalChat.activeSelf);
		}
		
		public void OnClanChatTabValueChanged(bool value)
		{
			// Without a clan the clan tab can still be selected, but its label and messages stay
			// hidden and the no-clan panel shows instead.
			bool flag = !Share.User.Clan.Empty;
			ClanLabel.SetActive(value && flag);
			ClanMessagesContent.gameObject.SetActive(value && flag);
			AllianceTabToggle.ChangeTabView(value);
			ClanChat.SetActive(value);
			if (value)
			{
				_activeTab = Tab.ClanChat;
				Share.Client.Clan.Chat.MarkRead();
				NewMessageBlock.SetActive(flag);
			}
			_clanChatOptimizer.SetVisible(value && ClanChat.activeSelf);
		}
		
		public void OnInactiveClanChatButton()
		{
			MessageBoxLayer.Warning(LangUtils.Lang("ChatLayer.NotInClan"), true);
		}
		
		/// <summary>
		/// With no clan the label is cleared directly; with a clan, the "JoinClan" pref key for
		/// that clan is removed. Either way, the current clan is registered with the label updater.
		/// </summary>
		private void SetClanLabel()
		{
			if (Share.User.Clan.Empty)
			{
				((IUserLabel)this).ShowInfo(default(UserInfo), null);
			}
			else
			{
				PlayerPrefs.DeleteKey("JoinClan" + Share.User.Clan);
			}
			UserLabelUpdater.Instance.RegisterClan(Share.User.Clan, this, _clanRequest);
			_clanRequest = Share.User.Clan;
		}
		
		void IUserLabel.ShowInfo(UserInfo userInfo, ClanInfo info)
		{
			if (info != null)
			{
				ClanName.text = info.Name;
				ClanIcon.gameObject.SetActive(true);
				ClanIconHelper.SetImage(ClanIcon, info.Icon, false);
				// The league badge shows only for a league above zero. When info is null, the
				// badge keeps its previous state.
				if (info.League > 0)
				{
					ClanLeague.Set(info.League);
					ClanLeague.gameObject.SetActive(true);
				}
				else
				{
					ClanLeague.gameObject.SetActive(false);
				}
			}
			else
			{
				ClanName.text = string.Empty;
				ClanIcon.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Selects the clan tab when the user is in a clan and the global tab otherwise. It sets
		/// both toggles and also calls both handlers directly.
		/// </summary>
		private void InitTabsState()
		{
			bool flag = !Share.User.Clan.Empty;
			ChatTabToggle.isOn = !flag;
			OnGlobalChatTabValueChanged(!flag);
			AllianceTabToggle.isOn = flag;
			OnClanChatTabValueChanged(flag);
			if (flag)
			{
				if (_noClanPanel != null)
				{
					_noClanPanel.gameObject.SetActive(false);
				}
				UpdateRequestButton();
				ClanMessagesContent.gameObject.SetActive(true);
			}
			else
			{
				CreateNoClanPanel();
				if (_noClanPanel != null)
				{
					_noClanPanel.gameObject.SetActive(true);
				}
				ClanMessagesContent.gameObject.SetActive(false);
			}
			NewMessageBlock.SetActive(true);
		}

		/// <summary>
		/// Created once under ClanChat. Its action opens the clan search, and a missing prefab
		/// leaves it null.
		/// </summary>
		private void CreateNoClanPanel()
		{
			if (_noClanPanel == null)
			{
				GameObject prefab = Share.PrefabLinks.UiLinks.ChatNoClanPanel;
				if (prefab != null)
				{
					_noClanPanel = Instantiate<GameObject>(prefab).GetComponent<NoClanChatPanel>();
					_noClanPanel.transform.SetParent(ClanChat.transform, false);
					_noClanPanel.SetAction(() => Share.PrimaryScenes.ShowSearchClan());
				}
			}
		}

		private bool OnKeyTabPressed(KeyCode key)
		{
			// Toggles only when the layer is active in the hierarchy and at least 3 s after Init.
			// Returning true marks the key as handled.
			if (base.gameObject.activeInHierarchy && Time.time - _timeInited > 3f)
			{
				IsOn = !IsOn;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Moves the layer's registration from the current scene to the given one, then always puts
		/// it last among its siblings so it draws on top.
		/// </summary>
		public void Attach(SceneBase scene)
		{
			if (Scene != scene)
			{
				if (Scene != null)
				{
					Scene.UnregisterLayer(this);
				}
				if (scene != null)
				{
					scene.RegisterLayer(this, true);
				}
			}
			gameObject.transform.SetAsLastSibling();
		}
		
		/// <summary>
		/// Creates the donate layer once at DonateTroopsPosition and reuses it, filling it with the
		/// given message each time.
		/// </summary>
		public void ShowChooseTroopsForHelp(Message message)
		{
			if (_donateTroops == null)
			{
				GameObject prefab = Share.PrefabLinks.UiLinks.GetPrefab("ChooseTroopsForHelpLayer");
				if (prefab != null)
				{
					_donateTroops = Instantiate<GameObject>(prefab).GetComponent<ChooseTroopsForHelpLayer>();
					_donateTroops.transform.SetParent(transform, false);
					_donateTroops.transform.localPosition = DonateTroopsPosition.localPosition;
					_donateTroops.transform.SetAsLastSibling();
					_donateTroops.Active = false;
				}
			}
			if (_donateTroops != null)
			{
				_donateTroops.Set(message);
				_donateTroops.Active = true;
			}
		}
		
		public void ResetTroopsHelp()
		{
			if (_donateTroops != null)
			{
				_donateTroops.CloseWithoutAnimation();
			}
		}

		/// <summary>
		/// On reactivation the panel snaps to the position for IsOn, since a slide coroutine stops
		/// when the object is deactivated.
		/// </summary>
		protected override void ActiveChanged(bool value)
		{
			if (value)
			{
				CorrectPosition();
			}
		}

	    public void OnInputChanged()
	    {
	        InputField.text = InputField.text.RemoveTextMeshProTags(false);
	    }
		public void ShowResourceCollectEffect2D(ResourceId resourceId, int count, Vector3 unityPosition)
		{
			if (!Active)
			{
				return;
			}
			ResourceLayoutController resourceLayoutController = null;
			// Uses the PvE scene's resource controller while that scene exists and is active,
			// otherwise the home scene's. With neither, no effect plays.
			if (Share.PrimaryScenes.PveSceneMade() && Share.PrimaryScenes.PveScene.Active)
			{
				resourceLayoutController = Share.PrimaryScenes.PveScene.Layer.ResourcesController[resourceId];
			}
			else if (Share.PrimaryScenes.HomeSceneMade())
			{
				resourceLayoutController = Share.PrimaryScenes.HomeScene.Layer.ResourcesController[resourceId];
			}
			if (resourceLayoutController != null)
			{
				ResourceCollectingUtils.RunCollectingEffect(Utils.RectTransform(this), resourceLayoutController.ResourceArrivingPosition, unityPosition, resourceId, count, resourceLayoutController.AnimateIcon, 0);
			}
		}
		
		/// <summary>
		/// None is the state while the panel is closed.
		/// </summary>
		private enum Tab
		{
			None,
			GlobalChat,
			ClanChat
		}
	}
}
