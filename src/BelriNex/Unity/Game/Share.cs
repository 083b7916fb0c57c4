/*
 * Holds the game's global services as static properties and wires them together. Init must run
 * first. It copies launcher flags and picks statistics and social-network backends by platform. It
 * then creates logging, pools, the UI engine, graphics, the network client, the background layer
 * and the primary scenes, with later objects taking earlier ones. StartGame runs afterwards to
 * start graphics and sound and push the home scene. Many properties are shortcuts through
 * UiEngine, Client or SoundManager, so they fail until those are assigned.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;
using Unity.Localization;
using Unity.Social;
using Unity.Statistics;
using Unity.Utils;
using Unity.GameEngine;
using UnityEngine.EventSystems;
using Unity.Sounds;
using BelriNex.Client.Net;
using BelriNex.Model.Config;
using BelriNex.Model.Pve;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game.Audio;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using City = BelriNex.Model.User.City;

namespace BelriNex.Unity.Game {
    public static class Share {

        public static global::Common.Nexus.LogMaker.Factory LogFactory { get; private set; }
        public static PrefabLinks        PrefabLinks    { get; private set; }

        public static IStatisticClient   Statistic      { get; private set; }
        public static ISocnet            Socnet         { get; private set; }
        public static UiEngine           UiEngine       { get; private set; }
        /// <summary>
        /// These three read through UiEngine, so they throw until Init has created it.
        /// </summary>
        public static Scenes             Scenes => UiEngine.Scenes;
        public static HotkeysManager     Hotkeys => UiEngine.Hotkeys;
        public static UiLayerManager     UiLayerManager => UiEngine.LayerManager;
        public static GameGraphics       Graphics       { get; private set; }
        public static BelriNex.Client.Net.Client Client  { get; private set; }
        public static Pools              Pools          { get; private set; }
        public static SoundManager       SoundManager   { get; private set; }
        /// <summary>
        /// SoundManager is only created in StartGame, so this throws before then.
        /// </summary>
        public static AudioEngine        AudioEngine => SoundManager.AudioEngine;
        public static ImageManagerWrapper ImageManager   { get; private set; }
        public static TickController     Tick           { get; private set; }
        public static PrimaryScenes      PrimaryScenes  { get; private set; }

        public static ClientGraphics     ClientGraphics { get; private set; }
        public static PveAnimator        PveAnimator    { get; private set; }

        /// <summary>
        /// Each read walks the Client chain afresh. These properties follow whatever config and
        /// user the client currently holds, and they throw while Client is null.
        /// </summary>
        public static Config   ConfigCity   => Client.Config.Config;
        public static BattleService BattleService => Client.Battle;
        public static CityService        CityService     => Client.City;
        public static User      User      => Client.User;
        public static Model.User.City      City      => Client.User.City;
        public static Quests     Quests       => Client.User.Pve.Quests;

        public static bool IsEditor     => Client.Editor != null;
        /// <summary>
        /// Stored in PlayerPrefs under EditorPve as 1 or 0. The getter also requires IsEditor, so a
        /// saved flag has no effect outside the editor.
        /// </summary>
        public static bool IsPveEditor   { get { return IsEditor && PlayerPrefs.GetInt("EditorPve") > 0; } set { PlayerPrefs.SetInt("EditorPve", value? 1: 0); } }

        public static bool IsDebug      { get; private set; }
        public static bool IsDemo       { get; private set; }
        public static bool IsPre { get { return false; } }
        public static AuthMode AuthMode { get; private set; }
        public static bool UseBundles   { get; private set; }

        public static string AppVersion { get; set; }

        public static bool MainBundlesReady { get; internal set; }

        /// <summary>
        /// Returns null when there is no client or auth. Otherwise it returns the auth user id,
        /// with the display name in brackets when user info for that id is known and has a
        /// non-empty name.
        /// </summary>
        public static string GetUserName() {
            if (Client == null || Client.Auth == null)
                return null;

            var userId = Client.Auth.User;
            const bool createIfNotExists = false;
            if(Client.Info != null && Client.Info.User != null && Client.Info.User.Has(userId, createIfNotExists)) {
                var userInfo = Client.Info.User.Get(userId);
                // For id 42 with name Pilot this yields "42 (Pilot)"; with an empty name it yields
                // just "42".
                return userId + (string.IsNullOrEmpty(userInfo.Name) ? string.Empty : " (" + userInfo.Name + ")");
            }
            return userId.ToString();
        }

        /// <summary>
        /// Needs Init to have run, since it uses Statistic, Graphics and PrimaryScenes. The user
        /// name is read first, so the demo city load and the start log use the same value.
        /// </summary>
        public static void StartGame(bool popPush) {
            var userName = GetUserName();

            // Demo builds replace the city with the DemoBase text asset through the client editor.
            // If the asset is missing, only an error is logged and the game starts with the
            // current city.
            if(IsDemo) {
	            var cityAsset = UnityEngine.Resources.Load<TextAsset>("DemoBase");
	            if(cityAsset == null) {
		            Debug.LogErrorFormat("cant find Demo_Base in resources");
	            } else {
		            Debug.LogFormat("Changing to demo city");
		            Client.Editor.LoadFromJson(cityAsset.text, userName);
	            }
            }

            Debug.Log("Start game. User: " + userName);

            Statistic.SendEvent("load_finish", true);
            Graphics.StartGame();
            SaveFbEmail();

            // The sound manager is built from Graphics.Camera3D after Graphics.StartGame and is
            // switched straight to the preload sound set.
            SoundManager = new SoundManager(Graphics.Camera3D);
            SoundManager.OnChangeSoundSet(SoundSet.Preload, false);

            HomeScene scene = Share.PrimaryScenes.HomeScene;
            scene.StartCameraFlyAround = true;

            // popPush picks Scenes.PopPush over a plain push of the home scene.
            if(popPush) {
                Scenes.PopPush(scene);
            } else {
                scene.Push();
            }

            if(IsEditor) {
                CameraMover.CameraRotateXMin = 1;
            }

            // Reports the login with the user id only when both a client and a user exist.
            if (Client != null && User != null)
                FirebaseAdapter.OnLogin(User.Id.ToString());
        }

        /// <summary>
        /// Must run before the other members are used. Launcher flags are copied first because
        /// later steps read IsDebug.
        /// </summary>
        public static void Init(PrefabLinks prefabLinks, Main launcher, string appVersion, bool focusState) {
            IsDebug = launcher.IsDebug;
            IsDemo = launcher.IsDemo;
            UseBundles = launcher.UseBundles;
            AuthMode = launcher.AuthMode;
            AppVersion = appVersion;

            StartTime = DateTime.UtcNow;

            var deviceId = DeviceId.GetDeviceUniqueIdentifier();

            // Editor and web builds get a statistics client that does nothing. Other builds get a
            // StatisticManager on a new GameObject, initialised with a store-specific package name
            // and store name.
            if(Platform.Editor) {
                Statistic = new StatisticClientEmpty();
            } else if(Platform.Web) {
	            Statistic = new StatisticClientEmpty();
            } else {
                GameObject go = new GameObject("Statistic Manager");
                var stat = go.AddComponent<StatisticManager>();

                if (GamePlatform.Google)
                {
                    stat.Init(deviceId, Application.identifier, appVersion, "google play");
                    stat.TrackingId = "YOUR_GOOGLE_TRACKING_ID";
                }
                else if (GamePlatform.Ios)
                {
                    stat.Init(deviceId, "com.example.skyclashfree", appVersion, "app store");
                    stat.TrackingId = "YOUR_IOS_TRACKING_ID";
                }
                else if (GamePlatform.Amazon)
                {
                    stat.Init(deviceId, "com.example.skyclashamazon", appVersion, "amazon");
                    stat.TrackingId = "YOUR_AMAZON_TRACKING_ID";
                }
                else if (GamePlatform.Samsung)
                {
                    stat.Init(deviceId, "com.example.skyclashsamsung", appVersion, "samsung");
                    stat.TrackingId = "YOUR_SAMSUNG_TRACKING_ID";
                }
                else if (GamePlatform.Gameroom)
                {
                    // This branch passes no device id; OnGetFacebookId sets it once the social
                    // login reports back.
                    stat.Init(null, "SkyClash-FB", appVersion, "facebook", true);
                }
                stat.SetDataPatcher(StatisticUtils.PatchData);
                Statistic = stat;
            }

            // Low-memory events only log memory figures.
            Application.lowMemory += OnApplicationLowMemory;

            // Web builds choose a social network by GamePlatform and log an error when none
            // matches, except in the editor or debug builds. Other platforms can leave Socnet
            // null, so callers must check it.
            if(Platform.Web) {
                if(GamePlatform.Vk) {
                    Socnet = new VkontakteManager();
                } else if(GamePlatform.Ok) {
                    Socnet = new OdnoklassnikiManager();

                    // Sets the language to "ru" only when the user has not picked a language.
                    if(string.IsNullOrEmpty(global::Unity.Localization.Lang.UserSelectedLanguage)) {
                        global::Unity.Localization.Lang.Instance.Language = "ru";
                    }
                } else if(!(Application.isEditor || IsDebug)) {
                    Debug.LogError("Undefined socnet");
                }
            } else if(GamePlatform.Gameroom) {
                Socnet = new FacebookGameroomManager();
                Socnet.OnLogin += OnGetFacebookId;
            } else if(GamePlatform.Steam) {
                Socnet = new SteamSocnet(0ul /* steam app id */, 0ul /* steam group id */);
            } else {
                Socnet = null;
            }


            PrefabLinks = prefabLinks;
            FirebaseAdapter.Init();

            // The log factory must exist before the UI engine and the client context, which both
            // receive it; DebugLog.Log is also routed through it.
            LogFactory = UnityLog.Factory(LogLevel.Info);
            DebugLog.Log = LogFactory("DebugLog");

            SetPools(launcher.UiRootCanvas);
                
            UiEngine = new UiEngine(
                LogFactory,
                launcher.UiRootCanvas,
                launcher.GetComponentInChildren<EventSystem>(),
                PrefabLinks.UiLinks.GetPrefab,
                GameGraphics.FakeTouches
            );

            Graphics = new GameGraphics(focusState);
            ImageManager = new ImageManagerWrapper(PrefabLinks.SpritesLinks, PrefabLinks.SpritesLinks);

            PveAnimator = new PveAnimator();

            Tick = new TickController(50);

            // Only a non-editor web build can be https, and that is detected from the page URL's
            // prefix.
            var https = false;
            if(!Platform.Editor && Platform.Web) {
                https = Application.absoluteURL.StartsWith("https:");
            }

            // Transports are listed in ws, wss, tcp order, and only for positive ports. For
            // example, WsPort 0, WssPort 8443 and TcpPort 0 yield a single (8443, "wss") entry.
            var wsPorts = new List<KeyValuePair<int, string>>();
            if (launcher.WsPort > 0)
                wsPorts.Add(new KeyValuePair<int, string>(launcher.WsPort, "ws"));
            if (launcher.WssPort > 0)
                wsPorts.Add(new KeyValuePair<int, string>(launcher.WssPort, "wss"));
            if (launcher.TcpPort > 0)
                wsPorts.Add(new KeyValuePair<int, string>(launcher.TcpPort, "tcp"));

            // The context bundles UI, logging, endpoints, editor and debug flags, the root key,
            // transports and https for the network client built from it.
            ClientContext = new ClientContext(UiEngine, LogFactory, launcher.Endpoints, launcher.IsBaseEditor, launcher.IsDebug, launcher.RootKey, wsPorts, https);
            Client = new BelriNex.Client.Net.Client(ClientContext);

            if (Platform.Web && !Platform.Editor) {
                LockMouseWheel.Init(UiEngine.FakeMouseScroll);
            }

            FacebookAdapter.OnEmailChanged += OnFacebookEmailChanged;

            ClientGraphics = new ClientGraphics();

            // Needs UiEngine for UiLayerManager and Scenes. The background prefab becomes the
            // scenes' BackScreenshot and is given the graphics' way to disable other backgrounds.
            var backScreenshotGo = UnityEngine.Object.Instantiate(PrefabLinks.UiBackgroundPrefab);
            UiLayerManager.AddLayer(backScreenshotGo, LayerUiMode.Background);
            var backScreenShotLayer = backScreenshotGo.GetComponent<BackingLayer>();
            backScreenShotLayer.OtherBacksDisabler = Graphics.DisableBackgrounds;
            Scenes.BackScreenshot = backScreenShotLayer;


            PrimaryScenes = new PrimaryScenes();

            // The message box layer is instantiated before DebugLog warnings are routed to it.
            MessageBoxLayer.Instantiate();
            DebugLog.Warning = (s) => MessageBoxLayer.Warning(s);
            // The statistics session opens only after the rest of setup, reporting the version,
            // the device id and the system language code.
            Statistic.SessionStart(appVersion, deviceId, global::Unity.Localization.Lang.Get2LetterIsoCodeFromSystemLanguage());
            StatisticUtils.Start(appVersion);

            HdManager.HdChanged += StatisticUtils.SdHdChange;

            Statistic.SendSystemStatistics();
        }

        /// <summary>
        /// Logs the profiler's reserved and allocated memory alongside SystemInfo.systemMemorySize;
        /// nothing is freed here.
        /// </summary>
        private static void OnApplicationLowMemory() {
            var total = 0L;
            var available = 0L;
            total = UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong();
            available = UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong();
            DebugLog.Log.Warn("low memory. total {0}, available {1}, system {2}", total, available, SystemInfo.systemMemorySize);
        }

        public static void SetPools(UiCanvas uiRootCanvas) {
            Pools = new Pools(uiRootCanvas);
        }

        /// <summary>
        /// Passes the flag to CrashUtils.Paused; it defaults to true.
        /// </summary>
        public static void PreparePlannedDisconnect(bool value = true) {
            CrashUtils.Paused(value);
        }

        /// <summary>
        /// Pauses crash reporting first, then disconnects only when a session is active, so it also
        /// works with no client.
        /// </summary>
        public static void PlannedDisconnect()
        {
            PreparePlannedDisconnect(true);
            if (Client != null && Client.SessionActive)
                Client.Disconnect();
        }

        private static void OnFacebookEmailChanged(string email) {
            SaveFbEmail();
        }

        /// <summary>
        /// Sends the FacebookAdapter email to the server at most once per distinct value. It needs
        /// an active session, an enabled adapter whose last authentication succeeded, and a
        /// non-empty email that differs from the one saved under SaveFbEmail. Called from StartGame
        /// and on each email change.
        /// </summary>
        private static void SaveFbEmail() {
            if(Client != null && Client.SessionActive && FacebookAdapter.Enabled && FacebookAdapter.LastAuthenticate) {
                var email = FacebookAdapter.Email;
                if(!string.IsNullOrEmpty(email) && PlayerPrefs.GetString("SaveFbEmail") != email) {
                    var deviceId = DeviceId.GetDeviceUniqueIdentifier();
                    Debug.Log("[FB] Store email for id=" + deviceId);
                    Client.StoreFacebookEmail(deviceId, email);
                    PlayerPrefs.SetString("SaveFbEmail", email);
                }
            }
        }

        /// <summary>
        /// Unsubscribes itself so that it runs only once. Statistics are then keyed by FB_ plus the
        /// social user id on success, or by the device identifier otherwise.
        /// </summary>
        private static void OnGetFacebookId(bool success) {
            Share.Socnet.OnLogin -= OnGetFacebookId;
            Statistic.SetDeviceId(success? "FB_" + FacebookAdapter.UserId: DeviceId.GetDeviceUniqueIdentifier());
        }

        internal static ClientContext ClientContext { get; private set; }

        public static DateTime StartTime    { get; private set; }

        public static bool ApplicationIsQuiting { get; internal set; }
    }
}
