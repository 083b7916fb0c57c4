/*
 * Runs the loading and reconnect flow. It waits for the social network and client storage, then
 * starts entering the game. Each frame it checks whether the city, the main bundles, the
 * home-scene prerender and the session are all ready, and starts the game once they are. Client
 * events (auth results, enter success or failure, connection close, shutdown) switch the display
 * between the loading layer and the reconnect layer, which shows a localized message and a button.
 * The fields _entering, _trying and _started track progress through this sequence, and timeouts in
 * Update log or report slow loading and offer to reload bundles.
 */
using System;
using System.Collections.Generic;
using Common.Net;
using Common.Nexus;
using BelriNex.Client.Net;
using BelriNex.Common.Net;
using BelriNex.Model.Types;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.ClanWar;
using BelriNex.Unity.Game.Ui.Home;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Utils;
using UnityEngine;
using Component = UnityEngine.Component;
using Debug = UnityEngine.Debug;

namespace BelriNex.Unity.Game.Ui
{
	public class ConnectScene : SceneBase
	{
		/// <summary>
		/// Idle limit of 300 seconds since the last UI action; past it, ShouldAutoDisconnect
		/// returns true.
		/// </summary>
		const int AutoDisconnectSeconds = 5*60;

		readonly ReconnectLayer _reconnectLayer;
		readonly LoadingLayer _loadingLayer;

		/// <summary>
		/// Both are stamped in Enter, _firstConnect only on the first entry; the pair is reported
		/// to statistics when the connection closes.
		/// </summary>
		DateTime _firstConnect = DateTime.MinValue, _lastConnect = DateTime.MinValue;
		bool _cityReady;
		bool _entering;
		
		/// <summary>
		/// Realtime start point for the 60-second long-loading report in Update; it is set on
		/// construction and again on every focus change.
		/// </summary>
		float _initTime;

		/// <summary>
		/// One-shot flag: once set, Update stops sending the long-loading and long-connection
		/// reports.
		/// </summary>
		bool _tracePreloading;
		bool _started;
		/// <summary>
		/// Set when entering fails because the user is defending or for no reason; it turns off the
		/// slow-loading checks in Update, since that wait is expected.
		/// </summary>
		bool _longEnterOk;

		public ConnectScene()
			: base("Connect", BackingSceneMode.Transparent)
		{
			_reconnectLayer = InstantiateLayer<ReconnectLayer>(Share.UiLayerManager, LayerUiMode.Topmost);
			_loadingLayer = InstantiateLayer<LoadingLayer>(Share.UiLayerManager, LayerUiMode.Base);
			_initTime = UnityEngine.Time.realtimeSinceStartup;
			
			Share.Client.Disconnected += Disconnected;
			Share.Client.Auth.Authed += OnConnectionAuthed;
			Share.Client.Auth.Closed += OnConnectionClosed;

			Share.Client.EnterFailed += EnterFailed;
			Share.Client.Entered += Entered;
			Share.Client.Shutdown += Shutdown;
			Share.Client.EnterStarted += EnterStarted;
		}

		/// <summary>
		/// True while an enter attempt is awaited. ShowText clears it, so a connection close while
		/// a prompt is shown is ignored, and the timeouts in Update only report while it is set.
		/// </summary>
		bool _trying;
		DateTime _startTrying;

		public DateTime ShutdownTime { get; private set; }

		System.Action _restartLoadBundles;

		/// <summary>
		/// Entry point before the game starts. The callback is kept so the bundle-error prompt can
		/// restart bundle loading, and CheckReady runs once here so the loading layer shows the
		/// initial status.
		/// </summary>
		public void FirstStart(System.Action restartLoadBundles, DateTime startTime)
		{
			_restartLoadBundles = restartLoadBundles;
			
			_loadingLayer.Active = true;
			_loadingLayer.Init(startTime);

			CheckReady();

			_reconnectLayer.Active = false;
			ShareUtils.Push(this);
			Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
			Handheld.StartActivityIndicator();
		}

		void TryEnter()
		{
			_trying = true;
			_startTrying = DateTime.UtcNow;
			Share.Client.Enter();
		}

		/// <summary>
		/// Drops the current session as planned and re-enters behind the loading layer instead of
		/// the reconnect prompt; the reconnect layer is hidden at once.
		/// </summary>
		public void ReconnectWithLoading()
		{
			Share.PlannedDisconnect();

			_reconnectLayer.DeactivateNow();
			_loadingLayer.RestartProgress();
			_loadingLayer.Active = true;
			TryEnter();
		}

		public void CheckAutoDisconnect()
		{
			if(Share.Client.SessionActive)
			{
				if(ShouldAutoDisconnect())
				{
					Debug.Log("auto disconnect");
					Share.PlannedDisconnect();
				}
			}
		}

		/// <summary>
		/// Resetting _initTime on focus changes keeps time spent in the background from counting
		/// toward the 60-second long-loading report.
		/// </summary>
		public void  ApplicationFocused(bool focused)
		{
			_initTime = UnityEngine.Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Shows the reconnect prompt on top of the scene stack; with no handler given, the button
		/// retries through ReconnectPressed. Because this clears _trying, a caller that keeps
		/// waiting must set it again after the call, as EnterFailed and ReconnectPressed do.
		/// </summary>
		void ShowText(string txt, string buttonText = null, System.Action onButtonClick = null)
		{
			if(onButtonClick == null)
				onButtonClick = ReconnectPressed;
			
			_trying = false;
			_reconnectLayer.ShowText(txt, buttonText, onButtonClick);
			ShareUtils.Push(this);
			_reconnectLayer.Active = true;
			_loadingLayer.Active = false;
		}

		/// <summary>
		/// Order matters: ShowText clears _trying, then TryEnter sets it again, so the next close
		/// or failure is still handled.
		/// </summary>
		void ReconnectPressed()
		{
			ShowText(LangUtils.Lang("ReconnectLayer.Reconnection"));
			TryEnter();
		}
		
		void ClosePressed()
		{
			UnityEngine.Application.Quit();
		}

		void Shutdown(DateTime time)
		{
			ShutdownTime = time;
			// DateTime.MinValue means no shutdown is scheduled; otherwise the dialog shows the
			// time in local HH:mm.
			if(time != DateTime.MinValue)
			{
				MessageBoxLayer.ShowOkDialog(LangUtils.Lang("ReconnectLayer.ShutdownHeader"), LangUtils.Lang("ReconnectLayer.ShutdownText", time.ToLocalTime().ToString("HH:mm")));
			}
		}

		static void Disconnected()
		{
			if(Share.SoundManager != null)
				Share.SoundManager.StopAllSounds();
			Debug.Log("Client disconnected");
		}

		void EnterStarted()
		{
			ResetOldAuthStuff();
		}

		/// <summary>
		/// Tears down dialogs, menus and leftover home, chat, PvE and battle state so nothing from
		/// the old session stays open. Each part is touched only if it was created or is on the
		/// stack.
		/// </summary>
		void CloseEverything()
		{
			if(Share.PrimaryScenes.QuestDialogMade())
				Share.PrimaryScenes.QuestDialog.Reset();
			if(MessageBoxLayer.Created)
			{
				if(MessageBoxLayer.Instantiate().Active)
					MessageBoxLayer.Instantiate().Active = false;
			}

			AttackedGreetingsLayer.ForceClose();
			InviteToMobileLayer.ForceClose();
			PleaseLinkLayer.ForceClose();

			if(IsHomeSceneMade())
			{
				Share.PrimaryScenes.HomeScene.HideSpecialOffer();
				Share.PrimaryScenes.HomeScene.Layer.ClearTipHandCounter();

				if(Share.PrimaryScenes.ChatMade())
				{
					Share.PrimaryScenes.Chat.ResetTroopsHelp();
				}
			}

			if(Share.PrimaryScenes.PveSceneMade())
				Share.PrimaryScenes.PveScene.ForceDisableSelectLayer();

			if(Share.PrimaryScenes.BattleSceneDirect != null && Share.PrimaryScenes.BattleSceneDirect.OnStack)
			{
				Share.PrimaryScenes.BattleSceneDirect.Close();
			}

			UserLabelMenuLayer.Close();
			ClanMemberMenuLayer.Close();
			TextEditMenuLayer.Close();
			ClanBattlesMenuLayer.Close();
		}

		static bool _preinitedHomeScene;
		bool _waitPrerenderHomeScene;

		/// <summary>
		/// Runs when the server accepts the enter; -1 keeps the screen from sleeping.
		/// </summary>
		void Entered()
		{
			UnityEngine.Screen.sleepTimeout = -1;

			// The home base prerender and the Google Play re-login run once per process, because
			// _preinitedHomeScene is static. The re-login happens only when the last successful
			// login is at least 12 hours old.
			if(!_preinitedHomeScene && Share.User.City != null)
			{
				_preinitedHomeScene = true;
				_waitPrerenderHomeScene = true;
				Prerender.PrerenderHomeBase.DoPreRender(Share.User.City, OnPrerenderDone);

				if(global::Unity.Social.GooglePlayAdapter.Enabled && global::Unity.Social.GooglePlayAdapter.LastAuthenticate)
				{
					if((DateTime.UtcNow - global::Unity.Social.GooglePlayAdapter.LastSuccessLoginDate).TotalHours >= 12)
					{
						if(Share.IsDebug || Share.IsPre)
							global::Unity.Social.GooglePlayAdapter.EnableDebugLogs();
						global::Unity.Social.GooglePlayAdapter.Login(null, false);
					}
				}
			}

			// Only an entry made during a loading run marks the city ready and sets up the clan
			// fetch, statistics and crash reporting; re-entries after the game has started skip
			// this because CheckReady has cleared _entering.
			if(_entering)
			{
				_cityReady = true;

				if(Share.User.Clan != ObjectId.None)
					Share.Client.Info.Clan.Fetch(Share.User.Clan);

				Share.Statistic.SetUserId(StatisticUtils.UserId());
				CrashUtils.Init();
			}

			if(_userId.Valid && _userId != Share.User.Id) //перезаходим с другого аккаунта
			{
				_userId = Share.User.Id;
				StatisticUtils.Switched();
			}
			
			NotificationUtils.SetupNotifications();
			PrecalculationsWithConfig();
			
			if(IsHomeSceneMade() && Share.PrimaryScenes.HomeScene.OnStack) // Уже заходили
			{
				Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
			}
			else
				Debug.LogWarning("entered but no home scene");
		}

		bool IsHomeSceneMade()
		{
			return Share.PrimaryScenes != null && Share.PrimaryScenes.HomeSceneMade();
		}

		/// <summary>
		/// True only while this scene is on top and the game has not started, that is, on the
		/// initial loading screen.
		/// </summary>
		bool IsInLoadingScene()
		{
			return Share.Scenes.TopScene == this && !_started;
		}

		void OnPrerenderDone()
		{
			_waitPrerenderHomeScene = false;
		}

		/// <summary>
		/// During initial loading the loading layer shows the failure. Otherwise the reconnect
		/// prompt shows the battle text, and _trying is set after ShowText so a later close is
		/// still handled.
		/// </summary>
		void EnterFailed(FailureReason reason, TimeSpan battleStart)
		{
			if(reason == FailureReason.Defending || reason == FailureReason.None)
				_longEnterOk = true;

			if(IsInLoadingScene())
				_loadingLayer.EnterFailed(reason, battleStart);
			else
			{
				ShowText(LangUtils.Lang("ReconnectLayer.Battle"));
				_trying = true;
			}
		}
		
		/// <summary>
		/// Ignored while quitting. Each failure shows a prompt whose button retries by default, and
		/// a successful auth closes leftovers from the previous session; other results do nothing
		/// here.
		/// </summary>
		void OnConnectionAuthed(AuthResult result)
		{
			if(Share.ApplicationIsQuiting)
				return;

			switch(result)
			{
				case AuthResult.Maintenance:
				case AuthResult.Redirect:
					ShowText(LangUtils.Lang("ReconnectLayer.Maintenance"), LangUtils.Lang("Ok"));
					break;
				case AuthResult.OldClient:
					AuthFailedOldClient();
					break;
				case AuthResult.ConnectionFailure:
					// The text depends on whether the device reports no network at all.
					ShowText(LangUtils.Lang(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ? "ReconnectLayer.AskNoNet" : "ReconnectLayer.Failed"), LangUtils.Lang("Yes"));
					break;
				case AuthResult.UnknownCredentials:
					if(Platform.Web)
						ShowText(LangUtils.Lang("ReconnectLayer.InvalidToken"));
					else
						ShowText(LangUtils.Lang("ReconnectLayer.Failed"), LangUtils.Lang("Yes"));
					break;
				case AuthResult.Success:
					CloseEverything();
					break;
			}
		}

		/// <summary>
		/// Picks the update action for the platform: the rating page on mobile, the game page on
		/// Gameroom or Steam, a quit button on any other non-web platform. Web shows only the text,
		/// with the default retry button.
		/// </summary>
		void AuthFailedOldClient()
		{
			if(Platform.Web)
				ShowText(LangUtils.Lang("ReconnectLayer.WebOldClient"));
			else if(Platform.Mobile)
				ShowText(LangUtils.Lang("ReconnectLayer.AndroidOldClient"), LangUtils.Lang("ReconnectLayer.Update"), () => { RateBelriNex.DoRate(false); });
			else if(GamePlatform.Gameroom)
				ShowText(LangUtils.Lang("ReconnectLayer.AndroidOldClient"), LangUtils.Lang("ReconnectLayer.Update"), FacebookGameroomManager.OpenGamePage);
			else if(GamePlatform.Steam)
				ShowText(LangUtils.Lang("ReconnectLayer.AndroidOldClient"), LangUtils.Lang("ReconnectLayer.Update"), SocnetUtils.OpenSteamGame);
			else
				ShowText(LangUtils.Lang("ReconnectLayer.OldClient"), LangUtils.Lang("Close"), ClosePressed);
		}

		/// <summary>
		/// Clears per-session state before a new enter or after a close: user labels, the UI
		/// freezer, the chat subscription and extra credentials.
		/// </summary>
		void ResetOldAuthStuff()
		{
			if(Share.Client != null)
				UserLabelUpdater.Instance.Clear();

			if(Share.UiEngine != null)
				Share.UiEngine.Freezer.Reset();

			if(IsHomeSceneMade())
				Share.PrimaryScenes.Chat.Unsubscribe();
			ExtraCredentials.Reset();
		}

		void OnConnectionClosed()
		{
			// && binds before ||, so this returns while quitting, or when this scene is already on
			// the stack and no enter is pending, so a prompt that is already shown is not rebuilt.
			if(Share.ApplicationIsQuiting || OnStack && !_trying)
				return;

			if(IsHomeSceneMade() && Share.PrimaryScenes.HomeScene.OnStack) // Уже заходили
				Share.Scenes.PopTill(Share.PrimaryScenes.HomeScene);
			
			ResetOldAuthStuff();
			CloseEverything();

			// -2 hands the sleep timeout back to the system setting.
			UnityEngine.Screen.sleepTimeout = -2;
			// An idle user gets the auto-disconnect text. Only other closes are reported to
			// statistics with the connect timestamps.
			if(ShouldAutoDisconnect())
				ShowText(LangUtils.Lang("ReconnectLayer.AutoDisconnect"), LangUtils.Lang("ReconnectLayer.AutoDisconnectYes"));
			else
			{
				ShowText(LangUtils.Lang(UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ? "ReconnectLayer.AskNoNet" : "ReconnectLayer.Ask"), LangUtils.Lang("Yes"));
				StatisticUtils.Disconnect(_lastConnect, _firstConnect);
			}
		}
		
		protected override void BackButtonPressed()
		{
			if(!Platform.Web)
				ClosePressed();
		}

		/// <summary>
		/// Never true in the editor. For example, a last action 301 seconds ago exceeds the
		/// 300-second limit and returns true; exactly 300 seconds returns false.
		/// </summary>
		bool ShouldAutoDisconnect()
		{
			if(UnityEngine.Application.isEditor)
				return false;

			return DateTime.UtcNow - Share.UiEngine.LastAction() > TimeSpan.FromSeconds(AutoDisconnectSeconds);
		}

		protected override void Init()
		{
		}

		protected override IInputState CreateInputState(IList<global::Unity.GameEngine.Touch> touches)
		{
			return null;
		}

		protected override void OnEnterSceneStack()
		{
			base.OnEnterSceneStack();
			// Clearing the flag on every push stops GameReady from waiting on a prerender that
			// started before this scene was pushed.
			_waitPrerenderHomeScene = false;
		}

		/// <summary>
		/// A missing social network counts as ready. While it is ready, each call sets the storage
		/// prefix to the social id.
		/// </summary>
		static bool SocnetReady()
		{
			if(Share.Socnet == null)
				return true;
			var ok = Share.Socnet.Ready;
			if(ok)
				Share.ClientContext.StoragePrefix = Share.Socnet.MySocialId;
			return ok;
		}

		/// <summary>
		/// Pings storage on every call while the context is not loaded, so Update pings it each
		/// frame until it loads.
		/// </summary>
		bool ClientContextReady()
		{
			if(Share.ClientContext.Loaded)
				return true;
			Share.Client.PingStorage();
			return false;
		}

		/// <summary>
		/// Auth data is built only when the client has none yet, and only with a social network;
		/// the platform picks the credential type, and other platforms only log an error.
		/// </summary>
		void MakeAuthData()
		{
			if(Share.Socnet != null)
			{
				Debug.Log("MakeAuthData. MySocialId=" + Share.Socnet.MySocialId + " at " + Share.Socnet.Type);
				if(Share.Client != null && !Share.Client.AuthData.HasValue)
				{
					switch(GamePlatform.Current)
					{
						case GamePlatformType.Gameroom:
							Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Facebook, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
							break;
						case GamePlatformType.Ok:
							Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Ok, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
							break;
						case GamePlatformType.Vk:
							Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Vk, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
							break;
						case GamePlatformType.Steam:
							Share.Client.AuthData = AuthData.CreateSocial(UserCredentialsType.Steam, Share.Socnet.MySocialId, Share.Socnet.AuthKey);
							break;
						default:
							Debug.LogError("MakeAuthData. Undefined AuthMode= " + Share.AuthMode);
							break;
					}
				}
				else 
					Debug.LogWarning("AuthData already created for socnet " + Share.Socnet.Type);
			}
		}

		/// <summary>
		/// All conditions must hold at once: city entered, main bundles loaded, home prerender
		/// started and finished, and an active session.
		/// </summary>
		bool GameReady()
		{
			return _cityReady && Share.MainBundlesReady && !_waitPrerenderHomeScene && _preinitedHomeScene && Share.Client != null && Share.Client.SessionActive;
		}

		/// <summary>
		/// When ready, it leaves the entering state, hides the battle wait indicator and starts the
		/// game; Update stops calling it once _started is set, so this happens once. Otherwise the
		/// loading layer gets three readiness flags, the third true while the prerender has not
		/// started, or is pending while bundles are still missing.
		/// </summary>
		bool CheckReady()
		{
			if(GameReady())
			{
				Debug.LogFormat("Ready: {0}", Share.Client.Info.User.Get(Share.Client.Auth.User));
				_entering = false;
				
				_loadingLayer.WaitForBattle.gameObject.SetActive(false);
				Handheld.StopActivityIndicator();

				_started = true;
				Share.StartGame(true);
				return true;
			}
			else
			{
				_loadingLayer.UpdateStatus(_cityReady, Share.MainBundlesReady, !_preinitedHomeScene || (_waitPrerenderHomeScene && !Share.MainBundlesReady));
				return false;
			}
		}

		/// <summary>
		/// Before entering, it waits for the social network and storage; after that, it polls
		/// readiness each frame and watches for slow loading.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if(_started)
				return;

			if(!_entering)
			{
				if(SocnetReady() && ClientContextReady())
					Enter();
				else
				{
					if(SocnetReady())
					{
						//Если не могли проинитить сторадж в течении 7 секунд с начала создания - сбросить на null чтобы не блокировало загрузку
						if((DateTime.UtcNow - Share.ClientContext.CreateStorageTime).TotalSeconds >= 7)
						{
							Debug.Log("Storage can't be inited. Reseting to null");
							Share.ClientContext.ResetNotLoadedStorage();
							Share.Statistic.SendRepeatingEvent("resetstorage");
							// Returning here skips the long-loading check for this frame; the next
							// frame checks again.
							return;
						}
					}

					// Sent once, after 60 seconds of realtime since _initTime, unless the player
					// has opened an external login service.
					if(!_tracePreloading && !PlatformLoginUtils.OpenedExternalService && UnityEngine.Time.realtimeSinceStartup - _initTime >= 60)
					{
						_tracePreloading = true;
						Debug.LogError("Long wait loading: Socnet="+Share.Socnet +" SocnetReady=" + SocnetReady() + " ClientContext=" +Share.ClientContext + " ClientContext.Loaded=" +Share.ClientContext.Loaded);
						Share.Statistic.SendRepeatingEvent("long_loading");
					}
				}
			}
			else
			{
				var ok = CheckReady();

				if(!ok && !_longEnterOk && !_tracePreloading)
				{
					// Bundle timeout: nothing is downloading, 12 seconds have passed since the
					// enter attempt and 10 since the last bundle arrived. Example: tried 13 s ago,
					// last bundle 11 s ago, nothing downloading, so the reload prompt appears;
					// ShowBundleLoadError clears _trying, so it fires once until a restart.
					if(Share.UseBundles && !Share.MainBundlesReady && !BundleUtils.HasDownloading && DateTime.UtcNow - _startTrying > TimeSpan.FromSeconds(12) && (DateTime.UtcNow - BundleUtils.LastDateBundleLoaded) > TimeSpan.FromSeconds(10))
					{
						if(_trying)
						{
							Share.Statistic.SendRepeatingEvent("long_bundles", null, true);
							ShowBundleLoadError();
						}
					}

					else if(Share.MainBundlesReady && !BundleUtils.HasDownloading && !_waitPrerenderHomeScene && DateTime.UtcNow - _startTrying >= TimeSpan.FromSeconds(30))
					{
						// Connection timeout: bundles and prerender are done but the game is not
						// ready after 30 seconds. The flag stops further checks even when nothing
						// is logged.
						_tracePreloading = true;
						if(_trying)
						{
							Debug.LogErrorFormat("Long wait for connection: cityReady={0}, MainBundlesReady={1}, SessionActive={2}, preinitedHomeScene={3}, waitPrerenderHomeScene={4}, LastDateBundleLoaded={5}", _cityReady, Share.MainBundlesReady, Share.Client.SessionActive, _preinitedHomeScene, _waitPrerenderHomeScene, BundleUtils.LastDateBundleLoaded != DateTime.MinValue ? BundleUtils.LastDateBundleLoaded.ToString("s") : "empty");
							Share.Statistic.SendRepeatingEvent("long_connection");
						}
					}
				}
			}
		}

		/// <summary>
		/// Switches Update to the entering branch; only the first call sets _firstConnect.
		/// </summary>
		void Enter()
		{
			_entering = true;

			MakeAuthData();
			_lastConnect = DateTime.UtcNow;
			if(_firstConnect == DateTime.MinValue)
				_firstConnect = _lastConnect;

			TryEnter();
			PrecalculationsWithoutConfig();
		}

		void PrecalculationsWithoutConfig()
		{
		}

		/// <summary>
		/// Runs after each successful enter, once config is available: iOS initializes billing
		/// first, and tutorial images for the current stage load while the tutorial lasts.
		/// </summary>
		void PrecalculationsWithConfig()
		{
			if(GamePlatform.Ios)
				Billing.Init();
			Billing.OnEntered();

			if(QuestsUtils.InTutorial())
				Share.ImageManager.LoadTutorialImages(QuestsUtils.TutorialStage());
		}

		#region Reconnect with bundles

		/// <summary>
		/// Unlike ShowText, this neither pushes the scene nor hides the loading layer; its button
		/// restarts bundle loading.
		/// </summary>
		void ShowBundleLoadError()
		{
			_trying = false;
			_reconnectLayer.ShowText(LangUtils.Lang("ReconnectLayer.AskNoNet"), LangUtils.Lang("Yes"), RestartLoadBundles);
			_reconnectLayer.Active = true;
		}

		/// <summary>
		/// Resetting _startTrying restarts the 12-second bundle timeout, and setting _trying again
		/// lets a new timeout show the prompt again.
		/// </summary>
		void RestartLoadBundles()
		{
			_loadingLayer.RestartProgress();
			_startTrying = DateTime.UtcNow;

			_reconnectLayer.Active = false;
			_loadingLayer.Active = true;
			_trying = true;

			if(_restartLoadBundles != null)
				_restartLoadBundles();
		}

		#endregion

		ObjectId _userId;
	}
}
