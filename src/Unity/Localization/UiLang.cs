/*
 * Shows a localized string from the Lang table in the TextMeshPro text on the same object,
 * refreshing it in Start and on every LanguageChanged event. The handler is subscribed in Start
 * and removed in OnDestroy.
 */
using UnityEngine;
using TMPro;
using Unity.Utils;

namespace Unity.Localization {
	[AddComponentMenu("UI/UiLang", 100)]
	public class UiLang : MonoBehaviour {

		public string Key;
		public bool UniqueForMobile;
		public bool RealtimeUpdate = true;

		protected virtual void Set(string v) {
			var textMeshPro = GetComponent<TextMeshProUGUI>();
			if (textMeshPro != null)
				textMeshPro.text = v;
		}
		public void Start() {
			OnLocalize();
			Lang.Instance.LanguageChanged += OnLocalize;
		}
		public void OnDestroy() {
			Lang.Instance.LanguageChanged -= OnLocalize;
		}
		void OnLocalize()
		{
			if (!string.IsNullOrEmpty(Key))
			{
				// Only when UniqueForMobile is set and Platform.MobileWithEditor holds is the
				// lookup made with Key + "_mobile". In every other case Key is looked up as it is.
				var changed = !UniqueForMobile || !Platform.MobileWithEditor ? Lang.Instance[Key] : Lang.Instance[Key + "_mobile"];
				// A null or empty translation shows the key in brackets, so Key "play" displays
				// "[play]".
				if (string.IsNullOrEmpty(changed))
					changed = "[" + Key + "]";
				Set(changed);
			}
		}
	}

	[RequireComponent(typeof(TextMeshProUGUI))]
	public class UiLangTextMeshPro : UiLang {
		protected override void Set(string v)
		{
			var textMeshPro = GetComponent<TextMeshProUGUI>();
			if (textMeshPro != null)
				textMeshPro.text = v;
		}
	}
}
