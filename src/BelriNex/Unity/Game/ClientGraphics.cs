/*
 * Holds the client's graphics setting. The constructor restores it from PlayerPrefs, using stored
 * value 1 when nothing is saved. Each real change raises OnSettingsChanged before the new value is
 * persisted. Sd and Hd test a setting against one enum member.
 */
using UnityEngine;
using System;

namespace BelriNex.Unity.Game {
	public class ClientGraphics {
		private ClientGraphicsSettings _settings;

		public ClientGraphics() {
			Settings = (ClientGraphicsSettings)PlayerPrefs.GetInt("ClientGraphicsSettings", 1);
		}

		public ClientGraphicsSettings Settings {
			get { return _settings; }
			set {
				// Setting an equal value does nothing: there is no event and no write. In the
				// constructor the comparison is against the field's default of zero, so a stored 0
				// is neither raised nor rewritten.
				if (_settings != value) {
					_settings = value;
					if (OnSettingsChanged != null) {
						OnSettingsChanged(_settings);
					}
					PlayerPrefs.SetInt("ClientGraphicsSettings", (int)_settings);
				}
			}
		}

		public event Action<ClientGraphicsSettings> OnSettingsChanged;
	}

	public static class ClientGraphicsUtils {
		public static bool Sd(this ClientGraphicsSettings settings) {
			return settings == ClientGraphicsSettings.Sd;
		}

		public static bool Hd(this ClientGraphicsSettings settings) {
			return settings == ClientGraphicsSettings.Hd;
		}
	}
}
