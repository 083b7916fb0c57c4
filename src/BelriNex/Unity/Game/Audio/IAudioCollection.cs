/*
 * Enumerates audio config entries, switches sound set with an optional load callback, and adds
 * resource paths.
 */
using System;
using System.Collections.Generic;

namespace BelriNex.Unity.Game.Audio {
    public interface IAudioCollection: IEnumerable<AudioConfigEntryBase> {
        void OnChangeSoundSet(SoundSet newSet, Action onLoad = null);
        void AddResourcesPaths(List<string> paths);
    }
}
