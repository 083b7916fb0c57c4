/*
 * Manages game audio through pooled Unity AudioSources split into three channels: one-shot UI
 * sounds, throttled sound effects, and music that is either streamed or played from clips. Each
 * channel's mute flag and volume persist in PlayerPrefs and are read back in the constructor,
 * which also builds the source pool on a new "Audio" GameObject. Effect and music sources are
 * recorded with their unscaled volume in watch collections, so a later channel volume change can
 * rescale them. The host must call LateUpdate every frame, because queued single UI sounds and
 * pause requests take effect only there.
 */
using System;
using System.Collections.Generic;
using Common.Nexus;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Unity.Sounds {
    public class AudioEngine {
        /// <summary>
        /// Clips registered by name through AddAudioClip, looked up by PlayUi(string).
        /// </summary>
        private readonly Dictionary<string, AudioClip> _audioClips;
        /// <summary>
        /// Effect sources paired with their unscaled volume, which UpdateWatches multiplies by
        /// EffectsVolume. It is a list, so AddEffectWatch removes any old entry for a source before
        /// adding a new one.
        /// </summary>
        private readonly List<KeyValuePair<AudioSource, float>> _effectsWatch;
        /// <summary>
        /// PlayerPrefs keys. The Off keys hold 1 or 0; the Volume keys hold (1 - volume) * 1000
        /// rounded, so a missing key reads as full volume.
        /// </summary>
        private const string MusicOffKey = "MusicOff";
        private const string MusicVolumeKey = "MusicVolume";
        private const string EffectsOffKey = "EffectsOff";
        private const string EffectsVolumeKey = "EffectsVolume";
        private const string UiOffKey = "UiSoundOff";
        private const string UiVolumeKey = "UiVolume";

        private AudioSource _uiAudioSource;
        private SoundFade _soundFade;
        private AudioSource _currentMusicAudioSource;

        private bool _musicMute;
        private bool _effectsMute;
        private bool _uiMute;

        private float _musicVolume;
        private float _effectsVolume;
        private float _uiVolume;

        /// <summary>
        /// _soundPause mirrors AudioListener.pause, while _soundPauseToSet is the requested value
        /// that LateUpdate applies.
        /// </summary>
        private bool _soundPause;
        private bool _soundPauseToSet;

        /// <summary>
        /// Defaults that SetDefaultSource applies to each source created afterwards;
        /// SetDefaultAudioSourceEffect changes them.
        /// </summary>
        private float _defMinDistance = 1f;
        private float _defMaxDistance = 100f;
        private float _defDopplerLevel;
        private float _defVolume = 1f;
        private float _defPitch = 1f;
        private AudioRolloffMode _defRolloffMode = AudioRolloffMode.Linear;

        /// <summary>
        /// UI clip queued by PlayUiSingle and played once in the next LateUpdate; a later call
        /// before then replaces it.
        /// </summary>
        private AudioClip _single;
        private float _singleVolume;

        /// <summary>
        /// Last accepted start time (Time.time) per clip name, used by PlayUiIfNotPlaying and
        /// CanPlayEffect respectively.
        /// </summary>
        private readonly Dictionary<string, float> _uiByStartTime = new Dictionary<string, float>();
        private readonly Dictionary<string, float> _effectsByStartTime = new Dictionary<string, float>();
        /// <summary>
        /// Scratch map, cleared and refilled on each GetEffectAudioSource call.
        /// </summary>
        private readonly Dictionary<string, int> _playingSoundsDic = new Dictionary<string, int>();
        /// <summary>
        /// Effect pool: the first _initialSourcesNum entries are fixed, and later ones are added on
        /// demand up to _maxSourcesNum. Indices are the ids that PlayEffect returns.
        /// </summary>
        private readonly List<AudioSource> _effectSources = new List<AudioSource>();
        /// <summary>
        /// Indices 0 to 2 are the sky, land and environment sources; later entries serve
        /// PlayMusic(AudioClip).
        /// </summary>
        private readonly List<AudioSource> _musicSources = new List<AudioSource>();
        /// <summary>
        /// URL last assigned to each environment source, so PlayMusicFromUrl can skip a track that
        /// is already set.
        /// </summary>
        private readonly Dictionary<AudioSource, string> _playingMusic = new Dictionary<AudioSource, string>();
        /// <summary>
        /// Unscaled volume per music source; MusicVolume changes rescale these entries.
        /// </summary>
        private readonly Dictionary<AudioSource, float> _musicWatch = new Dictionary<AudioSource, float>();
        private readonly bool _enabled;
        private GameObject _sourcesUnityObject;
        private EnvironmentSoundsPreset _currentSoundsPreset;
        private bool _playEnvironmentLastTime;
        public int MaximumSameEffectsPerSecond = 3;
        private const int EnvironmentSourcesNum = 3;
        private readonly int _initialSourcesNum;
        private readonly int _maxSourcesNum;
        private readonly int _maxSameEffectSounds;
        /// <summary>
        /// Seconds within which CanPlayEffect refuses a second play of the same effect name.
        /// </summary>
        private const float MaxTimeForSkipSameSound = 0.03f;
        private readonly bool _storeMusic;

        /// <summary>
        /// muteAtStart forces all three channels muted without writing PlayerPrefs. Volumes decode
        /// the stored int, so a stored 250 gives 1 - 250 / 1000 = 0.75. The sources are created
        /// immediately.
        /// </summary>
        public AudioEngine(int initialSourcesNum, int maxSourcesNum, int maxSameSounds, bool muteAtStart, bool enabled, bool storeMusic = false, bool defaultMusicMute = true, bool defaultSoundsMute = false) {
            _audioClips = new Dictionary<string, AudioClip>();
            _effectsWatch = new List<KeyValuePair<AudioSource, float>>();
            _musicMute = muteAtStart || GetStorableInt(MusicOffKey, defaultMusicMute ? 1 : 0) != 0;
            _effectsMute = muteAtStart || GetStorableInt(EffectsOffKey, defaultSoundsMute ? 1 : 0) != 0;
            _uiMute = muteAtStart || GetStorableInt(UiOffKey, defaultSoundsMute ? 1 : 0) != 0;
            _musicVolume = 1 - GetStorableInt(MusicVolumeKey, 0) / 1000f;
            _effectsVolume = 1 - GetStorableInt(EffectsVolumeKey, 0) / 1000f;
            _uiVolume = 1 - GetStorableInt(UiVolumeKey, 0) / 1000f;
            _enabled = enabled;
            _storeMusic = storeMusic;
            _initialSourcesNum = initialSourcesNum;
            _maxSourcesNum = maxSourcesNum;
            _maxSameEffectSounds = maxSameSounds;
            CreateSources();
        }

        /// <summary>
        /// Reads true whenever the engine is disabled. Setting stores the flag every time, re-mutes
        /// music sources that hold a clip, and then either stops the environment tracks or replays
        /// the last preset stored by PlayEnvironmentMusic.
        /// </summary>
        public bool MusicMute {
            get { return !_enabled || _musicMute; }
            set {
                _musicMute = value;
                SetStorableInt(MusicOffKey, value ? 1 : 0);
                foreach (AudioSource source in _musicSources) {
                    UpdateSound(source, MusicMute);
                }
                if (value) {
                    StopEnvironmentMusic();
                } else if (_currentSoundsPreset != null) {
                    PlayEnvironmentMusic(_currentSoundsPreset, _playEnvironmentLastTime);
                }
            }
        }

        /// <summary>
        /// ChangeVolume stores the value but rescales only effects, so this loop rescales music
        /// sources by their watched base volume; for example, a base of 0.8 at volume 0.5 gives
        /// 0.4.
        /// </summary>
        public float MusicVolume {
            get { return _musicVolume; }
            set {
                ChangeVolume(value, ref _musicVolume, MusicVolumeKey);
                foreach (KeyValuePair<AudioSource, float> pair in _musicWatch) {
                    if (pair.Key != null && pair.Key.clip != null) {
                        pair.Key.volume = pair.Value * MusicVolume;
                    }
                }
            }
        }

        /// <summary>
        /// Like the other mute setters, a real change is stored, and UpdateSounds re-applies mute
        /// to every pooled effect and music source that holds a clip.
        /// </summary>
        public bool EffectsMute {
            get { return !_enabled || _effectsMute; }
            set { ChangeMute(value, ref _effectsMute, EffectsOffKey); }
        }

        public float EffectsVolume {
            get { return _effectsVolume; }
            set { ChangeVolume(value, ref _effectsVolume, EffectsVolumeKey); }
        }

        public bool UiMute {
            get { return !_enabled || _uiMute; }
            set { ChangeMute(value, ref _uiMute, UiOffKey); }
        }

        /// <summary>
        /// No source is rescaled here; PlayUi multiplies UiVolume into each one-shot.
        /// </summary>
        public float UiVolume {
            get { return _uiVolume; }
            set { ChangeVolume(value, ref _uiVolume, UiVolumeKey); }
        }

        /// <summary>
        /// Setting only records a request, and AudioListener.pause changes in the next LateUpdate,
        /// so the getter lags until then.
        /// </summary>
        public bool SoundPause {
            get { return _soundPause; }
            set { _soundPauseToSet = value; }
        }

        /// <summary>
        /// Name of the clip on the source chosen by the last PlayMusic(AudioClip) call, reported
        /// only while it plays; environment tracks are never reported.
        /// </summary>
        public string MusicPlaying {
            get {
                return _currentMusicAudioSource != null && _currentMusicAudioSource.clip != null &&
                       _currentMusicAudioSource.isPlaying
                    ? _currentMusicAudioSource.clip.name
                    : null;
            }
        }

        public bool Enabled {
            get { return _enabled; }
        }

        /// <summary>
        /// Looks up a clip registered with AddAudioClip; an unknown name only logs a warning.
        /// </summary>
        public void PlayUi(string effectName, float volume = 1f) {
            AudioClip sound;
            if (_audioClips.TryGetValue(effectName, out sound)) {
                PlayUi(sound, volume);
            } else {
                Debug.LogWarning("Undefined audio clip=" + effectName);
            }
        }

        /// <summary>
        /// Plays nothing when UI is muted or when volume times UiVolume is 0.01 or less.
        /// PlayOneShot lets UI sounds overlap on the single shared source, which is created on
        /// first use.
        /// </summary>
        public void PlayUi(AudioClip snd, float volume = 1f) {
            var realVolume = volume * UiVolume;
            if (snd != null && (realVolume > 0.01f && !UiMute)) {
                var audioSource = UiAudioSource;
                if (audioSource != null) {
                    audioSource.PlayOneShot(snd, realVolume);
                }
            }
        }

        /// <summary>
        /// Only the last clip queued before LateUpdate plays; a null clip leaves the queue
        /// unchanged.
        /// </summary>
        public void PlayUiSingle(AudioClip snd, float volume = 1f) {
            if (snd == null) {
                return;
            }
            _single = snd;
            _singleVolume = volume;
        }

        /// <summary>
        /// Skips the clip while an earlier accepted play of the same name could still be running:
        /// if it started at 10 s with length 2 s, calls before 12 s are ignored. The start time is
        /// recorded even if PlayUi then plays nothing because of mute or volume.
        /// </summary>
        public void PlayUiIfNotPlaying(AudioClip snd, float volume = 1f) {
            if (snd == null) {
                return;
            }
            var name = snd.name;
            if (_uiByStartTime.ContainsKey(name)) {
                if (_uiByStartTime[name] + snd.length > Time.time) {
                    return;
                }
            }
            PlayUi(snd, volume);
            _uiByStartTime[name] = Time.time;
        }

        public bool HasSingle() {
            return _single != null;
        }

        /// <summary>
        /// Plays the queued single UI clip, then copies a pending pause request into the global
        /// AudioListener.pause.
        /// </summary>
        public void LateUpdate() {
            if (_single != null) {
                PlayUi(_single, _singleVolume);
                _single = null;
            }
            if (_soundPauseToSet != _soundPause) {
                AudioListener.pause = _soundPause = _soundPauseToSet;
            }
        }

        /// <summary>
        /// Uses the AudioSource on the given object, adding a 3D source with the default settings
        /// if it has none.
        /// </summary>
        public void PlayEffect(GameObject obj, AudioClip snd, bool loop, float volume = 1f) {
            PlayEffect(GetEffectAudioSource(obj), snd, loop, volume);
        }

        /// <summary>
        /// checkIfLimitExceeded lets the caller skip the CanPlayEffect throttle. AddEffectWatch
        /// runs before Play so the source starts at volume times EffectsVolume with the current
        /// effects mute.
        /// </summary>
        public void PlayEffect(AudioSource audioSource, AudioClip snd, bool loop, float volume = 1f, bool checkIfLimitExceeded = true) {
            if (snd == null) {
                Debug.LogWarning("Play null effect at " + audioSource.gameObject, audioSource.gameObject);
                return;
            }
            if (audioSource == null) {
                Debug.LogWarning("Trying to play sound {0} on null source", snd);
                return;
            }
            if (checkIfLimitExceeded && !CanPlayEffect(snd.name)) {
                return;
            }
            audioSource.loop = loop;
            audioSource.clip = snd;
            AddEffectWatch(audioSource, volume);
            audioSource.Play();
        }

        /// <summary>
        /// Picks a pooled source and returns its index for StopSoundEffect, or -1 when effects are
        /// muted, volume is below 0.01 or no source is available. Setting important, or turning off
        /// the limit check, lets GetEffectAudioSource grow the pool instead of reusing a busy
        /// source.
        /// </summary>
        public int PlayEffect(AudioClip sound, float volume, bool important = false, bool loop = false, bool checkIfLimitExceeded = true) {
            if (EffectsMute || volume < 0.01f) {
                return -1;
            }
            int sourceId;
            var source = GetEffectAudioSource(sound.name, important || !checkIfLimitExceeded, out sourceId);
            if (source != null) {
                PlayEffect(source, sound, loop, volume, checkIfLimitExceeded);
            }
            return sourceId;
        }

        /// <summary>
        /// Stops only if the indexed source still holds the same clip, so an id whose source was
        /// reused for another sound does nothing.
        /// </summary>
        public void StopSoundEffect(AudioClip clip, int sourceId) {
            if (sourceId >= 0 && sourceId < _effectSources.Count && _effectSources[sourceId] != null && _effectSources[sourceId].clip == clip) {
                _effectSources[sourceId].Stop();
            }
        }

        /// <summary>
        /// Affects only pooled effect sources that hold a clip, not per-object sources from
        /// PlayEffect(GameObject, ...).
        /// </summary>
        public void SetPauseAllSoundEffects(bool toPause) {
            foreach (AudioSource audioSource in _effectSources) {
                if (audioSource.clip != null) {
                    if (toPause) {
                        audioSource.Pause();
                    } else {
                        audioSource.UnPause();
                    }
                }
            }
        }

        public void StopAllSoundEffects() {
            foreach (AudioSource audioSource in _effectSources) {
                if (audioSource.clip != null) {
                    audioSource.Stop();
                }
            }
        }

        /// <summary>
        /// Cancels any pending download first. The preset and flag are stored even while music is
        /// muted, so unmuting through MusicMute replays them. With playEnvironment false the
        /// environment source is left as it was, and a null preset stops all three tracks.
        /// </summary>
        public void PlayEnvironmentMusic(EnvironmentSoundsPreset preset, bool playEnvironment) {
            if (SoundFade != null) {
                SoundFade.StopDownloadMusic();
            }
            if (!MusicMute) {
                if (preset == null) {
                    StopEnvironmentMusic();
                } else {
                    PlayMusicFromUrl(SkySoundSource, GetStreamingMusicPath(preset.SkySoundPath));
                    PlayMusicFromUrl(LandSoundSource, GetStreamingMusicPath(preset.LandSoundPath));
                    if (playEnvironment) {
                        PlayMusicFromUrl(EnvironmentSource, GetStreamingMusicPath(preset.EnvironmentMusicPath));
                    }
                }
            }
            _currentSoundsPreset = preset;
            _playEnvironmentLastTime = playEnvironment;
        }

        public void StopEnvironmentMusic() {
            StopMusic(SkySoundSource);
            StopMusic(LandSoundSource);
            StopMusic(EnvironmentSource);
        }

        /// <summary>
        /// Records each base volume in _musicWatch so later MusicVolume changes rescale it, then
        /// applies the scaled volume and the current music mute.
        /// </summary>
        public void UpdateEnvironmentMusic(float skySoundVolume, float landSoundVolume, float enviromentVolume) {
            _musicWatch[SkySoundSource] = skySoundVolume;
            _musicWatch[LandSoundSource] = landSoundVolume;
            _musicWatch[EnvironmentSource] = enviromentVolume;
            UpdateAudioSourceSettings(SkySoundSource, skySoundVolume, MusicMute, MusicVolume);
            UpdateAudioSourceSettings(LandSoundSource, landSoundVolume, MusicMute, MusicVolume);
            UpdateAudioSourceSettings(EnvironmentSource, enviromentVolume, MusicMute, MusicVolume);
        }

        public void UpdateAudioSourceSettings(AudioSource audioSource, float originalVolume, bool muted, float volume) {
            if (audioSource != null) {
                audioSource.mute = muted;
                audioSource.volume = originalVolume * volume;
            }
        }

        /// <summary>
        /// These indices depend on CreateSources adding these three music sources before any other.
        /// </summary>
        private AudioSource SkySoundSource {
            get { return _musicSources[0]; }
        }

        private AudioSource LandSoundSource {
            get { return _musicSources[1]; }
        }

        private AudioSource EnvironmentSource {
            get { return _musicSources[2]; }
        }

        /// <summary>
        /// Drops any earlier entry for the same source and any destroyed sources, then applies
        /// originalVolume times EffectsVolume and the effects mute.
        /// </summary>
        public void AddEffectWatch(AudioSource audioSource, float originalVolume = 1f) {
            if (audioSource != null) {
                RemoveEffectWatch(audioSource);
                _effectsWatch.Add(new KeyValuePair<AudioSource, float>(audioSource, originalVolume));
                UpdateAudioSourceSettings(audioSource, originalVolume, EffectsMute, EffectsVolume);
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift entries that have not been visited yet.
        /// </summary>
        public void RemoveEffectWatch(AudioSource audioSource) {
            var i = _effectsWatch.Count;
            while (i-- > 0) {
                var pair = _effectsWatch[i];
                var source = pair.Key;
                if (source == null || source == audioSource) {
                    _effectsWatch.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Refuses when effects are muted, when the scaled volume is at most 0.01, or when the same
        /// name was accepted less than 0.03 s ago: if accepted at 5.00, a call at 5.02 fails and
        /// one at 5.04 passes. Only accepted calls update the start time.
        /// </summary>
        public bool CanPlayEffect(string sndName, float volume = 1f) {
            if (EffectsMute || volume * EffectsVolume <= 0.01f) {
                return false;
            }
            var time = Time.time;
            float lastTime;
            if (_effectsByStartTime.TryGetValue(sndName, out lastTime)) {
                if (lastTime + MaxTimeForSkipSameSound > time) {
                    return false;
                }
            }
            _effectsByStartTime[sndName] = time;
            return true;
        }

        /// <summary>
        /// Only sources created after this call pick up the new values.
        /// </summary>
        public void SetDefaultAudioSourceEffect(float minDistance, float maxDistance, AudioRolloffMode rolloffMode = AudioRolloffMode.Linear, float volume = 1f, float pitch = 1f, float dopplerLevel = 0f) {
            _defMinDistance = minDistance;
            _defMaxDistance = maxDistance;
            _defRolloffMode = rolloffMode;
            _defVolume = volume;
            _defPitch = pitch;
            _defDopplerLevel = dopplerLevel;
        }

        /// <summary>
        /// Keyed by clip name, so a later clip with the same name replaces the earlier one.
        /// </summary>
        public void AddAudioClip(AudioClip snd) {
            if (snd != null) {
                _audioClips[snd.name] = snd;
            }
        }

        public void AddAudioClips(AudioClip[] audioClips) {
            if (audioClips != null) {
                foreach (AudioClip audioClip in audioClips) {
                    AddAudioClip(audioClip);
                }
            }
        }

        /// <summary>
        /// Does nothing when no AudioListener could be found to host SoundFade.
        /// </summary>
        public void DoFade(AudioSource audioSource, float toVolume, float duration) {
            var soundFade = SoundFade;
            if (soundFade != null) {
                soundFade.AddFade(audioSource, toVolume, duration);
            }
        }

        /// <summary>
        /// Hands the URL and _storeMusic to SoundFade.DownloadMusic with a callback that plays the
        /// received clip on source; nothing happens when SoundFade cannot be created.
        /// </summary>
        public void PlayMusic(AudioSource source, string fullUrl, bool loop, float crossfade = 0f) {
            var soundFade = SoundFade;
            if (soundFade != null) {
                soundFade.DownloadMusic(fullUrl, _storeMusic, clip => PlayMusic(source, clip, loop, crossfade));
            }
        }
        /// <summary>
        /// With a crossfade, the previous source fades out and leaves _musicWatch so MusicVolume
        /// changes do not raise it again; its clip stays set, so GetMusicAudioSource will not reuse
        /// it. Without a crossfade, the previous source is stopped with a null clip, which frees it
        /// for reuse.
        /// </summary>
        public void PlayMusic(AudioClip snd, bool loop, float crossfade = 0f) {
            if (_currentMusicAudioSource != null) {
                if (crossfade > 0f) {
                    DoFade(_currentMusicAudioSource, 0f, crossfade);
                    _musicWatch.Remove(_currentMusicAudioSource);
                } else {
                    PlayMusic(_currentMusicAudioSource, (AudioClip)null, false);
                }
            }
            _currentMusicAudioSource = GetMusicAudioSource();
            PlayMusic(_currentMusicAudioSource, snd, loop, crossfade);
        }

        /// <summary>
        /// Stops the source and assigns the clip even when it is null, which is how a pool source
        /// is marked free.
        /// </summary>
        public void PlayMusic(AudioSource source, AudioClip snd, bool loop, float crossfade = 0f) {
            if (source == null) {
                return;
            }
            source.Stop();
            source.loop = loop;
            source.mute = MusicMute;
            source.clip = snd;
            if (snd == null) {
                return;
            }
            // Keeps the watched base volume if the source still sits at base times MusicVolume;
            // otherwise the current source volume becomes the new base. With base 0.8 and
            // MusicVolume 0.5, a source at 0.4 keeps base 0.8, but one changed to 0.6 gets base
            // 0.6 and plays at 0.3.
            float volume;
            if (!_musicWatch.TryGetValue(source, out volume) || !Mathf.Approximately(source.volume, volume * MusicVolume)) {
                volume = source.volume;
            }
            _musicWatch[source] = volume;
            if (crossfade > 0f) {
                // With a crossfade the source starts silent and fades to its unscaled volume times
                // MusicVolume; without one that scaling is applied at once.
                source.volume = 0f;
                DoFade(source, volume * MusicVolume, crossfade);
            } else {
                source.volume = volume * MusicVolume;
            }
            source.Play();
        }

        /// <summary>
        /// A crossfade only fades to zero, leaving the clip and _playingMusic unchanged. An
        /// immediate stop clears the clip, resets the recorded URL to null so the same URL will
        /// load again, and destroys the clip unless music is stored.
        /// </summary>
        public void StopMusic(AudioSource source, float crossfade = 0f) {
            if (source == null) {
                return;
            }
            if (crossfade > 0f) {
                DoFade(source, 0f, crossfade);
            } else {
                source.Stop();
                var sourceClip = source.clip;
                source.clip = null;
                if (_playingMusic.ContainsKey(source)) {
                    _playingMusic[source] = null;
                }
                if (!_storeMusic && sourceClip != null) {
                    Object.Destroy(sourceClip);
                }
            }
        }

        /// <summary>
        /// All persistence of mute flags and volumes goes through these two PlayerPrefs wrappers.
        /// </summary>
        protected int GetStorableInt(string key, int defaultValue = 0) {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        protected void SetStorableInt(string key, int value) {
            PlayerPrefs.SetInt(key, value);
        }

        /// <summary>
        /// Builds a per-platform path under StreamingAssets: mp3 files for iPhone, Android and
        /// WebGL, and ogg otherwise, with a file scheme prefix on iPhone and Windows. Null or empty
        /// names pass through unchanged, and PlayMusicFromUrl treats them as no track.
        /// </summary>
        private static string GetStreamingMusicPath(string musicFileName) {
            if (string.IsNullOrEmpty(musicFileName)) {
                return musicFileName;
            }
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                    return "file://" + Application.streamingAssetsPath + "/Music/mp3/" + musicFileName + ".mp3";
                case RuntimePlatform.Android:
                case RuntimePlatform.WebGLPlayer:
                    return Application.streamingAssetsPath + "/Music/mp3/" + musicFileName + ".mp3";
                case RuntimePlatform.WindowsPlayer:
                    return "file:///" + Application.streamingAssetsPath + "/Music/ogg/" + musicFileName + ".ogg";
                default:
                    Debug.LogWarningFormat("Unexpected platform to get streaming music path: {0}", Application.platform);
                    return Application.streamingAssetsPath + "/Music/ogg/" + musicFileName + ".ogg";
            }
        }

        /// <summary>
        /// Restarts only when the URL differs from the one recorded for the source. The source is
        /// stopped and the URL recorded even when the URL is empty, which leaves the source silent.
        /// </summary>
        private void PlayMusicFromUrl(AudioSource source, string fullUrl) {
            if (source != null) {
                string oldUrl;
                if (!_playingMusic.TryGetValue(source, out oldUrl) || oldUrl != fullUrl) {
                    StopMusic(source);
                    _playingMusic[source] = fullUrl;
                    if (!string.IsNullOrEmpty(fullUrl)) {
                        PlayMusic(source, fullUrl, true);
                    }
                }
            }
        }

        /// <summary>
        /// Values below 0.001 snap to 0, and changes of 0.001 or less are ignored. Setting 0.75
        /// stores round(0.25 * 1000) = 250.
        /// </summary>
        private void ChangeVolume(float value, ref float variable, string storableKey) {
            if (value < 0.001f) {
                value = 0f;
            }
            if (Math.Abs(value - variable) > 0.001f) {
                variable = value;
                SetStorableInt(storableKey, Mathf.RoundToInt((1f - value) * 1000f));
                UpdateWatches();
            }
        }

        /// <summary>
        /// Writes to storage and refreshes sources only when the flag actually changes.
        /// </summary>
        private void ChangeMute(bool value, ref bool variable, string storableKey) {
            if (value != variable) {
                variable = value;
                SetStorableInt(storableKey, value ? 1 : 0);
                UpdateSounds();
            }
        }

        /// <summary>
        /// Prefers the main camera's listener, then the first enabled listener on an active object,
        /// then adds one to the main camera. Returns null with a warning only when none exists and
        /// there is no main camera.
        /// </summary>
        private static AudioListener FindMainAudioListener() {
            AudioListener listener = null;
            var cam = Camera.main;
            if (cam != null) {
                listener = cam.GetComponent<AudioListener>();
            }
            if (listener == null) {
                var audioListeners = Object.FindObjectsOfType<AudioListener>();
                if (audioListeners != null) {
                    for (int i = 0; i < audioListeners.Length; i++) {
                        if (audioListeners[i].enabled && audioListeners[i].gameObject.activeInHierarchy) {
                            listener = audioListeners[i];
                            break;
                        }
                    }
                }
            }
            if (listener == null) {
                if (cam != null) {
                    listener = cam.gameObject.AddComponent<AudioListener>();
                } else {
                    Debug.LogWarning("Undefined main camera");
                }
            }
            return listener;
        }

        /// <summary>
        /// Created lazily on the listener's object, and created again if destroyed. It is 2D and
        /// ignores AudioListener.pause, so UI sounds keep playing while game sound is paused.
        /// </summary>
        private AudioSource UiAudioSource {
            get {
                if (_uiAudioSource == null) {
                    var listener = FindMainAudioListener();
                    if (listener != null) {
                        _uiAudioSource = listener.gameObject.AddComponent<AudioSource>();
                        _uiAudioSource.spatialBlend = 0f;
                        _uiAudioSource.dopplerLevel = 0f;
                        _uiAudioSource.ignoreListenerPause = true;
                    }
                }
                return _uiAudioSource;
            }
        }

        /// <summary>
        /// Added lazily to the listener's object, and re-added if that component is destroyed.
        /// </summary>
        private SoundFade SoundFade {
            get {
                if (_soundFade == null) {
                    var listener = FindMainAudioListener();
                    if (listener != null) {
                        _soundFade = listener.gameObject.AddComponent<SoundFade>();
                    }
                }
                return _soundFade;
            }
        }

        /// <summary>
        /// Starts at index 3 to skip the environment sources, removes destroyed entries, and reuses
        /// the first source without a clip; otherwise it adds a new 2D source.
        /// </summary>
        private AudioSource GetMusicAudioSource() {
            for (var musicSourcesNum = 3; musicSourcesNum < _musicSources.Count; musicSourcesNum++) {
                var source = _musicSources[musicSourcesNum];
                if (source == null) {
                    _musicSources.RemoveAt(musicSourcesNum);
                    musicSourcesNum--;
                } else if (source.clip == null) {
                    return source;
                }
            }
            var newSource = InitAudioSource();
            newSource.spatialBlend = 0f;
            newSource.dopplerLevel = 0f;
            _musicSources.Add(newSource);
            return newSource;
        }

        /// <summary>
        /// playOnAwake is turned off so new sources stay silent until they are played.
        /// </summary>
        private void SetDefaultSource(AudioSource audioSource, float spatialBlend) {
            audioSource.rolloffMode = _defRolloffMode;
            audioSource.maxDistance = _defMaxDistance;
            audioSource.minDistance = _defMinDistance;
            audioSource.dopplerLevel = _defDopplerLevel;
            audioSource.pitch = _defPitch;
            audioSource.volume = _defVolume;
            audioSource.spatialBlend = spatialBlend;
            audioSource.playOnAwake = false;
        }

        private AudioSource InitAudioSource() {
            var audioSource = _sourcesUnityObject.AddComponent<AudioSource>();
            SetDefaultSource(audioSource, 0f);
            return audioSource;
        }

        /// <summary>
        /// Effect sources are added first, then exactly three music sources, which the Sky, Land
        /// and Environment properties read by index.
        /// </summary>
        private void CreateSources() {
            _sourcesUnityObject = new GameObject("Audio");
            for (var i = 0; i < _initialSourcesNum; i++) {
                _effectSources.Add(InitAudioSource());
            }
            for (var i = 0; i < EnvironmentSourcesNum; i++) {
                _musicSources.Add(InitAudioSource());
            }
        }

        /// <summary>
        /// Returns the first idle fixed source. While scanning busy fixed sources, it tallies each
        /// clip name with Increase and remembers the first source at which a name passes
        /// _maxSameEffectSounds; with a limit of 2 and one clip playing on sources 0, 1 and 2,
        /// index 2 is chosen.
        /// </summary>
        private AudioSource GetEffectAudioSource(string soundName, bool createIfNotFound, out int sourceId) {
            if (_effectSources == null || _effectSources.Count < _initialSourcesNum) {
                Debug.LogWarningFormat("Audio sources for effects was not initialized");
                sourceId = -1;
                return null;
            }
            _playingSoundsDic.Clear();
            var minSameSoundsCount = int.MaxValue;
            var minSameSoundsSourceId = -1;
            for (var i = 0; i < _initialSourcesNum; i++) {
                if (_effectSources[i].clip == null || !_effectSources[i].isPlaying) {
                    sourceId = i;
                    return _effectSources[i];
                }
                var c = _playingSoundsDic.Increase(_effectSources[i].clip.name);
                if (c > _maxSameEffectSounds && c < minSameSoundsCount) {
                    minSameSoundsCount = c;
                    minSameSoundsSourceId = i;
                }
            }
            // When the pool may not grow and the sound already plays on a fixed source, the caller
            // gets the remembered over-limit source, which may hold a different clip, or null when
            // no name is over the limit.
            if (!createIfNotFound && _playingSoundsDic.ContainsKey(soundName)) {
                sourceId = minSameSoundsSourceId;
                return sourceId >= 0 ? _effectSources[sourceId] : null;
            }
            // Extra sources count as free when they are not playing, even if a clip is still
            // assigned.
            for (var i = _initialSourcesNum; i < _effectSources.Count; i++) {
                if (!_effectSources[i].isPlaying) {
                    sourceId = i;
                    return _effectSources[i];
                }
            }
            // At the cap nothing is created and the id is -1.
            if (_effectSources.Count >= _maxSourcesNum) {
                sourceId = -1;
                return null;
            }
            var audioSource = InitAudioSource();
            _effectSources.Add(audioSource);
            sourceId = _effectSources.Count - 1;
            return audioSource;
        }

        private AudioSource GetEffectAudioSource(GameObject obj) {
            var source = obj.GetComponent<AudioSource>();
            if (source == null) {
                source = obj.AddComponent<AudioSource>();
                SetDefaultSource(source, 1f);
            }
            return source;
        }

        /// <summary>
        /// Only sources that hold a clip are touched.
        /// </summary>
        private static void UpdateSound(AudioSource source, bool muted) {
            if (source != null && source.clip != null && source.mute != muted) {
                source.mute = muted;
            }
        }

        /// <summary>
        /// Re-reads the listener pause state, then applies the channel mute to every pool source.
        /// </summary>
        private void UpdateSounds() {
            _soundPause = AudioListener.pause;
            foreach (AudioSource source in _effectSources) {
                UpdateSound(source, EffectsMute);
            }
            foreach (AudioSource source in _musicSources) {
                UpdateSound(source, MusicMute);
            }
        }

        /// <summary>
        /// Rescales effect sources only. Destroyed or clipless entries are skipped but stay in the
        /// list until RemoveEffectWatch clears them.
        /// </summary>
        private void UpdateWatches() {
            foreach (KeyValuePair<AudioSource, float> pair in _effectsWatch) {
                if (pair.Key != null && pair.Key.clip != null) {
                    pair.Key.volume = pair.Value * EffectsVolume;
                }
            }
        }
    }
}
