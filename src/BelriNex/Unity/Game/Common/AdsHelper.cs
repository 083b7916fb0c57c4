/*
 * Runs rewarded video ads through a shared AdsController. Init runs once and only when Enabled. It
 * registers the providers, takes the channel config cached in PlayerPrefs (or a built-in list),
 * and creates a persistent AdsHelperScript that downloads a fresh config when the cached one is
 * older than twelve hours. Show stores the caller's callback and button id and pauses sound. The
 * controller's OnReward event then returns the result to that callback, resumes sound and logs
 * statistics. All statistics are queued through the helper script.
 */
using Unity.Ads;
using Unity.Utils;
using UnityEngine;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using BelriNex.Model.User;

namespace BelriNex.Unity.Game.Common {
	public static class AdsHelper {
		/// <summary>
		/// Epoch for CurrentTime: 2017-01-01 00:01:00 UTC gives 60.
		/// </summary>
		private static readonly DateTime Date0 = new DateTime(2017, 1, 1);

		/// <summary>
		/// 43200 seconds. A cached config older than this is downloaded again.
		/// </summary>
		private const int ConfigReloadSeconds = 12 * 60 * 60;
		private const string ConfigUrlAndroid = "http://adsconfig.example/android/sky_clash.json";
		private const string ConfigUrlIos = "http://adsconfig.example/ios/sky_clash.json";

		/// <summary>
		/// The first key holds the serialized config. The second holds its save time in CurrentTime
		/// seconds.
		/// </summary>
		private const string PlayerPrefsKey = "AdsHelperConfig2";
		private const string PlayerPrefsKey2 = "AdsHelperConfigTime";

		private const string AdColonyIosAppId = "ADCOLONY_IOS_APP_ID";
		private const string AdColonyIosZoneId = "ADCOLONY_IOS_ZONE_ID";
		private const string AdColonyAndroidAppId = "ADCOLONY_ANDROID_APP_ID";
		private const string AdColonyAndroidZoneId = "ADCOLONY_ANDROID_ZONE_ID";
		private const string AdmobIos = "ADMOB_IOS_AD_UNIT_ID";
		private const string AdmobAndroid = "ADMOB_ANDROID_AD_UNIT_ID";
		private const string IronSourceIos = "IRONSOURCE_IOS_APP_KEY";
		private const string IronSourceAndroid = "IRONSOURCE_ANDROID_APP_KEY";
		private const string UnityAdsIos = "UNITYADS_IOS_GAME_ID";
		private const string UnityAdsAndroid = "UNITYADS_ANDROID_GAME_ID";

		private static AdsHelperScript _helperScript;
		private static AdsController _controller;
		private static AdsProbably[] _config;

		/// <summary>
		/// State for the show in progress. A second Show before OnReward overwrites both values.
		/// </summary>
		private static Action<bool> _onDone;
		private static int _buttonId;

		private static bool _adConfigLoadedSuccess;
		private static int _counterVideoPerPlayer;
		/// <summary>
		/// Count of loaded videos per provider, created on first use.
		/// </summary>
		private static Dictionary<IAdsProvider, int> _counterVideoPerProvider;

		public static bool Enabled {
			get { return Platform.HasVideoAds && Share.Client != null && Share.User != null && !Share.IsEditor && !Share.IsDemo && !SplitUtils.NoAds() && !QuestsUtils.InTutorial(); }
		}

		public static bool Inited { get; private set; }

		public static bool IsShow {
			get { return _controller != null && _controller.ShowNow != AdsChannel.None; }
		}

		public static bool IsReady {
			get { return Inited && _controller != null && _controller.IsReady; }
		}

		public static bool IsShowLater {
			get {
				if (_controller == null) {
					return false;
				}
				// True while an ad is showing, for 60 s after the last banner opened, or for 4 s
				// after it closed.
				return IsShow ||
					(DateTime.UtcNow - _controller.LastBannerOpenTime) < TimeSpan.FromSeconds(60) ||
					(DateTime.UtcNow - _controller.LastBannerCloseTime) <= TimeSpan.FromSeconds(4);
			}
		}

		// static methods
		public static void Init() {
			// Inited is set before any other work, so a nested or repeated call returns here.
			if (Inited || !Enabled) {
				return;
			}
			Inited = true;
			// The cached or default config is usable at once, so Show works before any server
			// reply.
			_config = LoadConfig();
			if (_config != null && _config.Length > 0) {
				OnConfigLoaded(_config[0].Version);
			}

			_controller = new AdsController();
			_controller.OnReward += OnReward;

			AddProvider(CreateAdmob());
			AddProvider(CreateAdcolony());
			AddProvider(CreateUnityAds());

			string configUrl = null;
			int lastConfigLoadTime = PlayerPrefs.GetInt(PlayerPrefsKey2);
			Debug.Log("[Ads] Config lifetime=" + ((lastConfigLoadTime != 0) ? ((CurrentTime - lastConfigLoadTime) + "s") : "unknown"));
			// A missing save time (0) or an age over 43200 s triggers a download. For example,
			// last=1000 and now=44201 gives an age of 43201, so it reloads. Otherwise configUrl
			// stays null and the script skips loading.
			if (lastConfigLoadTime == 0 || (CurrentTime - lastConfigLoadTime) > ConfigReloadSeconds) {
				// Если конфиг устарел - грузим с сервера
				configUrl = Platform.IPhone ? ConfigUrlIos : ConfigUrlAndroid;
			}

			GameObject go = new GameObject("AdsHelperScript");
			_helperScript = go.AddComponent<AdsHelperScript>();
			_helperScript.Init(_controller, configUrl, OnLoadConfig);
		}

		public static void Hide() {
			if (_controller != null) {
				_controller.Hide();
			}
		}

		public static void Show(Action<bool> onDone, int buttonId) {
			// The start statistic is queued before any early return, including the editor path.
			OnAdsShow(buttonId);

			// In the editor, success is reported immediately and no controller is touched.
			if (Platform.Editor) {
				Debug.Log("[Ads] Skip show at editor");
				if (onDone != null) {
					onDone(true);
				}
				return;
			}

			if (!Inited) {
				Init();
			}

			// The controller is still null when Init returned early because Enabled was false, so
			// the caller gets a failure.
			if (_controller == null) {
				if (onDone != null) {
					onDone(false);
				}
				return;
			}

			_onDone = onDone;
			_buttonId = buttonId;

			_controller.Show(_config);
			// Sound stays paused until OnReward sets SoundPause back to false.
			Share.AudioEngine.SoundPause = true;
		}

		private static void OnReward(IAdsProvider adsProvider, bool success, string type, float count) {
			if (_onDone != null) {
				// The field is cleared before the call, so a duplicate reward invokes nothing, and
				// a callback that calls Show again keeps its new callback.
				var action = _onDone;
				_onDone = null;
				action(success);
			}
			Share.AudioEngine.SoundPause = false;
			// The button id is the one from the most recent Show.
			OnStatReward(_buttonId, adsProvider.Name, success);
		}

		private static void AddProvider(IAdsProvider provider) {
			if (provider == null) {
				return;
			}
			_controller.AddProvider(provider);
			provider.OnInit += OnProviderInit;
			provider.OnLoaded += OnProviderLoaded;
		}

		private static IAdsProvider CreateAdcolony() {
			return new AdColonyAdapter(
				AdColonyAndroidAppId,
				new[] { AdColonyAndroidZoneId }
				);
		}
		private static IAdsProvider CreateAdmob() {
			return new AdmobAdapter(AdmobAndroid, Share.IsDebug);
		}
		private static IAdsProvider CreateUnityAds() {
			return new UnityAdsAdapter(UnityAdsAndroid, "rewardedVideo", Debug.isDebugBuild);
		}
		
		private static void OnLoadConfig(string json) {
			// On a parse failure or an empty result, the old config and its save time are kept, so
			// the next Init downloads again.
			var newConfig = AdsParser.Parse(json);
			if (newConfig != null && newConfig.Length > 0) {
				_config = newConfig;
				SaveConfig(newConfig);
				OnConfigLoaded(newConfig[0].Version);
			} else {
				Debug.LogWarning("[Ads] Error parse config=" + json);
			}
		}
		private static void SaveConfig(AdsProbably[] config) {
			if (config == null || config.Length == 0) {
				return;
			}
			// Сохраняем конфиг в формате "%версия%, %строка с настройками каналов%"
			StringBuilder sb = new StringBuilder();
			// Stored as the version followed by channel,priority pairs. Version "7" with (1,3) and
			// (2,2) gives "7,1,3,2,2".
			sb.Append(config[0].Version);
			for (int i = 0; i < config.Length; i++) {
				AdsProbably ads = config[i];
				sb.Append(",").Append((int)ads.Channel).Append(",").Append(ads.Priority);
			}
			PlayerPrefs.SetString(PlayerPrefsKey, sb.ToString());
			// The timestamp is written only together with a saved config.
			PlayerPrefs.SetInt(PlayerPrefsKey2, CurrentTime);
			Debug.Log("[Ads] Save new config");
		}
		private static AdsProbably[] LoadConfig() {
			// пробуем достать конфиг из временного хранилища
			string saveConfig = PlayerPrefs.GetString(PlayerPrefsKey);
			if (!string.IsNullOrEmpty(saveConfig)) {
				string[] config = saveConfig.Split(',');
				var list = new List<AdsProbably>();
				if (config.Length > 1) {
					var version = config[0];
					// Pairs are read from index 1. An unpaired trailing value and any pair that
					// fails to parse are skipped, so "7,1,3,2" yields one entry.
					for (int i = 1; i + 1 < config.Length; i += 2) {
						int channel, priority;
						if (int.TryParse(config[i], out channel) && int.TryParse(config[i + 1], out priority)) {
							list.Add(new AdsProbably() { Channel = (AdsChannel)channel, Priority = priority, Version = version });
						}
					}
				}
				// If nothing parsed, this falls through to the built-in list with priorities 3, 2,
				// 1 and no Version, which OnConfigLoaded never reports.
				if (list.Count > 0) {
					return list.ToArray();
				}
			}
			// не помогло, задаем дефолтный
			// зашиты рабочие каналы показа
			return new[] {
				new AdsProbably() { Channel = AdsChannel.Adcolony, Priority = 3 },
				new AdsProbably() { Channel = AdsChannel.Admob, Priority = 2 },
				new AdsProbably() { Channel = AdsChannel.UnityAds, Priority = 1 },
			};
		}

		// statistic
		public static int CurrentTime {
			get { return DateTimeToInt(DateTime.UtcNow); }
		}
		public static int DateTimeToInt(DateTime value) {
			// Whole seconds since Date0, truncated by the int cast.
			return (int)value.Subtract(Date0).TotalSeconds;
		}

		private static void OnConfigLoaded(string version) {
			// Reported at most once per process, and only with a version and an existing helper
			// script.
			if (_adConfigLoadedSuccess || string.IsNullOrEmpty(version) || _helperScript == null) {
				return;
			}
			_adConfigLoadedSuccess = true;
			_helperScript.SendStatistic("adConfigLoadedSuccess", new Dictionary<string, string> { { "configVersion", version } });
		}

		private static void OnProviderInit(IAdsProvider adsProvider) {
			if (_helperScript == null) {
				return;
			}
			_helperScript.SendStatistic("adProviderInit", new Dictionary<string, string> { { "provider", adsProvider.Name } });
		}
		private static void OnProviderLoaded(IAdsProvider adsProvider) {
			if (_helperScript == null) {
				return;
			}
			if (_counterVideoPerProvider == null) {
				_counterVideoPerProvider = new Dictionary<IAdsProvider, int>();
			}
			int counter;
			// A missing key leaves counter at 0, so the first load reports 1.
			_counterVideoPerProvider.TryGetValue(adsProvider, out counter);
			counter++;
			_counterVideoPerProvider[adsProvider] = counter;
			_helperScript.SendStatistic("adLoaded", new Dictionary<string, string> {
				{ "provider", adsProvider.Name },
				{ "counterVideoPerProvider", counter.ToString() }
			});
		}

		private static void OnAdsShow(int buttonId) {
			if (_helperScript == null) {
				return;
			}
			_helperScript.SendStatistic("adStarted", new Dictionary<string, string> {
				{ "buttonID", buttonId.ToString() }
			});
		}

		private static void OnStatReward(int buttonId, string provider, bool success) {
			// Only successful rewards are counted. The counter is static and lasts for the
			// process. HQ_lvl is "0" when there is no client.
			if (!success || _helperScript == null) {
				return;
			}
			_counterVideoPerPlayer++;
			_helperScript.SendStatistic("adRewarded", new Dictionary<string, string> {
				{ "buttonID", buttonId.ToString() },
				{ "provider", provider },
				{ "HQ_lvl", Share.Client == null ? "0" : BuildingsUtils.HqLevel(Share.City.Buildings).ToString() },
				{ "counterVideoPerPlayer", _counterVideoPerPlayer.ToString() }
			});
		}
	}
}
