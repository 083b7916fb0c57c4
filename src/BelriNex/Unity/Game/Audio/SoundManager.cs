/*
 * Owns the game's audio engine, which the constructor creates with source limits chosen by
 * platform and mute defaults from settings. It tracks looping unit movement sounds and spell
 * sounds by id so they can be stopped later. Entries are recorded with the placeholder -2 before
 * the clip loads, and the load callback swaps in the engine's source id only if the entry is still
 * pending. Camera height changes drive UpdateSkyLandSounds, which blends land, sky and effect
 * volumes from the current environment preset. Sound-set and mute changes are forwarded to every
 * collection in the audio links.
 */
using System.Collections.Generic;
using Common.Geometry;
using Common.Nexus;
using BelriNex.Unity.Game.Common;
using Unity.Sounds;
using Unity.Utils;
using UnityEngine;

namespace BelriNex.Unity.Game.Audio
{
    public class SoundManager
    {
        /// <summary>
        /// Key is unit type; each pair is unit id to engine source id, where -2 means the clip is
        /// still loading.
        /// </summary>
        public readonly Dictionary<int, List<KeyValuePair<int, int>>> UnitsSources = new Dictionary<int, List<KeyValuePair<int, int>>>();
        /// <summary>
        /// Spell id to (spell type, source id); -2 means loading is pending and -1 means there is
        /// nothing to stop.
        /// </summary>
        public readonly Dictionary<int, KeyValuePair<int, int>> SpellSources = new Dictionary<int, KeyValuePair<int, int>>();
        /// <summary>
        /// Static, so each new SoundManager replaces the engine seen through this property.
        /// </summary>
        public static AudioEngine AudioEngine { get; private set; }
        public SoundSet CurrentSoundSet { get; private set; }

        private readonly IMovableCamera _camera;
        private EnvironmentSoundsPreset _currentPreset;
        /// <summary>
        /// Last camera distance coefficient, starting at 1; it is reused when a new preset starts
        /// so the volumes match the current height at once.
        /// </summary>
        private float _lastDistCoef = 1;
        private string _lastSceneName = string.Empty;

        public SoundManager(IMovableCamera camera)
        {
            int initialSourcesNum, maxSourcesNum, maxSameSounds;
            SoundSourcesLimits(out initialSourcesNum, out maxSourcesNum, out maxSameSounds);
            // Music is stored only when the system reports at least 1024 MB of memory; music and
            // sound mute start from the saved settings.
            AudioEngine = new AudioEngine(initialSourcesNum, maxSourcesNum, maxSameSounds, muteAtStart: false, enabled: true, storeMusic: SystemInfo.systemMemorySize >= 1024, defaultMusicMute: !SplitUtils.MusicOn(), defaultSoundsMute: !SplitUtils.SoundOn());

            _camera = camera;
            // Each camera height change recomputes the environment and effect volumes.
            _camera.HeightChanged += UpdateSkyLandSounds;
            _currentPreset = null;
            CurrentSoundSet = SoundSet.None;
        }

        private static void SoundSourcesLimits(out int initialSourcesNum, out int maxSourcesNum, out int maxSameSounds)
        {
            // Desktop and editor get 20 initial, 50 maximum and 5 same-clip sources; other
            // platforms get 6, 12 and 3.
            if (Platform.StandaloneWithEditor)
            {
                initialSourcesNum = 20;
                maxSourcesNum = 50;
                maxSameSounds = 5;
            }
            else
            {
                initialSourcesNum = 6;
                maxSourcesNum = 12;
                maxSameSounds = 3;
            }
        }

        public void PlayUnitLaunchSound(int unitId)
        {
            if (AudioEngine != null && !AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Units.LaunchClip(unitId);
                if (clipInfo != null)
                {
                    clipInfo.Load(() =>
                        {
                            AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, important: clipInfo.Important);
                        });
                }
            }
        }

        /// <summary>
        /// Linear search returning the list index, not the source id; with duplicate unit ids the
        /// first match wins.
        /// </summary>
        private bool TryGetUnitEntryId(int unitType, int unitId, out int id)
        {
            if (UnitsSources.ContainsKey(unitType) && UnitsSources[unitType] != null)
            {
                for (int i = 0; i < UnitsSources[unitType].Count; i++)
                {
                    if (UnitsSources[unitType][i].Key == unitId)
                    {
                        id = i;
                        return true;
                    }
                }
            }

            id = -1;
            return false;
        }

        /// <summary>
        /// Every path returns -1; the real source id only lands in UnitsSources. Units off camera
        /// are skipped unless playIfNotVisible is set.
        /// </summary>
        public int PlayUnitMovementSound(int unitType, int unitId, FVector unitPos, bool playIfNotVisible = false)
        {
            if (!_camera.LookAtPos(unitPos) && !playIfNotVisible)
            {
                return -1;
            }

            if (AudioEngine != null && !AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Units.MovementClip(unitType);
                if (clipInfo != null)
                {
                    if (!UnitsSources.ContainsKey(unitType))
                    {
                        UnitsSources.Add(unitType, new List<KeyValuePair<int, int>>());
                    }
                    // The pending entry is added before loading so that a stop during loading
                    // removes it, and the callback then finds nothing to play.
                    UnitsSources[unitType].Add(new KeyValuePair<int, int>(unitId, -2));

                    clipInfo.Load(() =>
                    {
                        int id;
                        // The entry can be gone if StopUnitMovementSound ran before the clip
                        // finished loading.
                        if (TryGetUnitEntryId(unitType, unitId, out id) && id >= 0)
                        {
                            var unitInfo = UnitsSources[unitType][id];
                            // Only a pending entry starts a sound, so an entry that already holds
                            // a source id is never played twice.
                            if (unitInfo.Value == -2)
                            {
                                // A result of -1 means the engine refused the sound because of the
                                // source limit.
                                int result = AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, checkIfLimitExceeded: true);
                                //если превышен лимит ограничения
                                if (result == -1)
                                {
                                    //удаляем юнит из звуковых источников (при этом юнит остается жив)
                                    UnitsSources[unitType][id] = new KeyValuePair<int, int>(unitId, UnitsSources[unitType][0].Value);
                                    // Example: list [(A,5),(B,-2)] and B is refused: slot 1
                                    // becomes (B,5) and index 0 is removed, leaving [(B,5)], so B
                                    // takes over A's source id and A is no longer tracked.
                                    UnitsSources[unitType].RemoveAt(0);
                                }
                                else
                                    UnitsSources[unitType][id] = new KeyValuePair<int, int>(unitId, result);
                            }
                        }
                    }, true);
                }
            }
            return -1;
        }

        /// <summary>
        /// Stops whatever source id is recorded (still -2 if the clip is loading) and removes the
        /// entry, which cancels a pending play.
        /// </summary>
        public void StopUnitMovementSound(int unitType, int unitId)
        {
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                AudioClipInfo clipInfo = Share.PrefabLinks.AudioLinks.Units.MovementClip(unitType);
                int id;
                if (clipInfo != null && TryGetUnitEntryId(unitType, unitId, out id) && id >= 0)
                {
                    AudioEngine.StopSoundEffect(clipInfo.Clip, UnitsSources[unitType][id].Value);
                    UnitsSources[unitType].RemoveAt(id);
                }
            }
        }

        public void StopAllSounds()
        {
            AudioEngine.StopAllSoundEffects();
        }

        /// <summary>
        /// A new scene name stops all effects first; the same scene only pauses or resumes them.
        /// </summary>
        public void PauseAllSounds(string sceneName, bool toPause = true)
        {
            if (_lastSceneName != sceneName)
                StopAllSounds();

            _lastSceneName = sceneName;
            AudioEngine.SetPauseAllSoundEffects(toPause);
        }

        /// <summary>
        /// The death clip plays only when effects are not muted, but the movement loop is stopped
        /// either way.
        /// </summary>
        public void PlayUnitDeathSound(int unitType, int unitId)
        {
            if (AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Units.DeathClip(unitType);
                if (clipInfo != null && !AudioEngine.EffectsMute)
                    clipInfo.Load(() => AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, important: clipInfo.Important));

                StopUnitMovementSound(unitType, unitId);
            }
        }

        /// <summary>
        /// Types 1 to 3 each play a launch effect. Type 2 also starts a tracked, limit-checked copy
        /// of the same clip and returns early, so its entry is not overwritten with -1 below.
        /// </summary>
        public void PlaySpellLaunchSound(int spellType, int spellId)
        {
            switch (spellType)
            {
                case 1:
                    AudioSounds.SpellShellLaunch.PlayEffect(important: true);
                    break;
                case 2:
                    AudioSounds.SpellMedkitLaunch.PlayEffect(important: true);
                    if (AudioEngine != null && !AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
                    {
                        AudioClipInfo clipInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(AudioSounds.SpellMedkitLaunch);
                        if (clipInfo != null)
                        {
                            // Pending marker; the callback plays only while the value is still -2,
                            // so a death call that resets it to -1 first prevents the play.
                            SpellSources[spellId] = new KeyValuePair<int, int>(spellType, -2);
                            clipInfo.Load(() =>
                            {
                                KeyValuePair<int, int> soundInfo;
                                if (SpellSources.TryGetValue(spellId, out soundInfo) && soundInfo.Value == -2)
                                {
                                    int soundId = AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, checkIfLimitExceeded: true);
                                    SpellSources[spellId] = new KeyValuePair<int, int>(spellType, soundId);
                                }
                            });
                            return;
                        }
                    }
                    break;
                case 3:
                    AudioSounds.SpellAoeLaunch.PlayEffect(important: true);
                    break;
                default:
                    Debug.LogWarningFormat("Unexpected id for play spell launch sound: {0}", spellId);
                    break;
            }
            // Recording -1 lets PlaySpellDeathSound recognise the spell even when there is no
            // sound to stop.
            SpellSources[spellId] = new KeyValuePair<int, int>(spellType, -1);
        }

        /// <summary>
        /// Only type 2 has a stoppable sound. The entry is kept with value -1, so a load that is
        /// still pending will not start the sound, and the end effect plays.
        /// </summary>
        public void PlaySpellDeathSound(int spellId)
        {
            if (!SpellSources.ContainsKey(spellId))
            {
                Debug.LogWarningFormat("Trying to play spell death sound for unknown spell");
                return;
            }
            KeyValuePair<int, int> soundInfo = SpellSources[spellId];
            switch (soundInfo.Key)
            {
                case 1:
                    break;
                case 2:
                    if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
                    {
                        AudioClipInfo clipInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(AudioSounds.SpellMedkitLaunch);
                        if (clipInfo != null)
                        {
                            AudioEngine.StopSoundEffect(clipInfo.Clip, soundInfo.Value);
                        }
                    }

                    SpellSources[spellId] = new KeyValuePair<int, int>(soundInfo.Key, -1);
                    AudioSounds.SpellMedkitEnd.PlayEffect();
                    break;
                case 3:
                    break;
                default:
                    Debug.LogWarningFormat("Unexpected id for play spell death sound: {0}", spellId);
                    break;
            }
        }

        public void PlayEnvironmentSounds(EnvironmentSoundsPreset preset, bool forcePlay = false)
        {
            // The same preset object is ignored unless forcePlay is set; after switching, volumes
            // are reapplied at the last camera coefficient.
            if (_currentPreset != preset || forcePlay)
            {
                _currentPreset = preset;
                AudioEngine.PlayEnvironmentMusic(preset, !QuestsUtils.InTutorial());
                UpdateSkyLandSounds(_lastDistCoef);
            }
        }

        public void StopMusic()
        {
            // Passing null clears the current preset, and UpdateSkyLandSounds then does nothing
            // while it is null.
            PlayEnvironmentSounds(null, forcePlay: false);
        }

        /// <summary>
        /// Muting tells every collection to use None but keeps CurrentSoundSet. Unmuting clears it
        /// to None first so OnChangeSoundSet sees a change and reapplies the stored set.
        /// </summary>
        public void OnChangeSoundMute()
        {
            if (AudioEngine.EffectsMute)
            {
                foreach (IAudioCollection collection in Share.PrefabLinks.AudioLinks)
                {
                    collection.OnChangeSoundSet(SoundSet.None);
                }
            }
            else
            {
                SoundSet set = CurrentSoundSet;
                CurrentSoundSet = SoundSet.None;
                OnChangeSoundSet(set);
            }
        }

        /// <summary>
        /// While muted only the set is recorded; passing the set already current does nothing.
        /// </summary>
        public void OnChangeSoundSet(SoundSet newSet, bool freeze = true)
        {
            if (AudioEngine.EffectsMute)
            {
                CurrentSoundSet = newSet;
                return;
            }

            if (newSet != CurrentSoundSet)
            {
                if (!freeze)
                {
                    foreach (IAudioCollection collection in Share.PrefabLinks.AudioLinks)
                    {
                        collection.OnChangeSoundSet(newSet);
                    }
                }
                else
                {
                    foreach (IAudioCollection collection in Share.PrefabLinks.AudioLinks)
                    {
                        collection.OnChangeSoundSet(newSet);
                    }
                }
                
                CurrentSoundSet = newSet;
            }
        }

        private void UpdateSkyLandSounds(float distCoef)
        {
            AudioLinks audioLinks = Share.PrefabLinks.AudioLinks;
            if (AudioEngine != null && audioLinks != null && _currentPreset != null)
            {
                // Mathf.Lerp clamps its factor to 0..1. With distCoef 0, land is at its minimum
                // while sky and effects are at their maximum; with distCoef 1 it is the reverse.
                var landVolume = Mathf.Lerp(_currentPreset.MinLandSoundVolume, _currentPreset.MaxLandSoundVolume, distCoef);
                var skyVolume = Mathf.Lerp(_currentPreset.MinSkySoundVolume, _currentPreset.MaxSkySoundVolume, 1 - distCoef);
                AudioEngine.UpdateEnvironmentMusic(landVolume, skyVolume, _currentPreset.EnvironmentVolume);

                var effectVolume = Mathf.Lerp(_currentPreset.MinEffectsVolume, _currentPreset.MaxEffectsVolume, 1 - distCoef);
                AudioEngine.EffectsVolume = effectVolume;
            }
            // Stored even when nothing is applied, so a preset set later starts at the right
            // coefficient.
            _lastDistCoef = distCoef;
        }
    }
}
