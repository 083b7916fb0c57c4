/*
 * Runs a single popup layer that shows modal message, confirmation, purchase and text-input
 * dialogs, plus short red or white warning toasts. Static Show methods fill the shared instance's
 * header, body and action buttons through chained UpdateBody and UpdateAction calls, and each of
 * those calls sets Active to open the layer. The button handlers, hotkeys and Close all read and
 * clear the same stored callbacks. While a dialog is open, Update calls _updateAction every frame,
 * so some dialogs can re-check the city and close or complete themselves. Instantiate must run
 * before any Show method, because they all dereference _instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Client.Net;
using BelriNex.Model;
using BelriNex.Model.Clan;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using TMPro;
using Unity.GameEngine;
using Unity.Utils;
using UnityEngine;
using UnityEngine.UI;
using static Unity.Localization.LangUtils;
using static Unity.Localization.TimeUtils;

namespace BelriNex.Unity.Game.Ui
{
	public class MessageBoxLayer : UiLayerWithFrame
	{
		// LangUtils.Lang is an extension, which using static does not bring in by its plain name.
		private static string Lang(string key, params object[] args)
		{
			// Calls the argument-less overload when there is nothing to format, so a key with no
			// arguments is never passed an empty format array.
			return args.Length == 0 ? key.Lang() : key.Lang(args);
		}

		 /// <summary>
		 /// Inspector-assigned widgets; UpdateBody switches between InputFieldPanel and
		 /// MessagePanel, and between ActionButtons and CostButton, so only one of each pair is
		 /// visible.
		 /// </summary>
		 public TMP_InputField InputField;
		public TextMeshProUGUI InputTextTitle;
		public TextMeshProUGUI MessageText;
		public TextMeshProUGUI ActionText;
		public GameObject ActionButtons;
		public GameObject CancelButton;
		public CostButton CostButton;
		public GameObject Window;
		public Image BackgroundImage;
		public Button BackgroundButton;
		public GameObject InputFieldPanel;
		public GameObject MessagePanel;
		public GameObject DontShowPanel;
		public Toggle DontShowToggle;

		/// <summary>
		/// Queue and display helper for warning toasts, created in Init.
		/// </summary>
		private WarningMessages _warnings;
		/// <summary>
		/// Callbacks for the current dialog; Reset nulls them on every Close, so button handlers
		/// copy them before closing.
		/// </summary>
		private Action _actionClick;
		private Action _cancelClick;
		/// <summary>
		/// Polled each frame by Update while the layer is active; dialogs use it to re-check state
		/// and close or continue on their own.
		/// </summary>
		private Action _updateAction;
		private Action<string> _inputTextAction;
		/// <summary>
		/// Live cost source for dialogs whose price changes while open; _updateAction closes the
		/// dialog once it reaches zero.
		/// </summary>
		private Func<int> _cost;
		/// <summary>
		/// Description and gem price registered through SetUpgradingBuilding; Close reports them
		/// back with CantBuild(cost, false) unless the confirm path already cleared them.
		/// </summary>
		private BelriNex.Model.Config.Description _bldDescription;
		private int _bldCost;
		/// <summary>
		/// Last state BuildUpdate acted on; identical states from later frames are skipped so the
		/// dialog is not rebuilt every frame.
		/// </summary>
		private BuildUpdateState _prevState;

		/// <summary>
		/// Warnings raised while the top scene suppresses that colour; TopSceneChanged replays them
		/// when a scene that allows them comes to the top.
		/// </summary>
		private static readonly List<string> HoldWarningsRed = new List<string>();
		private static readonly List<string> HoldWarningsWhite = new List<string>();


		/// <summary>
		/// Vertical shift applied to Window for text-input dialogs; its sign records the position:
		/// positive means not shifted, negative means shifted and still to be undone.
		/// </summary>
		private static Vector3 _offset;
		public static bool Created
		{
			get { return _instance != null; }
		}

		private static MessageBoxLayer _instance;
		/// <summary>
		/// Returns the existing layer if there is one. Otherwise it creates the popup inactive,
		/// runs Init and subscribes to top-scene changes, and that subscription happens only on
		/// first creation.
		/// </summary>
		public static MessageBoxLayer Instantiate()
		{
			if (_instance != null)
			{
				return _instance;
			}
			_instance = Share.UiLayerManager.InstantiateLayer<MessageBoxLayer>(LayerUiMode.Popup);
			_instance.gameObject.SetActive(false);
			_instance.Init();
			Share.Scenes.TopChanged += TopSceneChanged;
			return _instance;
		}

		/// <summary>
		/// Copies and clears each held list before starting its replay coroutine, so warnings that
		/// arrive during the replay are queued afresh instead of being lost or replayed twice.
		/// </summary>
		private static void TopSceneChanged(SceneBase scene)
		{
			if (HoldWarningsRed.Count > 0 && !scene.NoWarnings(true))
			{
				var strs = HoldWarningsRed.ToArray();
				HoldWarningsRed.Clear();
				Share.PrefabLinks.StartCoroutine(SendHoldedWarnings(strs, true));
			}
			if (HoldWarningsWhite.Count > 0 && !scene.NoWarnings(false))
			{
				var strs = HoldWarningsWhite.ToArray();
				HoldWarningsWhite.Clear();
				Share.PrefabLinks.StartCoroutine(SendHoldedWarnings(strs, false));
			}
		}

		/// <summary>
		/// Red warnings wait 0.15 s before the first one, and every warning is followed by a 0.3 s
		/// gap; three red warnings appear at about 0.15, 0.45 and 0.75 s.
		/// </summary>
		private static IEnumerator SendHoldedWarnings(string[] ww, bool red)
		{
			if (red)
			{
				yield return new WaitForSeconds(0.15f);
			}
			for (var i = 0; i < ww.Length; i++)
			{
				Warning(ww[i], red);
				yield return new WaitForSeconds(0.3f);
			}
		}

		#region Opener
		/// <summary>
		/// When the top scene suppresses this colour, the text is only stored for later replay,
		/// with no toast and no sound. Otherwise it is shown at once from a pooled prefab chosen by
		/// colour, with the matching alert sound.
		/// </summary>
		public static void Warning(string txt, bool red = true)
		{
			if (Share.Scenes.TopScene.NoWarnings(red))
			{
				(red ? HoldWarningsRed : HoldWarningsWhite).Add(txt);
			}
			else
			{
				var prefabs = Share.PrefabLinks.GetFonts();
				var msg = Share.Pools.UiPool.GetPooledObject(red ? prefabs.BattleWarning : prefabs.BigButton, 3);
				msg.Model.GetComponent<TextMeshProUGUI>().text = txt;
				// Instantiate() is used here instead of _instance, so warnings work even before
				// any dialog has been shown.
				Instantiate()._warnings.Message(msg);
			    if (red)
			    {
			        AudioSoundExt.Play(AudioSounds.RedAlert);
			    }
			    else
			    {
			        AudioSoundExt.Play(AudioSounds.WhiteAlert);
			    }
			}
		}

		public static void ShowLowHq(Building building, Action selectHq)
		{
			_instance.InitLowHq(building, selectHq);
		}

		public static void ShowCantUpgrade(Building building, Action upgrade, int count = 1)
		{
			_instance.InitCantUpgrade(building, upgrade, count);
		}

		public static void ShowCantRemoveObstacle(Obstacle obstacle, Action removeObstacle)
		{
			_instance.InitCantRemoveObstacle(obstacle, removeObstacle);
		}

		public static void ShowCantBuild(SelectedBuilding building, FVector pos, Rotation rot, Action build)
		{
			_instance.InitCantBuild(building, pos, rot, build);
		}

		public static void ShowCantBoost(Building building, ChangeCityReply code)
		{
			_instance.InitCantBoost(building, code);
		}

		public static void ShowNotEnough(Cost cost, Action action, string text = null)
		{
			_instance.InitNotEnough(cost, action, 0, text);
		}

		public static void ShowMoreGems()
		{
			_instance.InitMoreResourse(ResourceId.Gems);
		}

		public static void ShowMoreGold()
		{
			_instance.InitMoreResourse(ResourceId.Gold);
		}

		public static void ShowMoreSteam()
		{
			_instance.InitMoreResourse(ResourceId.Steam);
		}

		/// <summary>
		/// Localization keys end in "B" for building descriptions and "O" for anything else.
		/// Anything that is not a BuildingDescription is cast to ObstacleDescription.
		/// </summary>
		public static void ShowConfirmImmediate(BelriNex.Model.Config.Description obj, Func<int> cost, Action action)
		{
			var isBld = obj is BuildingDescription;
			var text = isBld ? "B" : "O";
			var header = Lang(string.Format("MessageBox.ConfirmImmediateBuild.Header{0}", text));
			var objName = isBld ? ((BuildingDescription)obj).DisplayName() : ((ObstacleDescription)obj).DisplayName();
			var msg = Lang(string.Format("MessageBox.ConfirmImmediateBuild.Message{0}", text), objName);
			_instance.InitConfirmImmediate(header, msg, cost, action);
		}

		/// <summary>
		/// The dialog's gem price is fixed at the given cost and is not re-evaluated while it is
		/// open.
		/// </summary>
		public static void ShowConfirmShieldBuy(TimeSpan shield, int cost, Action action)
		{
			var txt = Lang("Shop.BuyShield", shield.ToUiString(null, false, false));
			var msg = Lang("MessageBox.ConfirmationHeader");
			_instance.UpdateBody(msg, Lang("MessageBox.ConfirmBuy.Message", txt))
				.UpdateActionCost(ResourceId.Gems, cost, action);
		}
        
	    /// <summary>
	    /// Only non-real-money offers get a gem confirmation priced by SpecialOfferUtils; for
	    /// RealGood offers nothing is shown and false is returned, so the caller must handle that
	    /// purchase itself.
	    /// </summary>
	    public static bool ShowConfirmSpecialOfferBuy(SpecialOffer offer, Action action)
	    {
            if (offer.Type != OfferType.RealGood)
            {
                int gemsBonus;
                int gemsCost;
                SpecialOfferUtils.OfferGemsCost(offer, out gemsBonus, out gemsCost);
                ShowConfirmTreasureBuy(gemsCost, action);
                return true;
            }
	        return false;
        }

        public static void ShowConfirmTreasureBuy(int cost, Action action)
		{
			var msg = Lang("MessageBox.ConfirmationHeader");
			_instance.UpdateBody(msg, Lang("MessageBox.ConfirmBuy.Message2"))
				.UpdateActionCost(ResourceId.Gems, cost, action);
		}

		/// <summary>
		/// Only Gold and Steam have message texts; any other resource gives an empty body with the
		/// gem price button.
		/// </summary>
		public static void ShowConfirmTreasureBuy(int count, int cost, ResourceId resource, Action action)
		{
			var strCount = count.ToStringWithSpaces();
			var txt = resource == ResourceId.Gold
				? Lang("MessageBox.BuyGold.Message", strCount)
				: (resource == ResourceId.Steam ? Lang("MessageBox.BuySteam.Message", strCount) : string.Empty);
			var msg = Lang("MessageBox.ConfirmationHeader");
			_instance.UpdateBody(msg, txt)
				.UpdateActionCost(ResourceId.Gems, cost, action);
		}

		public static void ShowPveConfirmImmediate(Func<int> cost, Action action)
		{
			_instance.InitConfirmImmediate(
				Lang("MessageBox.ConfirmImmediatePve.Header"),
				Lang("MessageBox.ConfirmImmediatePve.Message"),
				cost, action);
		}

		public static void ShowCantAttack(AttackResult reply)
		{
			_instance.InitCantAttack(reply);
		}

		public static void ShowRequestHelpReply(ClanReply reply)
		{
			_instance.RequestHelpReply(reply);
		}

		public static void ShowRenameReply(ChangeCityReply renameReply)
		{
			_instance.InitRenameReply(renameReply);
		}

		public static void ShowInviteReply(ClanReply inviteReply)
		{
			_instance.InitInviteReply(inviteReply);
		}

		public static void ShowCreateClanReply(ClanReply createClanReply)
		{
			_instance.InitCreateClanReply(createClanReply);
		}

		/// <summary>
		/// Success is shown as a white toast, and every other reply as a red one; unlisted replies
		/// fall back to a generic failure text and log the value.
		/// </summary>
		public static void ShowJoinClanReply(ClanReply reply, string clanName)
		{
			string txt;
			var showAsWarning = true;
			switch (reply)
			{
				case ClanReply.Success:
					txt = Lang("MessageBox.JoinClan.Success", clanName);
					showAsWarning = false;
					break;
				case ClanReply.NoSuchMember:
					txt = Lang("MessageBox.JoinClan.NoSuchMember", clanName);
					break;
				case ClanReply.InvitationRequired:
					txt = Lang("MessageBox.JoinClan.InvitationRequired", clanName);
					break;
				case ClanReply.EmptyClan:
					txt = Lang("MessageBox.JoinClan.EmptyClan");
					break;
				case ClanReply.NoSpace:
					txt = Lang("MessageBox.JoinClan.NoSpace");
					break;
				case ClanReply.InOtherClan:
					txt = Lang("MessageBox.JoinClan.InOtherClan");
					break;
				case ClanReply.RequestAlreadySent:
					txt = Lang("MessageBox.JoinClan.RequestAlreadySent");
					break;
				case ClanReply.LowRating:
					txt = Lang("MessageBox.JoinClan.LowRating");
					break;
				default:
					txt = Lang("MessageBox.JoinClan.Failed");
					Debug.LogWarning("Unhandled JoinClan reply: ClanReply = " + reply);
					break;
			}
			Warning(txt, showAsWarning);
		}

		/// <summary>
		/// The leave request is sent only when Yes is pressed; its reply goes straight to the
		/// caller's handler.
		/// </summary>
		public static void ShowLeaveClanDialog(Action<ClanReply> leaveClanReplyHandler, string clanName)
		{
			var action = new Action(() => { Share.Client.Clan.Leave(leaveClanReplyHandler); });
			_instance
				.UpdateBody(Lang("MessageBox.ConfirmationHeader"), Lang("MessageBox.LeaveClan.Question", clanName))
				.UpdateActionTextLang("Yes", action, true);
		}

		/// <summary>
		/// With no actionText, the button reads the localized "Ok"; with no action, it just closes
		/// the dialog.
		/// </summary>
		public static void ShowError(string message, Action action = null, string actionText = null)
		{
			_instance
			.UpdateBody(Lang("MessageBox.ErrorHeader"), message)
			.UpdateActionTextLang(actionText, action);
		}

		/// <summary>
		/// On the web platform nothing is shown, because quitting the application is not offered
		/// there.
		/// </summary>
		public static void TryQuit()
		{
			if (!Platform.Web)
			{
				var txt = Lang("MessageBox.QuitGame.Question");
				ShowConfirmationDialog(txt, Application.Quit);
			}
		}

		public static void ShowConfirmationDialog(string question, Action action)
		{
			_instance
			.UpdateBody(Lang("MessageBox.ConfirmationHeader"), question)
			.UpdateActionTextLang("Yes", action, true);
		}

		public static void ShowConfirmationDialog(string header, string question, Action action)
		{
			_instance
			.UpdateBody(header, question)
			.UpdateActionTextLang("Yes", action, true);
		}

		public static void ShowConfirmationDialog(string header, string question, string buttonText, Action action)
		{
			_instance
			.UpdateBody(header, question)
			.UpdateActionText(buttonText, action, true);
		}

		public static void ShowConfirmationDialog(string header, string question, string buttonText, Action action, string cancelButtonText, Action cancelAction = null)
		{
			_instance
			.UpdateBody(header, question)
			.UpdateActionText(buttonText, action, true, cancelButtonText, cancelAction);
		}

	    /// <summary>
	    /// Passing dontShowValue always shows the toggle with that initial state; the caller reads
	    /// the user's choice later through DontShowValue.
	    /// </summary>
	    public static void ShowConfirmationDialogWithDontShow(string header, string question, string buttonText, Action action,
	        string cancelButtonText = null, Action cancelAction = null, bool dontShowValue = false)
	    {
	        _instance.UpdateBody(header, question, dontshowToggle: dontShowValue)
	            .UpdateActionText(buttonText, action, true, cancelButtonText, cancelAction);
        }

	    public static void ShowOkDialog(string header, string txt, Action action = null)
		{
			_instance
			.UpdateBody(header, txt)
			.UpdateActionText(Lang("Ok"), action);
		}

	    /// <summary>
	    /// Reads the toggle directly, so the result is only meaningful after
	    /// ShowConfirmationDialogWithDontShow has shown it.
	    /// </summary>
	    public static bool DontShowValue()
	    {
	        return _instance.DontShowToggle.isOn;
	    }

		public static void ShowCancelBuildingConfirmation(Building building, string question, Action action)
		{
			_instance.InitCancelBuildingConfirmation(building, question, action);
		}

		/// <summary>
		/// The text field is prefilled, and the typed text is sent with the invite; the reply
		/// appears as a warning through ShowInviteReply.
		/// </summary>
		public static void ShowClanInvite(ObjectId whom, string name)
		{
			ShowInputTextDialog(Lang("MessageBox.Invite", name),
				Lang("MessageBox.InviteLabel"),
				s => Share.Client.Clan.Invite(whom, s, ShowInviteReply),
				null, 0,
				Lang("MessageBox.ClanHelp.NoClan"));
		}

		public static void ShowClanInviteForChat()
		{
			var header = Lang("UserLabelMenuLayer.Invite");
			var title = Lang("MessageBox.InviteLabel");
			ShowInputTextDialog(header, title, s => Share.Client.Chat.Message(s), null, 0, Lang("MessageBox.ClanHelp.NoClan"));
		}

		/// <summary>
		/// Builds the input layout first; UpdateBody clears the field, so the prefilled text must
		/// be assigned afterwards.
		/// </summary>
		public static void ShowInputTextDialog(string header, string title, Action<string> action,
			string actionText = null, int limit = 0, string text = null)
		{
			_instance.UpdateBody(header, title, true, limit)
				.UpdateActionInputText(action, actionText, true, Lang("Cancel"));
			_instance.InputField.text = text ?? string.Empty;
			var rt = _instance.Window.RectTransform();
			// The offset is measured once, as the gap in world Y between the window's top and the
			// layer's top, converted to local units through lossyScale. For example, a gap of 200
			// at scale 2 gives 100, so the window is raised until its top meets the layer's top.
			if (_offset == Vector3.zero)
			{
				float npLevel, okLevel;
				{
					npLevel = _instance.Window.transform.TransformPoint(rt.rect.max).y;
				}
				{
					okLevel = _instance.transform.TransformPoint(_instance.RectTransform().rect.max).y;
				}
				_offset = new Vector3(0, okLevel - npLevel, 0) / rt.lossyScale.y;
			}
			// After the shift the sign flips to negative, so ResetLocalPositionOffset can undo
			// exactly this move when the layer deactivates.
			rt.localPosition += _offset;
			_offset.y *= -1;
		}

		/// <summary>
		/// While open, the dialog closes by itself as soon as units become available, for example
		/// after a clan donation.
		/// </summary>
		public static void ShowZeroUnits(Action produce)
		{
			_instance._updateAction = () =>
			{
				if (Share.City.Weapons.HasUnitsWithClan)
				{
					_instance.Close();
				}
			};
			_instance.UpdateBodyLang("MessageBox.ZeroUnits.Header", "MessageBox.ZeroUnits.Message")
				.UpdateActionTextLang("MessageBox.ZeroUnits.Action", produce);
		}

		/// <summary>
		/// UpdateActionCost with a Func installs its own _updateAction, which replaces the one
		/// assigned here. While this dialog is open, it closes when the barrack worker's
		/// immediate-complete cost reaches zero.
		/// </summary>
		public static void ShowZeroUnits(Building barrack, Action action)
		{
			_instance._updateAction = () =>
			{
				if (Share.City.Weapons.HasUnitsWithClan)
				{
					_instance.Close();
				}
			};
			// A barrack with no current worker counts as cost 0.
			Func<int> cost = () =>
			{
				var worker = barrack.Worker();
				return worker != null ? worker.ImmediateCompleteCost().Value : 0;
			};
			_instance.UpdateBodyLang("MessageBox.ZeroUnits.Header", "MessageBox.ZeroUnits.NoBarracks.Message")
				.UpdateActionCost(ResourceId.Gems, cost, action);
		}
		#endregion

		/// <summary>
		/// Submits only when the edit ended with Enter or keypad Enter, so losing focus by clicking
		/// elsewhere does not confirm the dialog.
		/// </summary>
		public void OnEndEdit()
		{
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
			{
				OnAction();
			}
		}

		#region Init
		private void InitLowHq(Building building, Action selectHq)
		{
			var hqLevel = building.NextLevelDescription.RequiresHq;
			var bld = building.Description.DisplayName();
			UpdateBody(
				Lang("MessageBox.LowHq.Header"),
				Lang("MessageBox.LowHq.Message", hqLevel, bld));
			// The action text is already localized; UpdateActionTextLang falls back to the given
			// string when no key matches, so it is shown as is.
			UpdateActionTextLang(Lang("MessageBox.LowHq.Action"), selectHq);
		}

		/// <summary>
		/// Setting CompleteCost to -1 makes _prevState differ from any state BuildUpdate produces,
		/// because BuildUpdate sets it to 0 or a real cost. The first evaluation therefore always
		/// draws the dialog.
		/// </summary>
		private void InitCantUpgrade(Building building, Action upgrade, int count = 1)
		{
			_prevState.CompleteCost = -1;
			_updateAction = () =>
			{
				// The cost of the next level is multiplied by count. Because the service call does
				// not apply that multiplier, a lack of resources is added to the result flags by
				// hand against the multiplied amount.
				var cost = Share.City.Buildings.Cost(building.Description, building.Level + 1) * count;
				var result = Share.CityService.Upgrade(building.Index, false);
				var resources = Share.City.Resources.Value;
				if (resources[cost.Resource] < cost.Value)
				{
					result |= ChangeCityReply.NoResources;
				}
				var state = new BuildUpdateState
				{
					Result = result,
					Cost = cost,
					Description = building.Description,
					Building = null,
					Action = upgrade
				};
				BuildUpdate(state);
			};
			// Evaluates once immediately to build the dialog; Update then re-runs the lambda every
			// frame, so the original upgrade runs by itself once the city check returns Success.
			_updateAction();
		}

		private void InitCantRemoveObstacle(Obstacle obstacle, Action removeObstacle)
		{
			_prevState.CompleteCost = -1;
			_updateAction = () =>
			{
				var state = new BuildUpdateState
				{
					Result = Share.CityService.RemoveObstacle(obstacle.Index, false),
					Description = obstacle.Description,
					Action = removeObstacle,
					Building = null,
					Cost = obstacle.Description.CollectCost
				};
				BuildUpdate(state);
			};
			_updateAction();
		}

		private void InitCantBuild(SelectedBuilding building, FVector pos, Rotation rot, Action build)
		{
			_prevState.CompleteCost = -1;
			_updateAction = () =>
			{
				var cost = Share.City.Buildings.Cost(building.BuildingDescription, 1);
				var state = new BuildUpdateState
				{
					Result = Share.CityService.Build(building.BuildingDescription, pos, rot, false),
					Description = building.BuildingDescription,
					Action = build,
					Building = building,
					Cost = cost
				};
				BuildUpdate(state);
			};
			_updateAction();
		}

		/// <summary>
		/// Only a NoResources reply opens a dialog, the not-enough purchase for the boost's cost;
		/// any other code shows nothing.
		/// </summary>
		private void InitCantBoost(Building building, ChangeCityReply code)
		{
			if (code == ChangeCityReply.NoResources)
			{
				BoostConfig boost;
				building.BoostAvailable(out boost);
				ShowNotEnough(boost.Cost, null);
			}
		}

		/// <summary>
		/// The confirmation closes itself if the building stops being under construction while it
		/// is open.
		/// </summary>
		private void InitCancelBuildingConfirmation(Building building, string question, Action action)
		{
			_updateAction = () =>
			{
				if (!building.UnderConstruction)
				{
					Close();
				}
			};
			ShowConfirmationDialog(question, action);
		}

		/// <summary>
		/// Decides which dialog fits the check result. Order of precedence: all workers busy
		/// (unless the gems themselves are missing), then missing resources, then wrong position. A
		/// clean result runs the action and closes. Called every frame through _updateAction, it
		/// does nothing when the state matches _prevState.
		/// </summary>
		private void BuildUpdate(BuildUpdateState newstate)
		{
			// Reset fields derived here, so two evaluations of the same situation compare equal.
			newstate.CompleteCost = 0;
			newstate.Builder = null;
			newstate.TargetName = string.Empty;
			var cost = newstate.Cost.Value;
			var resources = Share.User.City.Resources.Value;
			// resourceLack can be zero or negative when only workers are missing; it is used only
			// when the NoResources flag is set.
			var resourceLack = cost - resources[newstate.Cost.Resource];
			// When gems themselves are short, buying a worker's completion is impossible, so the
			// busy-worker path is skipped and the NoResources branch sends the user to the gem
			// shop.
			var noGems = newstate.NoResources && newstate.Cost.Resource == ResourceId.Gems;
			if (newstate.NoBuilders && !noGems)
			{
				var builders = Share.User.City.Workers;
				// Picks the worker that Min ranks first among the city's workers; with no workers
				// at all the result is null, and the builder-house message is used instead.
				newstate.Builder = builders.Min();
				if (newstate.Builder != null)
				{
					newstate.TextID = string.Format("{0}{1}",
						((newstate.Builder is WorkerBuilding) ? "B" : "O"),
						(newstate.Description is BuildingDescription ? "B" : "O"));
					newstate.TargetName = newstate.Builder.AcceptEx(new WorkerDisplayNameVisitor()).Result;
					newstate.CompleteCost = newstate.Builder.ImmediateCompleteCost().Value;
					// The message key gains a "." plus the resource name when resources are
					// missing too; that variant also receives the shortfall as an argument.
					var key = string.Format("MessageBox.AllWorkersBusy{0}",
						newstate.NoResources ? string.Format(".{0}", BelriNex.Model.Types.Resources.Name(newstate.Cost.Resource)) : string.Empty);
					var msg = !newstate.NoResources
						? global::Unity.Localization.Lang.Instance.FormatP(key, "Message")
						: global::Unity.Localization.Lang.Instance.FormatP(key, "Message", resourceLack.ToStringWithSpaces());
					var wb = newstate.Builder as WorkerBuilding;
					var building = wb != null ? wb.Building : null;
					// Only a worker busy on a building gets the remaining build time placed above
					// the message.
					if (building != null)
					{
						msg = string.Format("{0}\n\n{1}",
							Lang("MessageBox.AllWorkersBysy.Timer", building.BuildTimeLeft().ToUiString(null, false, true)), msg);
					}
					UpdateBody(Lang("MessageBox.AllWorkersBusy.Header"), msg);
				}
				else
				{
					newstate.PleaseBuildBuilder = true;
				}
			}
			// Default value-type equality compares every field, including delegates and
			// references; an unchanged situation from a previous frame leaves the dialog
			// untouched.
			if (newstate.Equals(_prevState))
			{
				return;
			}
			_prevState = newstate;
			if (newstate.PleaseBuildBuilder)
			{
				UpdateBody("No workers", "Please, build worker's house first");
				UpdateActionText();
			}
			else if (newstate.NoBuilders && !noGems)
			{
				// One gem price covers both parts: finishing the busy worker now plus buying any
				// missing resource. For example, a 30-gem completion plus 12 gems for the
				// shortfall shows 42.
				var shopCost = !newstate.NoResources ? 0 : Share.ConfigCity.Shop.ResourcePrice(resourceLack, newstate.Cost.Resource);
				var msgcost = newstate.CompleteCost + shopCost;
				if (newstate.Description != null)
				{
					SetUpgradingBuilding(newstate.Description, msgcost);
				}
				// This runs from OnAction after the dialog has already been closed.
				UpdateActionCost(ResourceId.Gems, msgcost, () =>
				{
					if (newstate.NoResources)
					{
						// When storage cannot hold the full cost, a trial purchase is made first.
						// If it fails, a low-capacity warning is shown and nothing is spent or
						// built.
						if (newstate.LowStorageCapacity)
						{
							var r = Share.CityService.BuyResource(resourceLack, newstate.Cost.Resource, false, false);
							if (r != ChangeCityReply.Success)
							{
								Warning(Lang("Warning.LowCapacity"));
								return;
							}
						}
						Share.CityService.BuyResource(resourceLack, newstate.Cost.Resource);
					}
					if (newstate.Description != null)
					{
						newstate.Description.CantBuild(msgcost, true);
						SetUpgradingBuilding();
					}
					// Finishes the chosen busy worker's job, which frees it, then runs the
					// original build, upgrade or removal action.
					Share.CityService.ImmediateBuild(Share.City.Workers.IndexOf(newstate.Builder));
					newstate.Action();
				});
			}
			else if (newstate.NoResources)
			{
				var msgcost = Share.ConfigCity.Shop.ResourcePrice(resourceLack, newstate.Cost.Resource);
				if (newstate.Description != null)
				{
					SetUpgradingBuilding(newstate.Description, msgcost);
				}
				InitNotEnough(newstate.Cost, newstate.Action);
			}
			else if (newstate.WrongPosition)
			{
				// Polling stops here, since a position conflict will not resolve while the dialog
				// is open.
				_updateAction = null;
				UpdateBodyLang("MessageBox.Overlap.Header", "MessageBox.Overlap.Message");
				// Only a pending placement can be moved, so upgrades and obstacles get a plain Ok
				// button.
				if (newstate.Building == null)
				{
					UpdateActionText();
				}
				else
				{
					UpdateActionTextLang("MessageBox.Overlap.Action", () =>
					{
						if (newstate.Building != null)
						{
							newstate.Building.MoveToFreePlace();
						}
						Close();
					});
				}
			}
			else
			{
				// Any unrecognized failure flags also end here: they are logged, but the action
				// still runs and the dialog closes.
				if (newstate.Result != ChangeCityReply.Success)
				{
					Debug.LogWarning("Undefined building error=" + newstate.Result);
				}
				if (newstate.Action != null)
				{
					newstate.Action();
				}
				Close();
			}
		}

		/// <summary>
		/// Snapshot of one city check, used by BuildUpdate to choose and deduplicate dialogs. Flag
		/// properties test bits of Result, so several conditions can hold at once.
		/// </summary>
		private struct BuildUpdateState
		{
			public bool PleaseBuildBuilder;
			public string TargetName;
			public IWorker Builder;
			public string TextID;
			public int CompleteCost;
			public Cost Cost;
			public Description Description;
			public ChangeCityReply Result;
			public SelectedBuilding Building;
			public Action Action;
			/// <summary>
			/// True when the total cost exceeds what storage for that resource can hold.
			/// </summary>
			public bool LowStorageCapacity
			{
				get
				{
					return Share.City.Buildings.ResourceCapacity(Cost.Resource) < Cost.Value;
				}
			}

			public bool NoBuilders
			{
				get { return (Result & ChangeCityReply.Busy) == ChangeCityReply.Busy; }
			}

			public bool NoResources
			{
				get { return (Result & ChangeCityReply.NoResources) == ChangeCityReply.NoResources; }
			}

			public bool WrongPosition
			{
				get { return (Result & (ChangeCityReply.OutOfMap | ChangeCityReply.Overlap)) != 0; }
			}

			public override string ToString()
			{
				return "PleaseBuildBuilder = " + PleaseBuildBuilder + 
					" TargetName = " + TargetName + 
					" Builder = " + Builder + 
					" TextID = " + TextID +
					" CompleteCost = " + CompleteCost +
					" Cost = " + Cost +
					" Description = " + Description +
					" Result = " + Result +
					" Building = " + Building +
					" Action = " + Action;
			}
		}

		/// <summary>
		/// Gem shortages redirect to the gem shop dialog, since gems cannot be bought with gems.
		/// For other resources, for example cost 5000 gold with 3200 owned, the 1800 shortfall is
		/// priced in gems and added to baseCost.
		/// </summary>
		private void InitNotEnough(Cost cost, Action onBuy, int baseCost = 0, string text = null)
		{
			if (cost.Resource == ResourceId.Gems)
			{
				InitMoreResourse(ResourceId.Gems);
				return;
			}
			var lowCapacity = Share.City.Buildings.ResourceCapacity(cost.Resource) < cost.Value;
			var resources = Share.City.Resources.Value;
			var resourceLack = cost.Value - resources[cost.Resource];
			baseCost += Share.ConfigCity.Shop.ResourcePrice(resourceLack, cost.Resource);
			var resourceString = BelriNex.Model.Types.Resources.Name(cost.Resource);
			var txt = text ?? Lang("MessageBox.NotEnough" + resourceString + ".Message", resourceLack.ToStringWithSpaces());
			UpdateBody(Lang("MessageBox.NotEnough" + resourceString + ".Header"), txt);
			// Capacity is sampled when the dialog opens, not when the button is pressed.
			UpdateActionCost(ResourceId.Gems, baseCost, () =>
			{
				if (lowCapacity)
				{
					var buyReply = Share.CityService.BuyResource(resourceLack, cost.Resource, false, false);
					if (buyReply != ChangeCityReply.Success)
					{
						Warning(Lang("Warning.LowCapacity"));
						return;
					}
				}
				Share.CityService.BuyResource(resourceLack, cost.Resource);
				if (onBuy != null)
				{
					onBuy();
				}
			});
		}

		/// <summary>
		/// Only NoUnits, NoResources and Shutdown produce a warning; other results are just logged.
		/// </summary>
		private void InitCantAttack(AttackResult reply)
		{
			string key = null;
			switch (reply)
			{
				case AttackResult.NoUnits:
					key = "MessageBox.FindEnemy.NoUnits";
					break;
				case AttackResult.NoResources:
					key = "MessageBox.FindEnemy.NoResources";
					break;
				case AttackResult.Shutdown:
					key = "MessageBox.FindEnemy.Shutdown";
					break;
				default:
					Debug.Log("InitCantAttack. Wrong AttackResult=" + reply);
					break;
			}
			if (!string.IsNullOrEmpty(key))
			{
				Warning(Lang(key));
			}
		}

		/// <summary>
		/// Keys are resolved at the end, and only a successful request is shown as white.
		/// </summary>
		private void RequestHelpReply(ClanReply reply)
		{
			var showAsWarning = true;
			string txt;
			switch (reply)
			{
				case ClanReply.Success:
					txt = "MessageBox.ClanHelp.Success";
					showAsWarning = false;
					break;
				case ClanReply.NoSpace:
					txt = "MessageBox.ClanHelp.NoSpace";
					break;
				default:
					txt = "MessageBox.ClanHelp.Fail";
					break;
			}
			Warning(Lang(txt), showAsWarning);
		}

		private void InitConfirmImmediate(string header, string text, Func<int> cost, Action action)
		{
			UpdateBody(header, text);
			UpdateActionCost(ResourceId.Gems, cost, action);
		}

		/// <summary>
		/// Each case pairs a message with a shop page button; Spice and unknown ids show and
		/// activate nothing.
		/// </summary>
		private void InitMoreResourse(ResourceId resource)
		{
			switch (resource)
			{
				case ResourceId.Gems:
					UpdateBodyLang("MessageBox.MoreGems.Header", "MessageBox.MoreGems.Message");
					UpdateActionTextLang("MessageBox.MoreGems.Action", Share.PrimaryScenes.ShopScene.ShowTreasureCategory);
					break;
				case ResourceId.Gold:
					UpdateBodyLang("MessageBox.NotEnoughGold.Header", "MessageBox.MoreGold.Message");
					UpdateActionTextLang("MessageBox.MoreGems.Action", Share.PrimaryScenes.ShopScene.ShowTreasureGold);
					break;
				case ResourceId.Steam:
					UpdateBodyLang("MessageBox.NotEnoughSteam.Header", "MessageBox.MoreSteam.Message");
					UpdateActionTextLang("MessageBox.MoreGems.Action", Share.PrimaryScenes.ShopScene.ShowTreasureSteam);
					break;
				case ResourceId.Spice:
					break;
				default:
					Debug.Log("Unknown resourse Id");
					break;
			}
		}

		private void InitRenameReply(ChangeCityReply renameReply)
		{
			string txt;
			var showAsWarning = true;
			switch (renameReply)
			{
				case ChangeCityReply.Success:
					txt = Lang("MessageBox.RenameUserLayer.Success");
					showAsWarning = false;
					break;
				case ChangeCityReply.AlreadyNamed:
					txt = Lang("MessageBox.RenameUserLayer.AlreadyNamed");
					break;
				case ChangeCityReply.InvalidCount:
					// The numbers are passed as format arguments to the localized text.
					txt = Lang("MessageBox.RenameUserLayer.InvalidCount", 3, 12);
					break;
				default:
					txt = Lang("MessageBox.RenameUserLayer.Failed");
					Debug.Log("RenameUserFailed. ChangeCityReply=" + renameReply);
					break;
			}
			Warning(txt, showAsWarning);
		}

		private void InitInviteReply(ClanReply inviteReply)
		{
			string key;
			var showAsWarning = true;
			switch (inviteReply)
			{
				case ClanReply.Success:
					key = "MessageBox.InviteUser.Success";
					showAsWarning = false;
					break;
				case ClanReply.InOtherClan:
					key = "MessageBox.InviteUser.InOtherClan";
					break;
				case ClanReply.AlreadyMember:
					key = "MessageBox.InviteUser.AlreadyMember";
					break;
				case ClanReply.Denied:
					key = "MessageBox.InviteUser.Denied";
					break;
				case ClanReply.AlreadyInvited:
					key = "MessageBox.InviteUser.AlreadyInvited";
					break;
				case ClanReply.NoSpace:
					key = "MessageBox.JoinClan.NoSpace";
					break;
				case ClanReply.EmptyClan:
					key = "MessageBox.JoinClan.EmptyClan";
					break;
				default:
					key = "MessageBox.InviteUser.Failed";
					Debug.Log("CantInviteUser. ClanReply=" + inviteReply);
					break;
			}
			Warning(Lang(key), showAsWarning);
		}

		private void InitCreateClanReply(ClanReply createClanReply)
		{
			string txt;
			var showAsWarning = true;
			switch (createClanReply)
			{
				case ClanReply.Success:
					txt = Lang("MessageBox.CreateClan.Success");
					showAsWarning = false;
					break;
				case ClanReply.BadName:
					txt = Lang("MessageBox.CreateClan.BadName", 3, 15);
					break;
				case ClanReply.BadDescription:
					txt = Lang("MessageBox.CreateClan.BadDescription", 100);
					break;
				case ClanReply.BadIcon:
					Debug.LogError("Bad icon reply");
					txt = Lang("MessageBox.CreateClan.Failed");
					break;
				case ClanReply.AlreadyMember:
					txt = Lang("MessageBox.CreateClan.AlreadyMember");
					break;
				default:
					txt = Lang("MessageBox.CreateClan.Failed");
					Debug.Log("CantCreateClan. ClanReply=" + createClanReply);
					break;
			}
			Warning(txt, showAsWarning);
		}
		#endregion

		#region Contoller
		/// <summary>
		/// Empty or null keys give empty strings, so a header or body can be left blank.
		/// </summary>
		private MessageBoxLayer UpdateBodyLang(string headerTextId, string textId, bool asInputText = false)
		{
			return UpdateBody(!string.IsNullOrEmpty(headerTextId) ? Lang(headerTextId) : string.Empty, !string.IsNullOrEmpty(textId) ? Lang(textId) : string.Empty, asInputText);
		}

		/// <summary>
		/// Returns this so callers can chain the action setup, which is what activates the layer. A
		/// null dontshowToggle hides the checkbox; any value shows it with that state.
		/// </summary>
		private MessageBoxLayer UpdateBody(string headerText, string text, bool asInputText = false, int limit = 0, bool? dontshowToggle = null)
		{
			if (_instance == null)
			{
				throw new Exception("MessageBoxLayer was not created");
			}
			Header.SetText(headerText);
			InputFieldPanel.SetActive(asInputText);
			MessagePanel.SetActive(!asInputText);
		    DontShowPanel.SetActive(dontshowToggle.HasValue);
		    if (dontshowToggle.HasValue)
		    {
		        DontShowToggle.isOn = dontshowToggle.Value;
		    }
			if (asInputText)
			{
				InputTextTitle.text = text;
				InputField.text = string.Empty;
				// A limit of 0 means the chat message length limit applies.
				InputField.characterLimit = limit != 0 ? limit : Share.Client.Chat.MaxMessageLen;
				InputField.onValidateInput = ValidateInput;
				// Input dialogs cannot be dismissed by tapping the background; Reset turns that
				// back on when the dialog closes.
				BackgroundButton.interactable = false;
			}
			else
			{
				MessageText.text = text;
			}
			return this;
		}

		/// <summary>
		/// Returning '\0' rejects the typed character. Line breaks are accepted only while the text
		/// holds fewer than 10 '\n', so at most 11 lines can be entered; tabs always pass, and
		/// other characters must pass CheckChar.
		/// </summary>
		private char ValidateInput(string text, int charindex, char addedchar)
		{
			if (addedchar == '\n' || addedchar == '\r')
			{
				if (CountLines(text) >= 10)
				{
					return '\0';
				}
				return addedchar;
			}
			if (addedchar == '\t')
			{
				return addedchar;
			}
			if (addedchar.CheckChar())
			{
				return addedchar;
			}
			return '\0';
		} 

		/// <summary>
		/// Counts only '\n', so a lone '\r' does not add to the line limit.
		/// </summary>
		private int CountLines(string txt)
		{
			var count = 0;
			for (var i = 0; i < txt.Length; ++i)
			{
				if (txt[i] == '\n')
				{
					count++;
				}
			}
			return count;
		}

		private void UpdateActionTextLang(string actionText = null, Action actionClick = null, bool showCancel = false, string cancelText = null)
		{
			// GetOrDefault falls back to the passed text, so callers may pass either a key or
			// ready-made text.
			UpdateActionText(global::Unity.Localization.Lang.Instance.GetOrDefault(actionText, actionText), actionClick, showCancel, cancelText);
		}

		private void UpdateActionText(string actionText = null, Action actionClick = null, bool showCancel = false, string cancelText = null, Action cancelAction = null)
		{
			ActionText.text = !string.IsNullOrEmpty(actionText) ? actionText : Lang("Ok");
			// Without a callback the button simply closes the dialog.
			_actionClick = actionClick ?? Close;
			ActionButtons.SetActive(true);
			ShowCancelButton(showCancel, cancelText, cancelAction);
			CostButton.gameObject.SetActive(false);
			Active = true;
		}

		private void ShowCancelButton(bool showCancel, string cancelText, Action cancelAction = null)
		{
			CancelButton.SetActive(showCancel);
			// Assigned even when the button is hidden, so a stale cancel callback cannot survive
			// into the next dialog.
			_cancelClick = cancelAction;
			if (!showCancel)
			{
				return;
			}
			CancelButton.FindComponentRecursive<TextMeshProUGUI>().text = !string.IsNullOrEmpty(cancelText) ? cancelText : Lang("No");
		}

		private void UpdateActionInputText(Action<string> actionClick, string actionText = null, bool showCancel = false, string cancelText = null)
		{
			ActionText.text = !string.IsNullOrEmpty(actionText) ? actionText : Lang("Ok");
			_inputTextAction = actionClick;
			ActionButtons.SetActive(true);
			ShowCancelButton(showCancel, cancelText);
			CostButton.gameObject.SetActive(false);
			Active = true;
			// Focus is given automatically only on desktop devices.
			if (SystemInfo.deviceType == DeviceType.Desktop)
			{
				InputField.ActivateInputField();
			}
		}

		/// <summary>
		/// Shows the gem-price button instead of the normal buttons, with a fixed price. Unlike the
		/// Func overload, it leaves _updateAction alone, so BuildUpdate polling keeps running.
		/// </summary>
		private void UpdateActionCost(ResourceId resource, int cost, Action actionClick)
		{
			_actionClick = actionClick;
			CostButton.Set(resource, cost, OnAction);
			ActionButtons.SetActive(false);
			CostButton.gameObject.SetActive(true);
			Active = true;
		}

		private void UpdateActionCost(ResourceId resource, Func<int> cost, Action actionClick)
		{
			_actionClick = actionClick;
			_cost = cost;
			CostButton.Set(resource, cost, OnAction);
			ActionButtons.SetActive(false);
			CostButton.gameObject.SetActive(true);
			// Closes the dialog when the live price drops to zero or below, for example when the
			// job it would speed up finishes on its own.
			_updateAction = () =>
			{
				if (_cost() <= 0)
				{
					Close();
				}
			};
			Active = true;
		}
		#endregion

		private void SetUpgradingBuilding(Description bld = null, int cost = 0)
		{
			_bldDescription = bld;
			_bldCost = cost;
		}

		/// <summary>
		/// Skipped while the layer is disabling, so a closing dialog does not re-evaluate and
		/// reopen itself.
		/// </summary>
		public void Update()
		{
			if (_updateAction != null && !Disabling)
			{
				_updateAction();
			}
		}

		/// <summary>
		/// The callback is copied before Close, because Reset nulls it.
		/// </summary>
		public void OnCancel()
		{
			var action = _cancelClick;
			Close();
			if (action != null)
			{
				action();
			}
		}

		/// <summary>
		/// Both callbacks are copied before Close clears them. A normal action takes priority over
		/// the text-input action, and the cost button's values are fixed before the action runs.
		/// </summary>
		public void OnAction()
		{
			var action = _actionClick;
			var inputAction = _inputTextAction;
			Close();
			if (action != null)
			{
				CostButton.FixValues();
				action();
			}
			else if (inputAction != null)
			{
				// The entered text is trimmed at both ends before it is passed on.
				inputAction(InputField.text.Trim());
			}
		}

		public void OnClose()
		{
			Close();
		}

		/// <summary>
		/// Any typing counts as user activity for the UI engine, and the header's close button uses
		/// the same Close path as other dismissals.
		/// </summary>
		private void Init()
		{
			_warnings = new WarningMessages(Share.UiEngine);
			InputField.onValueChanged.AddListener(s =>
			{
				Share.UiEngine.UpdateLastAction();
			});
			Header.SetClose(Close);
		}

		private void Reset()
		{
			_actionClick = null;
			_cancelClick = null;
			_updateAction = null;
			_cost = null;
			_inputTextAction = null;
			BackgroundButton.interactable = true;
		}

		/// <summary>
		/// Undoes the raise from ShowInputTextDialog only while the offset is negative, so repeated
		/// deactivation does not move the window twice.
		/// </summary>
		private static void ResetLocalPositionOffset()
		{
			if (_offset.y < 0)
			{
				var rt = _instance.Window.RectTransform();
				rt.localPosition += _offset;
				_offset.y *= -1;
			}
		}

		/// <summary>
		/// Clears all callbacks and polling first. A registered description is then told the build
		/// did not go ahead before the layer hides.
		/// </summary>
		private void Close()
		{
			Reset();
			if (_bldDescription != null)
			{
				_bldDescription.CantBuild(_bldCost, false);
				SetUpgradingBuilding();
			}
			Active = false;
		}

		protected override void ActiveChanged(bool value)
		{
			base.ActiveChanged(value);
			if (value)
			{
				// Escape and Return are bound at priority 100 to this layer's object, so all of
				// them can be removed together on deactivation.
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Escape, OnKeyDown, gameObject, 100);
				Share.Hotkeys.AddListenerKeyDown(KeyCode.Return, OnKeyDown, gameObject, 100);
			}
			else
			{
				ResetLocalPositionOffset();
				Share.Hotkeys.RemoveAllForLayer(gameObject);
			}
		}

		/// <summary>
		/// Escape closes through Close and does not run the cancel callback.
		/// </summary>
		private bool OnKeyDown(KeyCode key)
		{
			var processed = false;
			if (Active)
			{
				if (key == KeyCode.Escape)
				{
					Close();
					processed = true;
				}
				else if (key == KeyCode.Return)
				{
					processed = true;
					// Return confirms only when the normal buttons are visible, so Enter never
					// presses a gem-price button; the key is still marked as handled.
					if (ActionButtons.activeInHierarchy)
					{
						OnAction();
					}
				}
				else
				{
					Debug.LogWarning("Unknown OnKeyDown " + key);
				}
			}
			return processed;
		}

		public void OnValueChanged()
		{
			// Strips TextMeshPro tags from typed text so users cannot enter rich-text markup.
			InputField.text = InputField.text.RemoveTextMeshProTags(false);
		}

		/// <summary>
		/// Does nothing when the layer was never created or is already closed.
		/// </summary>
		public static void CloseIfActive()
		{
			if(Created && _instance.Active)
			{
				_instance.Close();
			}
		}
	}
}
