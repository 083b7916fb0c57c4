/*
 * Plays a sound when its object is enabled and stops it when it is disabled. The sound is named
 * either by a UI sound type or by an engine sound id; if neither is set, Start adds a 3D
 * AudioSource when Snd holds a clip, and that clip is played through it instead. Engine sounds
 * report their source id later, and _playing decides whether that id is kept or stopped at once.
 */
using Common.Nexus;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
	public class AudioEffectOnEnable : MonoBehaviour
	{
		public enum EffectSize
		{
			Small, Medium, Big
		}

		public enum SoundCollection
		{
			Ui, Engine
		}

		public AudioClip Snd;
		public EffectSize Size;

		public float RestrictTimeSpan = 0;

		[Range(0f, 1f)] 
		public float Volume = 1f;

		private float _nextTimeCanPlay;

		public SoundCollection CollectionType;

		public bool IsUi
		{
			get { return CollectionType == SoundCollection.Ui; }
		}

		[HidableField("IsUi", false)]
		public AudioSounds SoundType = AudioSounds.None;

		public bool IsEngine
		{
			get { return CollectionType == SoundCollection.Engine; }
		}

		[HidableField("IsEngine", false)]
		public EngineSound EngineSound;

		private int _engineSourceId;

		/// <summary>
		/// True when the chosen collection has a real id; false selects the direct clip path in
		/// PlaySound and the AudioSource setup in Start.
		/// </summary>
		private bool Ready
		{
			get
			{
				switch (CollectionType)
				{
					case SoundCollection.Ui:
						return SoundType != AudioSounds.None;
					case SoundCollection.Engine:
						return EngineSound != EngineSound.Unknown;
					default:
						return false;
				}
			}
		}

		protected AudioSource Audio;

		protected float MaxDistance = 100f;

		public virtual void PlaySound()
		{
			// With RestrictTimeSpan 2, a play at time 10 blocks further plays until 12. Only the
			// Ready path sets the next time.
			if (RestrictTimeSpan > 0 && Time.realtimeSinceStartup < _nextTimeCanPlay)
				return;

			if (Ready)
			{
				if (RestrictTimeSpan > 0)
					_nextTimeCanPlay = Time.realtimeSinceStartup + RestrictTimeSpan;

				switch (CollectionType)
				{
					case SoundCollection.Ui:
						AudioSoundExt.PlayEffect(SoundType, false);
						break;
					case SoundCollection.Engine:
						// Set before Play so that a StopSound arriving before the id makes the
						// callback stop the source instead of keeping it.
						_playing = true;
						AudioSoundExt.Play(EngineSound, delegate(int id)
						{
							if (_playing)
								_engineSourceId = id;
							else
								AudioSoundExt.Stop(EngineSound, id);
						});
						break;
					default:
						Debug.LogWarningFormat("[AudioEffectOnEnable] Unexpected collection type: {0}", CollectionType);
						break;
				}
			}
			else if (Audio != null && Share.AudioEngine != null)
			{
				Debug.LogWarningFormat("[AudioEffectOnEnable] Using direct link of audio clip at {0}", global::Unity.Utils.Utils.FullName(gameObject));
				Share.AudioEngine.PlayEffect(Audio, Snd, false, Volume);
			}
		}

		private bool _playing;
		public void StopSound()
		{
			if (Ready)
			{
				if (CollectionType == SoundCollection.Engine)
					AudioSoundExt.Stop(EngineSound, _engineSourceId);

				_playing = false;
			}
		}

		public void Start()
		{
			if (Ready) return;

			if (Snd == null)
				Debug.LogWarning("Undefined AudioEffectOnEnable at " + global::Unity.Utils.Utils.FullName(gameObject), gameObject);
			else
			{
				// The source is fully 3D, has no Doppler shift and fades linearly to silence at
				// MaxDistance, 100 by default.
				Audio = gameObject.AddComponent<AudioSource>();
				Audio.spatialBlend = 1f;
				Audio.dopplerLevel = 0;
				Audio.rolloffMode = AudioRolloffMode.Linear;
				Audio.maxDistance = MaxDistance;
			}
		}

		public void OnEnable()
		{
			StartCoroutine(DelayedPlaySound());
		}

		private System.Collections.IEnumerator DelayedPlaySound()
		{
			// The object may be disabled during this frame, so the state is checked again before
			// playing.
			yield return new WaitForEndOfFrame();

			if (isActiveAndEnabled)
				PlaySound();
		}

		public void OnDisable()
		{
			StopSound();
		}

		private static AudioLinks GetAudioLinks()
		{
			return Share.PrefabLinks != null ? Share.PrefabLinks.AudioLinks : null;
		}
	}

	public class AudioEffectWithPause : AudioEffectOnEnable
	{
		public float LocalDistance = 3;
		public float LocalPause = 2;
		public float GlobalPause = 0.5f;
	}
}
