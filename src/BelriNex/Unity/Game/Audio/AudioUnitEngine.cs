/*
 * Gives a unit an engine sound, either from the engine sound collection by id or by looping the
 * EngineSound clip on an added 3D AudioSource registered with the shared audio engine. OnDestroy
 * releases whichever of the two was used.
 */
using Common.Nexus;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
	public class AudioUnitEngine : MonoBehaviour
	{
		public AudioClip EngineSound;
		public EngineSound Sound;

		[Range(0f, 1f)] 
		public float Volume = 1f;

		/// <summary>
		/// Сразу запускает или останавливает звук
		/// </summary>
		public bool Pause
		{
			get { return _paused; }
			// Only the AudioSource created in Start is paused here; a sound started by id is not
			// affected.
			set
			{
				_paused = value;
				if (_audio != null)
				{
					if (value)
						_audio.Pause();
					else
						_audio.UnPause();
				}
			}
		}
		private bool _paused;

		private AudioSource _audio;

		/// <summary>
		/// Stays -1 until the id callback has run.
		/// </summary>
		private int _engineSourceId = -1;

		public void Start()
		{
			if (Sound != Game.EngineSound.Unknown)
			{
				// The source id arrives after loading; a unit destroyed by then stops it at once.
				AudioSoundExt.Play(Sound, delegate(int id)
				{
					// Unity's overloaded comparison makes this false once the component is
					// destroyed.
					if (this != null)
						_engineSourceId = id;
					else
						AudioSoundExt.Stop(Sound, id);
				});
			}
			else if (EngineSound == null)
				Debug.LogWarning("Undefined EngineSound at " + global::Unity.Utils.Utils.FullName(gameObject), gameObject);
			else
			{
				Debug.LogWarningFormat("[AudioUnitEngine] Using direct link of audio clip at {0}", global::Unity.Utils.Utils.FullName(gameObject));
				_audio = gameObject.AddComponent<AudioSource>();
				_audio.clip = EngineSound;
				_audio.playOnAwake = true;
				_audio.loop = true;
				_audio.spatialBlend = 1f;
				_audio.dopplerLevel = 0;
				_audio.rolloffMode = AudioRolloffMode.Linear;

				if (Share.AudioEngine != null)
					Share.AudioEngine.AddEffectWatch(_audio, Volume);

				if (Pause)
					_audio.Pause();
				else
					_audio.PlayScheduled(UnityEngine.Random.value);
			}
		}

		public void OnEnable()
		{
			// Applies the paused state again through the setter when the object is enabled again.
			if (_audio != null && Pause)
				Pause = true;
		}

		public void OnDestroy()
		{
			if (_audio != null && Share.AudioEngine != null)
				Share.AudioEngine.RemoveEffectWatch(_audio);

			if (Sound != Game.EngineSound.Unknown)
				AudioSoundExt.Stop(Sound, _engineSourceId);
		}

		private static AudioLinks GetAudioLinks()
		{
			return Share.PrefabLinks != null ? Share.PrefabLinks.AudioLinks : null;
		}
	}
}
