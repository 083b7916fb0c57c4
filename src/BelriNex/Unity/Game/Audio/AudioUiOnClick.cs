/*
 * Plays a click sound on left clicks over a Selectable, with a separate sound when the control is
 * not interactable or disabled.
 */
using Common.Nexus;
using Unity.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelriNex.Unity.Game.Audio
{
	public class AudioUiOnClick : MonoBehaviour, IPointerClickHandler, IAudioButton
	{
		public AudioSounds Type;

		public void Play(Selectable but)
		{
			if (but == null) return;

			Play(but, but.interactable && but.enabled);
		}

		public void Play(Selectable but, bool enabled)
		{
			if (but == null) return;

			if (enabled)
				AudioSoundExt.PlaySingle(Type, true);
			else
				AudioSoundExt.PlaySingle(AudioSounds.DisabledButtonClick, true);
		}

		private bool _manual;
		/// <summary>
		/// When manual is true, clicks are ignored here and callers invoke Play themselves.
		/// </summary>
		public void Manual(bool manual)
		{
			_manual = manual;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!_manual && eventData.button == PointerEventData.InputButton.Left)
				Play(GetComponent<Selectable>());
		}
	}
}
