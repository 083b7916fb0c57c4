/*
 * Plays a UI sound at Start and on each later enable; the first OnEnable runs before Start, so
 * _inited prevents a double play.
 */
using Common.Nexus;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
	public class AudioUiOnEnable : MonoBehaviour
	{
		public AudioSounds Type;

		public void Play()
		{
			AudioSoundExt.Play(Type);
		}

		private bool _inited;
		public void Start()
		{
			_inited = true;
			Play();
		}

		public void OnEnable()
		{
			if (_inited)
				Play();
		}
	}
}
