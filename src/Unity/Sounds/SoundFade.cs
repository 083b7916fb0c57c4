/*
 * Runs timed volume fades on AudioSources and downloads music clips over WWW, optionally caching
 * them by URL. AddFade records the source's current volume and start time, and Update, run by
 * Unity each frame, interpolates every pending fade until it finishes or its source is destroyed.
 * DownloadMusic starts a coroutine that hands a cached or freshly loaded clip to onReady.
 * StopDownloadMusic stops every coroutine on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Sounds
{
	public class SoundFade : MonoBehaviour
	{
		private readonly List<Fading> _fadings = new List<Fading>();
		/// <summary>
		/// Filled only when a download with store true yields a non-null clip; nothing here removes
		/// entries.
		/// </summary>
		private readonly Dictionary<string, AudioClip> _musicClips = new Dictionary<string, AudioClip>();

		private struct Fading
		{
			public AudioSource Source;
			public float FromVolume;
			public float ToVolume;
			public float StartTime;
			public float Duration;
		}

		public void AddFade(AudioSource audioSource, float toVolume, float duration)
		{
			// FromVolume is read now, so the fade starts from whatever volume the source has at
			// the call.
			_fadings.Add(new Fading
			{
				Source = audioSource,
				StartTime = Time.time,
				Duration = duration,
				FromVolume = audioSource.volume,
				ToVolume = toVolume
			});
		}

		public void StopDownloadMusic()
		{
			StopAllCoroutines();
		}

		public void DownloadMusic(string url, bool store, Action<AudioClip> onReady)
		{
			StartCoroutine(DoDownloadMusic(url, store, onReady));
		}

		public void Update()
		{
			int count = _fadings.Count;
			var time = Time.time;
			// Walks backwards so RemoveAt never shifts an entry that is still to be visited.
			while (count-- > 0)
			{
				var fade = _fadings[count];
				// Fraction of the duration elapsed: with StartTime 10 and Duration 2, at time 11
				// the ratio is 0.5 and the volume is halfway.
				var ratio = (time - fade.StartTime) / fade.Duration;
				// A destroyed source drops the fade without being touched; a finished one is set
				// exactly to ToVolume before removal.
				if (ratio >= 1 || fade.Source == null)
				{
					if (fade.Source != null)
					{
						fade.Source.volume = fade.ToVolume;
					}
					_fadings.RemoveAt(count);
				}
				else
				{
					fade.Source.volume = Mathf.Lerp(fade.FromVolume, fade.ToVolume, ratio);
				}
			}
		}

		private IEnumerator DoDownloadMusic(string url, bool store, Action<AudioClip> onReady)
		{
			AudioClip clip;
			// A cache hit skips the download and goes straight to onReady.
			if (!store || !_musicClips.TryGetValue(url, out clip))
			{
				var www = new WWW(url);

				// See http://docs.unity3d.com/ScriptReference/WWW-audioClip.html for details.
				yield return null;
				if (Application.isEditor || Application.platform == RuntimePlatform.WebGLPlayer)
				{
					yield return www;
					if (!string.IsNullOrEmpty(www.error))
					{
						bool success;
						// Only this error text earns one retry after 5 seconds; any other error,
						// or a failed retry, ends without calling onReady.
						if (www.error == "Failed downloading")
						{
							yield return new WaitForSeconds(5);
							www = new WWW(url);
							yield return null;
							yield return www;
							success = string.IsNullOrEmpty(www.error);
						}
						else
						{
							success = false;
						}
						if (!success)
						{
							Debug.LogWarningFormat("Error on music download, url {0}, error {1}", url, www.error);
							yield break;							
						}
					}
					try
					{
						clip = www.GetAudioClip();
					}
					catch (Exception ex)
					{
						// The null clip is still passed to onReady but never cached.
						Debug.LogErrorFormat("Exception on getting audio from www: {0}", ex);
						clip = null;
					}
				}
				else
				{
					Debug.LogFormat("start load music on {0}, time {1}", url, Time.time);
					yield return www;
					Debug.LogFormat("music on {0} loaded, time {1}", url, Time.time);

					try
					{
						clip = www.GetAudioClip(false, true);
					}
					catch (Exception ex)
					{
						Debug.LogErrorFormat("Exception on getting audio url=\"{0}\" from www: {1}", url, ex);
						yield break;
					}
					yield return null;
					// Polls once per frame until the streamed clip leaves the Loading state.
					while (clip != null && clip.loadState == AudioDataLoadState.Loading)
					{
						yield return null;
					}
					if (!string.IsNullOrEmpty(www.error))
					{
						Debug.LogWarningFormat("Error on music download, url {0}, error {1}", url, www.error);
						yield break;
					}
					if (clip == null || clip.loadState != AudioDataLoadState.Loaded)
					{
						Debug.LogWarningFormat("Loaded clip is null or wrong load state, state {0}, url {1}", clip != null ? clip.loadState.ToString() : "null", url);
						yield break;
					}
				}
				if (store && clip != null)
				{
					_musicClips[url] = clip;
				}
			}
			if (onReady != null)
			{
				onReady(clip);				
			}
		}
	}
}
