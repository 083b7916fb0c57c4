/*
 * Bootstraps the game client and relays Unity lifecycle events to the shared services in Share.
 * The Start coroutine sets debug logging, shows the loading layer, resolves the auto social mode
 * from the page URL and applies frame-rate and screen settings. It then loads the config, either
 * from asset bundles through StartLoadBundles and a callback, or from scene references.
 * OnConfigLoaded instantiates the config, initializes Share and its link sections, and
 * AfterConfigLoaded hooks events, sets auth data and hands control to the connect scene. From then
 * on, the per-frame, focus, pause and quit callbacks forward to graphics, UI, audio, statistics
 * and the connection.
 */
using BelriNex.Unity.Game.Ui;
using Common.Nexus;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui.Home;
using System;
using System.Collections;
using Unity.Bundles;
using Unity.GameEngine;
using Unity.Social;
using Unity.Statistics;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game
{

	/// <summary>
	/// Marked serializable so the pair can be edited as an inspector field.
	/// </summary>
	[Serializable]
	public class ReplaceMaterial
	{
		public Material FromMaterial;
		public Material ToMaterial;
	}


	public class Main : MonoBehaviour
	{
		public const string AppVersion = "1.43.2949";

		public string[] Endpoints = null;
		public GameMode GameMode;
		public AuthMode AuthMode;
		public bool MailIPhoneLogs = false;
		public bool UseBundles = false;
		/// <summary>
		/// Scene references are meant only for runs with UseBundles off; in bundle mode Start logs
		/// an error if any is set, and without bundles it logs one if any is missing.
		/// </summary>
		public GameObject Config = null;
		public ConfigWithBundleLinks Config3Pve = null;
		public ConfigWithBundleLinks Config4Buildings = null;
		public ConfigWithBundleLinks Config5Intro = null;
		public ConfigWithBundleLinks Config6Units = null;
		public ConfigWithBundleLinks Config7Ui = null;
		public bool EditorHdBundles = false;


		public int TcpPort = 5170;
		public int WsPort = 5171;
		public int WssPort = 5172;

		public string RootKey = string.Empty;

		public int UiLayerNum = 5;

		/// <summary>
		/// Serialized so they can be set in the inspector while staying internal; AfterConfigLoaded
		/// reads them to build admin or VK auth data.
		/// </summary>
		[SerializeField]
		internal string VkLogin = string.Empty;

		[SerializeField]
		internal string VkToken = string.Empty;

		[SerializeField]
		internal string AdminLogin = string.Empty;

		[SerializeField]
		internal string AdminPassword = string.Empty;

		[SerializeField]
		internal string AdminVictimId = string.Empty;


		private Bugreport _bugreports;
		private FirstLoadingLayer _startLoadingLayerObj;
		/// <summary>
		/// Stamped on pause and compared on resume against a 20-second limit.
		/// </summary>
		private DateTime _pauseTime;
		/// <summary>
		/// Guards DoOnQuit so its shutdown steps run only once.
		/// </summary>
		private bool _quit;
		/// <summary>
		/// Starts at the default DateTime, so the first detected lag is reported at once.
		/// </summary>
		private DateTime _lastSentLagEvent;


		/// <summary>
		/// Every mode except Release counts as debug.
		/// </summary>
		public bool IsDebug
		{
			get { return GameMode != GameMode.Release; }
		}

		public bool IsBaseEditor
		{
			get { return GameMode == GameMode.Editor || GameMode == GameMode.AdminEnterEditor || GameMode == GameMode.Demo; }
		}

		public bool IsAdmin
		{
			get { return GameMode == GameMode.AdminEnter || GameMode == GameMode.AdminEnterEditor; }
		}

		public bool IsDemo
		{
			get { return GameMode == GameMode.Demo; }
		}

		public bool IsVK
		{
			get { return AuthMode == AuthMode.VK; }
		}


		public bool FocusState { get; private set; }

		/// <summary>
		/// The editor follows EditorHdBundles; other builds use HD unless memory is low, and UI
		/// atlases stay HD on iPhone even with low memory.
		/// </summary>
		private bool HdBundles
		{
			get { return Platform.Editor ? EditorHdBundles : !Platform.HasLowMemory; }
		}

		private bool HdUiBundles
		{
			get { return Platform.Editor ? EditorHdBundles : (!Platform.HasLowMemory || Platform.IPhone); }
		}


		public IEnumerator Start()
		{
			Debug.LogFormat("starting game. version {0}, auth={1}", AppVersion, AuthMode);
			// Kept across scene loads so the lifecycle callbacks below keep firing.
			DontDestroyOnLoad(gameObject);
			DebugLog.Debug = IsDebug;
			_startLoadingLayerObj = GetComponentInChildren<FirstLoadingLayer>(true);
			if (_startLoadingLayerObj != null)
			{
				_startLoadingLayerObj.gameObject.SetActive(true);
			}

			// -1 is Unity's value for never letting the screen sleep.
			Screen.sleepTimeout = -1;
			// Must run before anything reads AuthMode, such as the standalone check below.
			CheckSocnetCorrect();

			PatchEndpoints();

			if (!Platform.Web)
			{
				Application.targetFrameRate = !Application.isEditor ? 30 : 200;
			}
			HdManager.Start();
			// The fixed-update step is set to one second.
			Time.fixedDeltaTime = 1f;

			if (Platform.Standalone && (AuthMode != AuthMode.Facebook && AuthMode != AuthMode.Steam))
			{
				FullscreenManager.RestoreDefaultScreenResolution();
			}

			if (Platform.Web)
			{
				yield return new WaitForSeconds(0.1f);
			}

			// Crash reporting runs only outside the editor and base-editor modes; Share.AppVersion
			// is set before the reporter is created.
			if (!IsBaseEditor && !Application.isEditor)
			{
				Share.AppVersion = AppVersion;
				_bugreports = new Bugreport(this, 3);
				_bugreports.SendCrashReport();
			}

			// An exception during config setup, such as the missing-PrefabLinks error below, is
			// logged rather than rethrown, so Start still finishes.
			try
			{
				UiLayerManager.UiLayer = UiLayerNum;

				if (UseBundles)
				{
					if (Config != null || Config3Pve != null || Config4Buildings != null || Config5Intro != null || Config6Units != null || Config7Ui != null)
					{
						Debug.LogError("Main.Config... has links at scene with UseBundles");
					}
					StartLoadBundles();
				}
				else
				{
					if (Config == null || Config3Pve == null || Config4Buildings == null || Config5Intro == null || Config6Units == null || Config7Ui == null)
					{
						Debug.LogError("Main.Config... is null at scene without UseBundles");
					}
					// If Config is null, the GameObject overload only logs a warning but still
					// marks bundles ready and continues.
					OnConfigLoaded(Config);
				}
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}

			yield return null;
		}

		private void StartLoadBundles()
		{
			Debug.Log("StartLoadBundles. bundlesReady=" + Share.MainBundlesReady + " useHd=" + HdBundles);
			// When bundles are already ready, only the external cache runs; otherwise the sd or hd
			// variants are chosen before the config bundle loads. The connect scene also receives
			// this method as a callback.
			if (!Share.MainBundlesReady)
			{
				BundleUtils.VariationDef = !HdBundles ? "sd" : "hd";
				BundleUtils.SetBundleVariation("uiatlases", !HdUiBundles ? "sd" : "hd");
				BundleUtils.LoadBundleWithAllPrefabs("config", OnConfigLoaded);
			}
			BundleUtils.CacheAllExternalBundles(null);
		}

		private void PatchEndpoints()
		{
		}

		private void OnConfigLoaded(AssetBundle bundle, UnityEngine.Object[] prefabs)
		{
			// A failed load returns early, so MainBundlesReady stays false and AfterConfigLoaded
			// never runs.
			if (bundle == null || prefabs == null)
			{
				Debug.LogError("Error load config bundle. bundle=" + (bundle == null ? "<null>" : bundle.name) + " prefabs=" + (prefabs == null ? "<null>" : prefabs.Length.ToString()));
				return;
			}
			if (!Platform.Editor)
			{
				Debug.Log("OnConfigLoaded. bundle=" + bundle + ", prefabs[" + prefabs.Length + "]");
			}
			GameObject configPrefab = null;
			// Takes the first asset named Config; if that asset is not a GameObject, the cast
			// yields null and the error branch runs.
			foreach (UnityEngine.Object o in prefabs)
			{
				if (o.name == "Config")
				{
					configPrefab = o as GameObject;
					break;
				}
			}
			if (configPrefab != null)
			{
				OnConfigLoaded(configPrefab);
			}
			else
			{
				Debug.LogError("Undefined prefab Config2 at bundle=" + bundle);
			}
		}

		private void OnConfigLoaded(GameObject configPrefab)
		{
			if (configPrefab != null)
			{
				GameObject configObj = Instantiate(configPrefab);
				// Renamed to drop the "(Clone)" suffix that Instantiate adds.
				configObj.name = "Config";
				PrefabLinks linkComponent = configObj.GetComponent<PrefabLinks>();
				if (linkComponent == null)
				{
					// Thrown before Share.Init, so none of the initialization below happens.
					throw new Exception("Need PrefabLinks");
				}

				Share.Init(linkComponent, this, AppVersion, FocusState);

				// Each link section present in PrefabLinks receives its own config; a missing
				// section is skipped.
				PveLinks pveLinks = Share.PrefabLinks.PveLinks;
				if (pveLinks != null)
				{
					pveLinks.Init(Config3Pve);
				}
				BuildingLinks buildingLinks = Share.PrefabLinks.Buildings;
				if (buildingLinks != null)
				{
					buildingLinks.Init(Config4Buildings);
				}
				IntroLinks introLinks = Share.PrefabLinks.IntroLinks;
				if (introLinks != null)
				{
					introLinks.Init(Config5Intro);
				}
				UnitLinks unitLinks = Share.PrefabLinks.UnitLinks;
				if (unitLinks != null)
				{
					unitLinks.Init(Config6Units);
				}
				UiLinks uiLinks = Share.PrefabLinks.UiLinks;
				if (uiLinks != null)
				{
					uiLinks.Init(Config7Ui);
				}
			}
			else
			{
				Debug.LogWarningFormat("AdditionalConfig was not found");
			}


			// Set even when no config prefab was found, so later StartLoadBundles calls do not
			// reload the config.
			Share.MainBundlesReady = true;

			AfterConfigLoaded();
		}

		private void AfterConfigLoaded()
		{
			if (_bugreports != null)
			{
				_bugreports.CompleteInit();
			}
			Share.Scenes.TopChanged += TopSceneChanged;
			StatisticManager statisticManager = Share.Statistic as StatisticManager;
			if (statisticManager != null)
			{
				statisticManager.OnAction += OnStat;
			}

			// Admin mode takes precedence; VK auth data is built only when a VK login is given.
			if (IsAdmin)
			{
				Share.Client.AuthData = global::Common.Net.AuthData.CreateAdmin(AdminLogin, AdminPassword, ObjectIdUtils.ParseObjectId(AdminVictimId));
			}
			else if (AuthMode == AuthMode.VK && !string.IsNullOrEmpty(VkLogin))
			{
				Share.Client.AuthData = global::Common.Net.AuthData.CreateVk(VkLogin, VkToken);
			}

			// The splash start time comes from the loading layer when present, otherwise the
			// current time.
			DateTime splashBeginTime = DateTime.UtcNow;
			if (_startLoadingLayerObj != null)
			{
				splashBeginTime = _startLoadingLayerObj.StartTime;
				_startLoadingLayerObj.OnExit();
				Destroy(_startLoadingLayerObj.gameObject);
			}

			Share.PrimaryScenes.ConnectScene.FirstStart(StartLoadBundles, splashBeginTime);
		}

		private void OnStat(string[] lastActions)
		{
			CrashUtils.LastStat(lastActions);
		}

		private void TopSceneChanged(SceneBase scene)
		{
			string sceneName = scene == null ? "null" : (scene.Name ?? "unnamed");
			if (scene == null)
			{
				Debug.LogError("null top scene");
			}
			Debug.LogFormat("scene " + sceneName);
			CrashUtils.TopSceneChanged(sceneName);
			if (Share.Client != null)
			{
				Share.Client.Add2CommandsLog(sceneName);
			}
		}

		private void CheckSocnetCorrect()
		{
			if (AuthMode != AuthMode.SocialAuto)
			{
				return;
			}

			// Standalone and editor builds skip the URL check and use the Facebook mode.
			if (Platform.StandaloneWithEditor)
			{
				AuthMode = AuthMode.Facebook;
				return;
			}

			string url = Application.absoluteURL;
			if (IsDebug)
			{
				Debug.LogWarning("[AuthMode.SocialAuto] Check URL=" + url);
			}
			// The page URL suffix decides the mode; an unmatched URL leaves SocialAuto unchanged
			// and logs an error.
			if (url.Contains("_vk.html"))
			{
				AuthMode = AuthMode.VK;
			}
			else if (url.Contains("_ok.html"))
			{
				AuthMode = AuthMode.Odnoklassniki;
			}
			else if (url.Contains("_fb.html"))
			{
				AuthMode = AuthMode.Facebook;
			}
			else
			{
				Debug.LogError("[AuthMode.SocialAuto] Wrong URL=" + url);
			}
		}


		public UiCanvas UiRootCanvas
		{
			// Searched on every access rather than cached.
			get { return GetComponentInChildren<UiCanvas>(); }
		}

		public void Update()
		{
			if (Share.Graphics != null)
			{
				Share.Graphics.Update();
			}
			if (Share.UiEngine != null)
			{
				Share.UiEngine.Update();
				// Lag and auto-disconnect checks start only once a client exists.
				if (Share.Client != null)
				{
					CheckLag();
					Share.PrimaryScenes.ConnectScene.CheckAutoDisconnect();
				}
			}
		}

		public void LateUpdate()
		{
			if (Share.AudioEngine != null)
			{
				Share.AudioEngine.LateUpdate();
			}
			// The bug reporter gets a chance to send errors every frame.
			if (_bugreports != null)
			{
				_bugreports.SendErrorReport();
			}
		}


		/// <summary>
		/// Both OnApplicationQuit and OnDestroy call this, and _quit keeps it from running twice.
		/// </summary>
		private void DoOnQuit()
		{
			if (!_quit)
			{
				_quit = true;
				if (Share.Statistic != null)
				{
					StatisticUtils.Exit();
				}
				if (_bugreports != null)
				{
					_bugreports.LogMessageReceive = false;
				}

				if (Share.Client != null && Share.Client.SessionActive)
				{
					Share.PlannedDisconnect();
				}
				if (Share.Statistic != null)
				{
					Share.Statistic.SessionEnd();
				}
			}
		}

		public void OnApplicationQuit()
		{
			// Set before DoOnQuit, so other code can tell that the application is quitting.
			Share.ApplicationIsQuiting = true;
			DoOnQuit();
		}

		public void OnDestroy()
		{
			DoOnQuit();
		}

		public void OnApplicationFocus(bool focused)
		{
			FocusState = focused;
			if (Share.Graphics != null)
			{
				Share.Graphics.Fps.GlobalPause(!focused);
			}

			ApplicationFocused(focused);

			if (focused && Share.ClientContext != null)
			{
				Share.ClientContext.HideNotifications();
			}

			if (focused && GamePlatform.Gameroom)
			{
				if (Share.UiEngine != null)
				{
					// On Gameroom refocus, hotkeys stay disabled for 0.25 s of real time.
					Share.Hotkeys.DisableToTime = Time.realtimeSinceStartup + 0.25f;
				}

				WindowKernel.GameroomHook();
			}
		}

		public void OnApplicationPause(bool paused)
		{
			Debug.Log("on application pause: " + paused);
			if (Share.Graphics != null)
			{
				Share.Graphics.Fps.GlobalPause(paused);
			}

			ApplicationFocused(!paused);

			if (paused)
			{
				if (Share.Statistic != null)
				{
					StatisticUtils.Exit();
				}
				_pauseTime = DateTime.UtcNow;

				if (MailIPhoneLogs && _bugreports != null && Platform.IPhone && _bugreports.HasWarningsInLog)
				{
					_bugreports.SendWithFullStat("iOS.OnPause");
					_bugreports.ResetLogs();
				}
			}
			else
			{
				if (Share.Client != null)
				{
					Share.PrimaryScenes.ConnectScene.CheckAutoDisconnect();
					// After more than 20 s away with an active session and no external login
					// service open, the session is disconnected, and the next check then
					// reconnects with a loading screen; e.g. a 25 s pause disconnects and
					// reconnects.
					if (Share.Client.SessionActive && !(PlatformLoginUtils.OpenedExternalService) && (DateTime.UtcNow - _pauseTime) > TimeSpan.FromSeconds(20))
					{
						Debug.Log("Do PlannedDisconnect, delta time=" + (DateTime.UtcNow - _pauseTime).TotalSeconds);
						Share.PlannedDisconnect();
					}
					if (!Share.Client.SessionActive)
					{
						Share.PrimaryScenes.ConnectScene.ReconnectWithLoading();
					}
					if (_bugreports != null)
					{
						_bugreports.ResetAutobugreportCounter();
					}

					global::Unity.Social.FacebookAdapter.ActivateApp();
					HdManager.Start();
				}
			}

			// Called on both pause and resume, passing the pause flag.
			Share.PreparePlannedDisconnect(paused);
		}

		private void ApplicationFocused(bool focused)
		{
			if (Share.UiEngine != null)
			{
				Share.UiEngine.ApplicationFocus(focused);
				if (Share.Scenes.TopScene is ConnectScene)
				{
					((ConnectScene)Share.Scenes.TopScene).ApplicationFocused(focused);
				}
			}

			if (focused)
			{
				AchievementsScene.CheckExternal();
			}
		}

		private void CheckLag()
		{
			// Lag means a ping lag above 10 s during an active session; the lag layer updates
			// every frame, but the statistic is sent at most once per 2 minutes, carrying the time
			// since authentication.
			bool hasLag = Share.Client.SessionActive && Share.Client.Ping.IsLagAbove(TimeSpan.FromSeconds(10));
			LagLayer.Instance().UpdateState(hasLag);

			if (hasLag && (DateTime.UtcNow - _lastSentLagEvent > TimeSpan.FromMinutes(2)))
			{
				StatisticUtils.Lag(DateTime.UtcNow - Share.Client.AuthedTime);
				_lastSentLagEvent = DateTime.UtcNow;
			}
		}
	}
}
