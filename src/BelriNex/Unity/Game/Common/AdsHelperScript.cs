/*
 * MonoBehaviour that survives scene loads. When given a URL it downloads the ads config once with
 * a WWW coroutine and passes the text to a callback. Each frame it asks the controller to preload
 * every 15 seconds and sends any queued statistics. It forwards focus, pause and destroy events to
 * the controller.
 */
using Unity.Ads;
using Unity.Utils;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Common {
	public class AdsHelperScript : MonoBehaviour {
		private const float PreloadPeriod = 15;

		private AdsController _controller;
		private Action<string> _onConfigLoaded;

		private float _nextPreload;

		/// <summary>
		/// Filled by SendStatistic. All entries are sent on the next Update, then cleared.
		/// </summary>
		private List<KeyValuePair<string, Dictionary<string, string>>> _toSend;

		public void Init(AdsController controller, string url, Action<string> onConfigLoaded) {
			_controller = controller;
			_onConfigLoaded = onConfigLoaded;
			if (!string.IsNullOrEmpty(url)) {
				StartCoroutine(LoadConfig(url));
			}
		}

		public void SendStatistic(string action, Dictionary<string, string> data) {
			if (_toSend == null) {
				_toSend = new List<KeyValuePair<string, Dictionary<string, string>>>();
			}
			_toSend.Add(new KeyValuePair<string, Dictionary<string, string>>(action, data));
		}

		// unity events
		public void Awake() {
			gameObject.name = "AdsHelperScript";
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(gameObject);
		}

		public void Update() {
			// _nextPreload starts at 0, so the first Update preloads at once. Regaining focus or
			// resuming schedules a preload within 1 s.
			if (Time.realtimeSinceStartup > _nextPreload) {
				SetNextPreload(PreloadPeriod);
				// There is no null check here. AdsHelper calls Init right after AddComponent,
				// before the first Update.
				_controller.PreloadAll();
			}

			// statistic
			if (_toSend != null && _toSend.Count > 0) {
				for (int i = 0; i < _toSend.Count; i++) {
					var e = _toSend[i];
					Share.Statistic.SendRepeatingEvent(e.Key, e.Value, true, true);
				}
				_toSend.Clear();
			}
		}
		public void OnDestroy() {
			if (_controller != null) {
				_controller.OnDestroy();
			}
		}
		public void OnApplicationFocus(bool focused) {
			if (focused) {
				SetNextPreload(1);
			}
			if (_controller != null) {
				_controller.OnApplicationFocus(focused);
			}
		}
		public void OnApplicationPause(bool paused) {
			if (!paused) {
				SetNextPreload(1);
			}
			if (_controller != null) {
				_controller.OnApplicationPause(paused);
			}
		}

		// config
		private IEnumerator LoadConfig(string url) {
			Debug.LogWarning("[Ads] Loaing new config...");
			var w = new WWW(url);
			yield return w;
			// On error the callback is not invoked, so the caller keeps its current config.
			if (w.error != null) {
				Debug.LogWarningFormat("Load config from \"{0}\" error={1}", url, w.error);
			} else {
				_onConfigLoaded(w.text);
			}
		}

		// methods
		private void SetNextPreload(float delay) {
			_nextPreload = Time.realtimeSinceStartup + delay;
		}
	}
}
