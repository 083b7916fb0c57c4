/*
 * Wraps one audio clip that is loaded from Resources by path on demand and released again when the
 * active sound set no longer uses it. Load starts at most one loading coroutine at a time; callers
 * that arrive while it runs are queued and called after the first caller once the clip is set.
 * OnChangeSoundSet compares the Usages bitmask with the new set to choose between loading,
 * unloading and doing nothing, and reports back through the callback in each case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
	public class AudioClipInfo
	{
		public AudioClip Clip { get; private set; }

		private readonly string _clipPath;

		public readonly float Volume;
		public readonly bool Important;
		public readonly int Usages;

		private List<Action> _callbacks;

		private Coroutine _loadCoroutine;

		/// <summary>
		/// The class is not a MonoBehaviour, so its coroutines run on the shared AudioLinks
		/// component; StopCoroutine in Unload has to go to this same host.
		/// </summary>
		private static MonoBehaviour Coroutiner
		{
			get { return Share.PrefabLinks.AudioLinks; }
		}

		public AudioClipInfo(string clipPath, float volume, int usages, bool important = false, bool silent = false)
		{
			if (string.IsNullOrEmpty(clipPath) && !silent)
				Debug.LogWarningFormat("Clip path is null or empty");

			_clipPath = clipPath;
			// The stored volume is squared, so 0.5 becomes 0.25 and 1 stays 1.
			Volume = volume * volume;
			Important = important;
			Usages = usages;
		}

		public void Load(Action callback, bool warn = true)
		{
			// A load is already running: the callback waits in the queue and the clip is not
			// requested twice.
			if (_loadCoroutine != null)
			{
				if (_callbacks == null)
					_callbacks = new List<Action>();

				_callbacks.Add(callback);
				return;
			}

			if (Clip == null && string.IsNullOrEmpty(_clipPath))
			{
				if (callback != null) callback();
			}
			else if (Clip == null)
			{
				if (warn && Application.isEditor && !string.IsNullOrEmpty(_clipPath) && !Share.PrefabLinks.AudioLinks.ReloadOnPlay)
					Debug.LogWarningFormat("Loading clip by path {0}, preset {1}", _clipPath, Share.SoundManager.CurrentSoundSet);

				_loadCoroutine = Coroutiner.StartCoroutine(LoadAsync(callback));
			}
			else if (callback != null)
				callback();
		}

		private IEnumerator LoadAsync(Action callback)
		{
			// Load calls back at once for an empty path and never starts this coroutine for one.
			if (string.IsNullOrEmpty(_clipPath)) yield break;

			ResourceRequest loader = Resources.LoadAsync<AudioClip>(_clipPath);

			while (loader.progress < 1f)
				yield return null;

			Clip = loader.asset as AudioClip;

			if (Application.isEditor && Clip == null)
				Debug.LogWarningFormat("Loaded clip is null, path {0}", _clipPath);

			if (callback != null) callback();

			if (_callbacks != null)
			{
				foreach (var c in _callbacks)
					c();

				_callbacks = null;
			}

			_loadCoroutine = null;
		}

		public void Unload()
		{
			if (_loadCoroutine != null)
			{
				Coroutiner.StopCoroutine(_loadCoroutine);
				_loadCoroutine = null;
			}

			if (Clip != null)
			{
				Resources.UnloadAsset(Clip);
				Clip = null;
			}
		}

		public void OnChangeSoundSet(SoundSet newSet, Action callback = null)
		{
			if (string.IsNullOrEmpty(_clipPath))
			{
				if (callback != null) callback();
			}
			else
			{
				// Usages and the sound set share bit flags; a clip used in home and battle is
				// needed when the new set has the battle bit.
				bool need = (Usages & (int) newSet) > 0;
				if (need && Clip == null)
					Load(callback, false);
				else if (!need && Clip != null)
				{
					Unload();
					if (callback != null) callback();
				}
				else if (callback != null) callback();
			}
		}

		public override string ToString()
		{
			return string.Format("Clip {0}, Volume {1}, Important {2}", Clip, Volume, Important);
		}
	}
}
