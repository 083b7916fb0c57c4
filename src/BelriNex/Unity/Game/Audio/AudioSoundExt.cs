/*
 * Extension methods that play or stop a sound identifier through the shared audio engine. Each
 * play method runs only when the engine exists, effects are not muted and the audio links are set.
 * It then looks up the clip info in the matching collection (UI, explosions or engines) and plays
 * from the clip's load callback, so playback waits until the clip is ready. Stop skips the mute
 * check, so a sound started before muting can still be stopped.
 */
using Common.Nexus;

namespace BelriNex.Unity.Game.Audio
{
    public static class AudioSoundExt
    {
        public static void Play(this AudioSounds sound)
        {
            if (Share.AudioEngine != null && !Share.AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (clipInfo != null)
                    clipInfo.Load(() => Share.AudioEngine.PlayUi(clipInfo.Clip, clipInfo.Volume));
            }
        }

        public static void PlaySingle(this AudioSounds sound, bool weak = false)
        {
            if (Share.AudioEngine != null && !Share.AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                // With weak set, a single sound that is already playing wins and this request is
                // dropped; the check is repeated in the callback because another single may start
                // while the clip loads.
                if (weak && Share.AudioEngine.HasSingle())
                    return;
                var clipInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (clipInfo != null)
                    clipInfo.Load(() =>
                    {
                        if (!weak || !Share.AudioEngine.HasSingle())
                            Share.AudioEngine.PlayUiSingle(clipInfo.Clip, clipInfo.Volume);
                    });
            }
        }
        
        /// <summary>
        /// UI clips are played here as general effects with checkIfLimitExceeded false, unlike
        /// engine sounds, and the caller decides whether they are important.
        /// </summary>
        public static void PlayEffect(this AudioSounds sound, bool important = false)
        {
            if (Share.AudioEngine != null && !Share.AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Ui.ClipInfo(sound);
                if (clipInfo != null)
                    clipInfo.Load(() => Share.AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, important: important, checkIfLimitExceeded: false));
            }
        }

        public static void Play(this BattlePoolManager.Effect effect)
        {
            if (Share.AudioEngine != null && !Share.AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Explosions.ExplosionClip(effect);
                if (clipInfo != null)
                    clipInfo.Load(() => Share.AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, important: clipInfo.Important));
                
            }
        }

        /// <summary>
        /// Engine sounds are limit-checked, and the source id returned by PlayEffect is passed to
        /// handleSourceId. That id only arrives once loading finishes, and it is the value Stop
        /// needs later.
        /// </summary>
        public static void Play(this EngineSound sound, System.Action<int> handleSourceId = null)
        {
            if (Share.AudioEngine != null && !Share.AudioEngine.EffectsMute && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Engines.EngineSound(sound);
                if (clipInfo != null)
                    clipInfo.Load(() =>
                    {
                        var id = Share.AudioEngine.PlayEffect(clipInfo.Clip, clipInfo.Volume, checkIfLimitExceeded: true);
                        if (handleSourceId != null)
                            handleSourceId(id);
                    });
            }
        }

        /// <summary>
        /// Looks up the same clip as Play so the engine can match the clip with the given source
        /// id; there is no mute check, so loops started earlier still stop.
        /// </summary>
        public static void Stop(this EngineSound sound, int sourceId)
        {
            if (Share.AudioEngine != null && Share.PrefabLinks.AudioLinks != null)
            {
                var clipInfo = Share.PrefabLinks.AudioLinks.Engines.EngineSound(sound);
                if (clipInfo != null)
                    Share.AudioEngine.StopSoundEffect(clipInfo.Clip, sourceId);
            }
        }
    }
}
